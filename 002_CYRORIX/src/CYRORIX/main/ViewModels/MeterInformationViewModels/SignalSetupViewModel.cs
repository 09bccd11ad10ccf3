/*
 * Groups the Auto Tw, detection point setup and delta-T offset adjustment view models and feeds
 * them from one place. Setting Source, Device or VosAga10 here passes the new value on to the
 * children, but only when Set reports a change. VosAga10 reaches only Auto Tw and the detection
 * point setup. The command runs the detection point calculation, shows a progress dialog for its
 * current job, and cancels the calculation if that job still has no status once the dialog
 * returns.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.UI.Mvvm;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// Signal setup of the Device tab: Auto Tw, detection point setup and delta-T offset adjustment.
    /// </summary>
    public class SignalSetupViewModel : BasicViewModel
    {
        private ParametersCollection _source;
        private MainDeviceViewModel _device;
        private double _vosAga10;

        public SignalSetupViewModel()
        {
            // Auto Tw is the only child that gets a reference back to this view model.
            AutoTw = new AutoTwViewModel(this);
            DetectionPointSetup = new DetectionPointSetupViewModel();
            DeltaTOffsetAdjustment = new DeltaTOffsetAdjustmentViewModel();
            RunDetectionPointSetupCommand = new WpfCommand(RunDetectionPointSetup);
        }

        public AutoTwViewModel AutoTw { get; }

        public DetectionPointSetupViewModel DetectionPointSetup { get; }

        public DeltaTOffsetAdjustmentViewModel DeltaTOffsetAdjustment { get; }

        public ICommand RunDetectionPointSetupCommand { get; }

        public ParametersCollection Source
        {
            get => _source;
            set
            {
                // Set returns false for an unchanged value, so assigning the same collection again
                // does not reach the children.
                if (!Set(ref _source, value))
                    return;
                AutoTw.Source = value;
                DetectionPointSetup.Source = value;
                DeltaTOffsetAdjustment.Source = value;
            }
        }

        public MainDeviceViewModel Device
        {
            get => _device;
            set
            {
                if (!Set(ref _device, value))
                    return;
                AutoTw.Device = value;
                DetectionPointSetup.Device = value;
                DeltaTOffsetAdjustment.Device = value;
            }
        }

        /// <summary>Theoretical VoS (AGA10) in m/s, used by Auto Tw and the detection point setup.</summary>
        public double VosAga10
        {
            get => _vosAga10;
            set
            {
                if (!Set(ref _vosAga10, value))
                    return;
                AutoTw.SetVosAga10(value);
                DetectionPointSetup.SetVosAga10(value);
            }
        }

        private async Task RunDetectionPointSetup()
        {
            await DetectionPointSetup.CaclulateAsync();
            var job = DetectionPointSetup.CurrentJob;
            // A null CurrentJob after the calculation call leaves nothing to show, so no dialog
            // opens.
            if (job == null)
                return;

            var ds = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
            ds.ShowCustomDialog(new DetectionPointSetupProcessingViewModel(job), 400, 600, "Detection point setup", "", "Cancel");
            // A Status still null when ShowCustomDialog returns is treated as unfinished, and the
            // running calculation is cancelled.
            if (job.Status == null)
                await DetectionPointSetup.CancelCalculateAsync();
        }
    }
}
