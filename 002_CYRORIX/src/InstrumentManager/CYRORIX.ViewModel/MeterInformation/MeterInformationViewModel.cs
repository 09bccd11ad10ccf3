/*
 * Backs the Device tab of the meter view. It owns one child view model per section of meter
 * information, hands the sections the same parameter collection and device, and exposes commands
 * to save and load parameter files, build a configuration report and create a service package.
 * Shared application state comes through SimpleIoc: the MainViewModel supplies the current device
 * manager, the side-panel devices and the last saved or loaded file paths. Loaded parameter files
 * are turned into a device and broadcast through the messenger rather than applied here. The
 * sections are created in the constructor, and the Source and Device setters dereference them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Messages;
using static InstrumentManager.Core.Utilities.SelrevoFileManager;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Helpers;
using CYRORIX.modals;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.ViewModels.MeterInformationViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class MeterInformationViewModel : BasicViewModel, IMeterTabIem
    {
        #region Members

        /// <summary>
        /// Site information is created in the constructor but is not among the sections that
        /// receive Source or Device.
        /// </summary>
        private SiteInformationViewModel _siteInformation;

        private ParametersCollection _source;

        private IMvvmDialogService _dialogService;
	    private MainDeviceViewModel _device;

	    #endregion

        #region Properties

        public IMvvmDialogService DialogService
        {
            // Resolved from SimpleIoc on first use and cached, so a later registration is not
            // picked up by this instance.
            get { return _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>()); }
        }

        #region Commands

        public ICommand SaveParametersCommand
        {
            get;
            private set;
        }

        public ICommand LoadParametersCommand
        {
            get;
            private set;
        }


        public ICommand CreateConfigReportCommand
        {
            get;
            private set;
        }

        public ICommand CreateServicePackageCommand
        {
            get;
            private set;
        }


        #endregion

        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                // Reassigning the same collection is a no-op, so the sections are only re-pointed
                // when the reference changes.
                if (_source != value)
                {
                    _source = value;
                    // Ten sections receive the collection; SiteInformation does not.
                    GeneralInformation.Source = _source;
                    Totalizers.Source = _source;
                    VersionsAndChecksums.Source = _source;
                    AnalogOutput.Source = _source;
                    DigitalOutput.Source = _source;
                    PtzInformation.Source = _source;
                    CommunicationPortSettings.Source = _source;
                    RealTimeClock.Source = _source;
                    SignalSetup.Source = _source;
                    Correction.Source = _source;
                }
            }
        }

	    public MainDeviceViewModel Device
	    {
	        get { return _device; }
	        set
	        {
	            // Set returns false when the value is unchanged, so the children are only updated
	            // on a real change. Six sections take the device, and Correction gets it through
	            // its CalibrationMode child.
	            if (!Set(ref _device, value)) return;

	            GeneralInformation.Device = _device;
	            SignalSetup.Device = _device;
	            Totalizers.Device = _device;
	            Correction.CalibrationMode.Device = _device;
	            VersionsAndChecksums.Device = _device;
	            CommunicationPortSettings.Device = _device;
	        }
	    }
        #region GeneralInformation

        public GeneralInformationViewModel GeneralInformation { get; private set; }

        public TotalizersInformationViewModel Totalizers { get; private set; }

        public CorrectionViewModel Correction { get; private set; }

        #region SiteInformation

        public SiteInformationViewModel SiteInformation
        {
            get { return _siteInformation; }
            set { Set(ref _siteInformation, value); }
        }

        #endregion

        public VersionsAndChecksumsInformationViewModel VersionsAndChecksums { get; private set; }

        public AnalogOutputViewModel AnalogOutput { get; private set; }

        public DigitalOutputViewModel DigitalOutput { get; private set; }

        public PtzInformationViewModel PtzInformation { get; private set; }

        public CommunicationPortSettingsViewModel CommunicationPortSettings { get; private set; }

        public RealTimeClockViewModel RealTimeClock { get; private set; }

        public SignalSetupViewModel SignalSetup { get; private set; }


        #endregion

        #endregion

        #region C'stor

        /// <summary>
        /// The commands are created before the sections, and every section exists by the end of
        /// construction, which the Source and Device setters depend on.
        /// </summary>
        public MeterInformationViewModel()
        {
            _siteInformation = new SiteInformationViewModel();
            SaveParametersCommand = new SafeRelayCommandWithMessage(SaveParameters);
            LoadParametersCommand = new SafeRelayCommandWithMessage(LoadParameters);
            CreateConfigReportCommand = new SafeRelayCommandWithMessage(CreateConfigReport);
            // The async command wrapper ignores its parameter and awaits CreateServicePackage.
            CreateServicePackageCommand = new SafeRelayCommandWithMessageAsync<object>(_ => CreateServicePackage());

            GeneralInformation = new GeneralInformationViewModel();
            VersionsAndChecksums = new VersionsAndChecksumsInformationViewModel();
            AnalogOutput = new AnalogOutputViewModel();
            DigitalOutput = new DigitalOutputViewModel();
            PtzInformation = new PtzInformationViewModel();
            CommunicationPortSettings = new CommunicationPortSettingsViewModel();
            RealTimeClock = new RealTimeClockViewModel();
            SignalSetup = new SignalSetupViewModel();
            Totalizers = new TotalizersInformationViewModel();
            Correction = new CorrectionViewModel();
        }

        #endregion

        #region Methods

        public void CreateConfigReport()
        {
            // Opens the report builder as a 500 by 300 custom dialog titled Create report... with
            // a Cancel button.
            DialogService.ShowCustomDialog(new CYRORIX.Reports.ReportBuilderViewModel(), 500, 300, "Create report...", "", "Cancel");
        }

        public async Task CreateServicePackage()
        {
            var mainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();

            var deviceViewModel = mainViewModel.SidePanel.RealTimeDeviceViewModel;
            // The null-conditional comparison treats both a missing real-time device and a
            // disconnected one as not connected, and the method stops after a notice. This uses
            // RealTimeDeviceViewModel, not the DeviceViewModel that the save path uses.
            if (deviceViewModel?.IsConnected != true)
            {
                DialogService.ShowMessage("Connect to the device, please", "");
                return;
            }

            var customDialog = new ServicePackageViewModel(deviceViewModel);

            // The dialog is shown and awaited before Start runs. Only failures from Start are
            // caught; they are shown as an ERROR message and written to the console.
            await DialogService.ShowCustomDialogAsync(customDialog, "Creating service package");

            try
            {
                await customDialog.Start();
            }
            catch (Exception exception)
            {
                DialogService.ShowMessage(exception.Message, "ERROR");
                Console.WriteLine(exception);
            }
        }

        public void LoadParameters(Stream stream, string filename, bool loadAll)
        {
            // Builds a device view model from the file content. loadAll is passed through
            // unchanged, and LoadParameters() always passes false.
            var device = CYRORIX.Reports.ReportBuilderViewModel.CreateMeterFromParameters(stream, filename, loadAll);
            // The built device is flagged as connected before it is broadcast.
            device.IsConnected = true;

            // Published on the default messenger; handlers of UpdateCurrentValueMessage decide
            // what becomes current.
            Messenger.Default.Send(new UpdateCurrentValueMessage<MainDeviceViewModel>(device));
        }

        public void SaveParameters()
        {
            // A null device manager is allowed; the folder then falls back to the file manager's
            // devices root.
            var deviceManager = SimpleIoc.Default.GetInstance<MainViewModel>().GetCurrentDeviceManager();
            var vm = SimpleIoc.Default.GetInstance<MainViewModel>().SidePanel.DeviceViewModel;

            // The name is built from the current local time; see GenerateParameterFileName.
            string filename = GenerateParameterFileName(deviceManager, DateTime.Now);
            string folder = deviceManager?.ParameterFilesRoot ?? SelrevoFileManager.Default.DevicesRoot;
            // The side-panel device writes its parameters into the stream opened by the dialog
            // service. Only a non-null file path is recorded as the last saved file.
            var savedFile = DialogService.SaveToFileStream(fs => vm.SaveParameters(fs), filename, folder);


            if (savedFile != null)
            {
                SimpleIoc.Default.GetInstance<MainViewModel>().LastSavedParameterFile = savedFile;
            }
        }

        public string GenerateParameterFileName(DeviceManager deviceManager, DateTime date)
        {
            // The name combines the selected meter model, the meter-body serial and the
            // electronics serial from GeneralInformation with the given date. The static
            // DeviceManager.GenerateParameterFileName does the formatting.
            string modelNumber = GeneralInformation.MeterType.SelectedValue;
            string body = GeneralInformation.MeterbodySerialNumber.Value;
            string electronic = GeneralInformation.ElectronicsSerialNumber.Value;

            return DeviceManager.GenerateParameterFileName(modelNumber, body, electronic, date);
        }

        public void LoadParameters()
        {
            var deviceManager = SimpleIoc.Default.GetInstance<MainViewModel>().GetCurrentDeviceManager();
            string parameterFilesRoot = deviceManager?.ParameterFilesRoot ?? SelrevoFileManager.Default.DevicesRoot;
            // The dialog starts at parameters.xml in the parameter-files root. When no device
            // manager is current, it starts in the devices root.
            string defaultFile = System.IO.Path.Combine(parameterFilesRoot, "parameters.xml");
            var loadedFile = DialogService.LoadFromFileStream(
                (s, name) => LoadParameters(s, name, false),
                        false, 
                        defaultFile,
                        parameterFilesRoot);

            if (loadedFile != null)
            {
                // Only a non-null result is remembered as the last loaded file.
                SimpleIoc.Default.GetInstance<MainViewModel>().LastLoadedParameterFile = loadedFile;
            }
        }

        public string GetRecentParametersFile()
        {
            // Returns null when there is no current device manager.
            return SimpleIoc.Default.GetInstance<MainViewModel>().GetCurrentDeviceManager()?.TryGetRecentParametersFile();
        }
        #endregion

        #region Implementation of IMeterTabIem

        /// <summary>
        /// The tab is always visible, cannot be removed and is titled Device.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return true;
            }
        }

        public bool CanBeRemoved
        {
            get { return false; }
        }

        public string Title
        {
            get { return "Device"; }
        }

        #endregion
    }
}
