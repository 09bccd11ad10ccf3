/*
 * Holds the inputs for a detection point setup run: intercept limits, VOS tolerance, a VOS value
 * set from outside, and a transducer preset. CaclulateAsync cancels any running job, starts a new
 * DetectionPointSetupJob on a long-running task and returns without waiting for it. When the job
 * finishes, however it ends, SaveLogs is posted to the UI dispatcher. It asks for a file and
 * writes the job's log lines as "[Severity] message".
 */
using System;
using GalaSoft.MvvmLight;
using InstrumentManager.UI.Mvvm;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.SidePanelViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class DetectionPointSetupViewModel : BasicViewModel
    {
        private ParametersCollection _source;
        public ICommand CalculateCommand { get;  }
        public ICommand CancelCalculateCommand { get;  }
        public double InterceptlimitMin { get; set; } = 15;
        public double InterceptlimitMax { get; set; } = 50;
        public double VosTolerancePercent { get; set; } = 1;

        public DetectionPointSetupViewModel()
        {
            CalculateCommand = new WpfCommand(CaclulateAsync);
            CancelCalculateCommand = new WpfCommand(CancelCalculateAsync);
        }

        public MainDeviceViewModel Device { get; set; }

        /// <summary>
        /// Shared transducer presets with their Tw values. Only "Custom" is editable.
        /// </summary>
        public static TransducerTypeData[] TransducerTypes = new TransducerTypeData[]
        {
            new TransducerTypeData() { Name = "UIM-U2-25", Tw = 12},
            new TransducerTypeData() { Name = "UIM-U2-20", Tw = 14},
            new TransducerTypeData() { Name = "UIM-U5-10", Tw = 28},
            new TransducerTypeData() { Name = "Custom", IsReadonly = false, Tw = 28},
        };

        public ParametersCollection Source
        {
            get { return _source; }
            set { _source = value; }
        }

        private double VosAga10 { get; set; }

        private DetectionPointSetupJob _currentJob;
        private TransducerTypeData _transducerType;

        public DetectionPointSetupJob CurrentJob
        {
            get => _currentJob;
            set => Set(ref _currentJob, value);
        }

        /// <summary>
        /// Null is never stored. The getter and setter fall back to the first preset, and a change
        /// notification is raised explicitly after a null assignment so a binding that sent null
        /// reads back the substituted preset.
        /// </summary>
        public TransducerTypeData TransducerType
        {
            get => _transducerType ?? TransducerTypes[0];
            set
            {
                Set(ref _transducerType, value ?? TransducerTypes[0]);
                if (value == null)
                    RaisePropertyChanged(nameof(TransducerType));
            }
        }

        public void SetVosAga10(double value)
        {
            VosAga10 = value;
        }

        public Task CancelCalculateAsync()
        {
            CurrentJob?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The previous job is cancelled first, so at most one job is started per call. CurrentJob
        /// is replaced before the new task starts.
        /// </summary>
        public async Task CaclulateAsync()
        {
            await CancelCalculateAsync();

            var job = new DetectionPointSetupJob(Device, VosAga10, TransducerType, InterceptlimitMin, InterceptlimitMax, VosTolerancePercent);
            CurrentJob = job;
            Task.Factory.StartNew(job.ExecuteAsync, TaskCreationOptions.LongRunning).Unwrap()
                .ContinueWith(t => WpfManager.UiDispatcher.BeginInvoke(SaveLogs).Task);

        }

        /// <summary>
        /// Does nothing when there are no log entries or the save dialog returns no name. The
        /// target folder is created before writing, and an existing file is overwritten instead of
        /// appended to.
        /// </summary>
        private void SaveLogs()
        {
            if (CurrentJob == null || CurrentJob.Logs.Count == 0)
                return;

            var mainView = SimpleIoc.Default.GetInstance<MainViewModel>();
            var device = mainView.SidePanel.DeviceViewModel;
            var dirName = mainView.SidePanel.SelectedMeterInfo.FileManager.SignalSetupLogs;


            var fileName = SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowSaveToFileStreamDialog($@"DetPointSetup{DateTime.Now:yyyMMddHHmm}.log", dirName);
            if (string.IsNullOrEmpty(fileName))
                return;

            Directory.CreateDirectory(dirName);

            using (var writer = new StreamWriter(fileName, false))
            {
                foreach (var msg in CurrentJob.Logs)
                {
                    writer.Write($@"[{msg.Severity:G}] ");
                    writer.WriteLine(msg.Message);
                }
            }
        }
    }

    /// <summary>
    /// IsEnabled is the inverse of IsReadonly, and ToString returns an empty string when Name is
    /// null.
    /// </summary>
    public class TransducerTypeData
    {
        public string Name { get; set; }
        public double Tw { get; set; }
        public bool IsReadonly { get; set; } = true;
        public bool IsEnabled => !IsReadonly;

        public override string ToString()
        {
            return Name ?? "";
        }
    }

    public class DetectionPointSetupLogMessage
    {
        public LogSeverity Severity { get; set; }
        public string Message { get; set; }

        public DetectionPointSetupLogMessage(LogSeverity severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        /// <summary>
        /// Produces the same "[Severity] message" form that SaveLogs writes to the file.
        /// </summary>
        public override string ToString()
        {
            return $@"[{Severity}] {Message}";
        }
    }
}
