/*
 * Holds one device's connection settings and site information, and reads and writes them as XML
 * files in that device's folder through the device file manager. The constructor fills both from
 * the user preferences. Open and Load then replace them with the stored files, and a missing file
 * gives a new default object instead. Editing works on a clone shown in a settings dialog: on
 * confirm the values are copied back, and Save renames the device folder if the id changed, then
 * rewrites both files. Log watching is paused while Save runs. The connect and load-parameter
 * commands only broadcast messages. The BLE commands drive an explorer whose chosen device is
 * paired and stored in the connection settings.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.BleDevices.ViewModels;
using InstrumentManager.Contracts;
using InstrumentManager.Core;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models.PreferencesModels;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels.UimCare;
using CYRORIX.Common.Helpers;
using CYRORIX.Helper;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.LoggingViewModels;
using CYRORIX.ViewModels.MeterInformationViewModels;
namespace CYRORIX.ViewModels.SidePanelViewModels
{
    /// <summary>
    /// Fields marked NonSerialized are left out of binary serialization. The command and
    /// dialog-service getters rebuild theirs lazily on first use.
    /// </summary>
    [Serializable]
    public class DeviceInfoViewModel : BasicViewModel
    {
        [NonSerialized]
        private ICommand _toggleMeterConnectionCommand;
        private ICommand _loadParametersMeterConnectionCommand;
        [NonSerialized]
        private ICommand _editCommand;
        [NonSerialized]
        private ICommand _deleteCommand;
        [NonSerialized]
        private ICommand _exportCommand;
        [NonSerialized]
        private IMvvmDialogService _dialogService;
        private ICommand _chooseBleDeviceCommand;
        private ICommand _useSelectedBleDeviceCommand;
        private ICommand _stopBleDeviceCommand;
        private bool _isConnected;
        private bool _isSelected;
        private bool _isDeleted;
        /// <summary>
        /// Name under which the device files are currently stored. Save compares it with _uniqueId
        /// to decide whether a rename is needed, and a null value also takes the rename path.
        /// </summary>
        private string _filename;
        private string _uniqueId;
        private string _version;
        private string _lastConfiguration;
        /// <summary>
        /// Type is copied onto the edit clone, but CopyDeviceInfoViewModelProperties does not copy
        /// it, so a change made to it in the dialog stays on the clone.
        /// </summary>
        private string _type = "rtu";
        [NonSerialized]
        private DeviceTypedVersion _typedVersion = AutodetectDeviceTypedVersion.Singleton;
        private BleDeviceExplorerViewModel _bleDeviceExplorer;
        /// <summary>
        /// The constructor first fills preference defaults, then Load overwrites the site and
        /// connection data with the device's stored files.
        /// </summary>
        public static DeviceInfoViewModel Open(string uniqueId)
        {
            var deviceViewModel = new DeviceInfoViewModel();
            deviceViewModel.Load(uniqueId);
            return deviceViewModel;
        }
        public InstrumentConnectionSettingsViewModel SerialPortConnectionSettings { get; set; } = new InstrumentConnectionSettingsViewModel();
        public SiteInformationViewModel SiteInformation { get; set; } = new SiteInformationViewModel();
        public DeviceLogFilesCollection Logs { get; } = new DeviceLogFilesCollection();
        /// <summary>
        /// Each command is created once on first access and cached in its backing field.
        /// </summary>
        public ICommand ToggleSelectedMeterCommand => _toggleMeterConnectionCommand ?? (_toggleMeterConnectionCommand = new SafeRelayCommandWithMessage(ToggleMeterConnection));
        public ICommand LoadParametersMeterConnectionCommand => _loadParametersMeterConnectionCommand ?? (_loadParametersMeterConnectionCommand = new SafeRelayCommandWithMessage(LoadParameters));
        public ICommand EditCommand => _editCommand ?? (_editCommand = new SafeRelayCommandWithMessage(TryEdit));
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new SafeRelayCommandWithMessage(Delete));
        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new SafeRelayCommandWithMessage(Export));
        /// <summary>
        /// Resolved from the SimpleIoc container on first access and kept afterwards.
        /// </summary>
        public IMvvmDialogService DialogService => _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>());
        public bool IsConnected
        {
            get => _isConnected;
            set => Set(ref _isConnected, value);
        }
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }
        public bool IsDeleted
        {
            get => _isDeleted;
            set => Set(ref _isDeleted, value);
        }
        public string UniqueId
        {
            get => _uniqueId;
            set
            {
                // The guard keeps Logs.DeviceName in step with the id and leaves Logs alone when
                // the same value is assigned again.
                if (_uniqueId != value)
                {
                    Set(ref _uniqueId, value);
                    Logs.DeviceName = _uniqueId;
                }
            }
        }
        public bool IsNew { get; set; } = false;
        public ICommand ChooseBleDeviceCommand => _chooseBleDeviceCommand ?? (_chooseBleDeviceCommand = new SafeRelayCommandWithMessage(CreateBleExplorer));
        public ICommand UseSelectedBleDeviceCommand => _useSelectedBleDeviceCommand ?? (_useSelectedBleDeviceCommand = new SafeRelayCommandWithMessageAsync<object>(_ => UseSelectedBleDevice()));
        public ICommand StopBleDeviceCommand => _stopBleDeviceCommand ?? (_stopBleDeviceCommand = new SafeRelayCommandWithMessage(StopBle));
        public string Version
        {
            get => _version;
            set => Set(ref _version, value);
        }
        public string Type
        {
            get => _type;
            set => Set(ref _type, value);
        }
        [XmlIgnore]
        public DeviceTypedVersion TypedVersion
        {
            get => _typedVersion;
            set => _typedVersion = value;
        }
        /// <summary>
        /// Load and Save replace this with the manager for the current UniqueId, so folder paths
        /// always follow the id.
        /// </summary>
        public SelrevoFileManager.DeviceManager FileManager { get; set; } = new SelrevoFileManager.DeviceManager(SelrevoFileManager.Default, null, false);
        public string LastConfiguration
        {
            get => _lastConfiguration;
            set => Set(ref _lastConfiguration, value);
        }
        public bool IsBleDeviceExplorerActive => _bleDeviceExplorer != null;
        public BleDeviceExplorerViewModel BleDeviceExplorer
        {
            get => _bleDeviceExplorer;
            set
            {
                // Set returns true only when the value changed, so the derived
                // IsBleDeviceExplorerActive is re-notified only then.
                if (Set(ref _bleDeviceExplorer, value))
                {
                    RaisePropertyChanged(nameof(IsBleDeviceExplorerActive));
                }
            }
        }
        public DeviceInfoViewModel()
        {
            var p = SimpleIoc.Default.GetInstance<PreferencesModel>();
            SerialPortConnectionSettings.BaudRate = p.General.ComSettings.BaudRate;
            // Parity is stored as its upper-cased enum name, for example Parity.None becomes
            // "NONE". Stop bits are stored as the enum's integer value.
            SerialPortConnectionSettings.ParityName = p.General.ComSettings.Parity.ToString().ToUpper();
            SerialPortConnectionSettings.StopBits = (int)p.General.ComSettings.StopBit;
            SerialPortConnectionSettings.DeviceId = p.General.ComSettings.DeviceId;
            SerialPortConnectionSettings.Timeout = p.General.ComSettings.Timeout;

            SiteInformation.SiteOrStationName = p.General.SiteInformation.SiteOrStationName;
            SiteInformation.MeterName = p.General.SiteInformation.MeterName;
            SiteInformation.Company = p.General.SiteInformation.Company;
            SiteInformation.ZipCode = p.General.SiteInformation.ZipCode;
            SiteInformation.Country = p.General.SiteInformation.Country;
            SiteInformation.City = p.General.SiteInformation.City;
            SiteInformation.Address = p.General.SiteInformation.Address;
            SiteInformation.Description = p.General.SiteInformation.Description;
        }
        public DeviceInfoViewModel(string uniqueId) : this()
        {
            UniqueId = uniqueId;
            // _filename starts equal to the id, so a later Save does not see a rename.
            _filename = uniqueId;
        }

        /// <summary>
        /// Stops the UimCare watch if it was running before the edit. The finally block re-points
        /// UimCare at FileManager, which Save may have replaced after a rename, and restarts the
        /// watch even if the edit throws.
        /// </summary>
        private void TryEdit()
        {
            var uimCare = SimpleIoc.Default.GetInstance<MainViewModel>().SidePanel.DeviceViewModel.UimCare.TabContent;
            var isWatching = uimCare.IsWatching;
            try
            {
                if (isWatching)
                    uimCare.StopWatch();


                EditAndSave();
            }
            finally
            {
                uimCare.DeviceManager = FileManager;
                if (isWatching)
                    uimCare.StartWatch();
            }
        }
        private async void Export()
        {
            var exportVm = new ExportDeviceDialogViewModel(this);
            // The dialog model does the whole export; this method only shows it.
            await DialogService.ShowCustomDialogAsync(exportVm, "Export device data");
        }

        public bool EditAndSave(bool isNew = false)
        {
            // Resetting _filename to the id as it is before editing lets Save detect a rename. For
            // example, with "A" renamed to "B" in the dialog, _filename stays "A" while UniqueId
            // becomes "B", so Rename moves the files to "B".
            _filename = UniqueId;
            var vmClone = new DeviceInfoViewModel();
            var revertVm = new DeviceInfoViewModel();
            if (isNew)
                vmClone.IsNew = true;
            CopyDeviceInfoViewModelProperties(this, revertVm);
            // The dialog binds to vmClone, so a cancelled dialog leaves this instance untouched.
            CopyDeviceInfoViewModelProperties(this, vmClone);
            vmClone.UniqueId = UniqueId;
            vmClone.IsConnected = IsConnected;
            vmClone.Version = Version;
            vmClone.Type = Type;
            // When the device is connected, an empty label is passed instead of "Save".
            if (DialogService.ShowCustomDialog(vmClone, 650, 600, "Device settings", IsConnected ? "" : "Save"))
            {
                // The confirmed values are copied back before saving. The method returns true only
                // if the dialog was confirmed and Save did not throw.
                CopyDeviceInfoViewModelProperties(vmClone, this);

                try
                {
                    Save();
                }
                catch (Exception ex)
                {
                    // A save failure while a device with the requested name exists is reported as
                    // a name clash, and a generated name is set on the clone. Any other failure
                    // shows the exception message.
                    if (SelrevoFileManager.Default.DeviceExists(vmClone.UniqueId))
                    {
                        DialogService.ShowMessage($"The name {vmClone.UniqueId} can already used. Please choose another name");
                        vmClone.UniqueId = SelrevoFileManager.Default.GenerateDeviceName();
                    }
                    else
                    {
                        DialogService.ShowMessage($"Can not save properties: {ex.Message}");
                        vmClone.UniqueId = UniqueId;
                    }
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the connection and site settings through CopyPublicProperties, plus Version,
        /// UniqueId and TypedVersion. Type, IsConnected and IsNew are not copied.
        /// </summary>
        private static void CopyDeviceInfoViewModelProperties(DeviceInfoViewModel source, DeviceInfoViewModel destination)
        {
            source.SerialPortConnectionSettings.CopyPublicProperties(destination.SerialPortConnectionSettings);
            source.SiteInformation.CopyPublicProperties(destination.SiteInformation);
            destination.Version = source.Version;
            destination.UniqueId = source.UniqueId;
            destination.TypedVersion = source.TypedVersion;
        }

        public void ToggleMeterConnection()
        {
            // Receivers get this instance as Sender to tell which device asked.
            Messenger.Default.Send(new MeterConnectionToggledMessage { Sender = this });
        }

        public void LoadParameters()
        {
            Messenger.Default.Send(new LoadParametersMessage { Sender = this });
        }

        private void Delete()
        {
            // A null main view model counts as not connected. Deletion is also refused while
            // logging runs, and the deletion dialog is opened without awaiting it.
            if (SimpleIoc.Default.GetInstance<MainViewModel>()?.SidePanel.DeviceViewModel.IsConnected ?? false)
            {
                DialogService.ShowMessage("Please disconnect the device first");
                return;
            }
            if (CheckIfLoggingStartedAndPromptToStop())
                return;
            var vm = new DeviceDeletionViewModel(this);
            DialogService.ShowCustomDialogAsync(vm, "Delete device...");
        }
        public void Load() => Load(UniqueId);

        /// <summary>
        /// Both files are looked up under the given name. A missing file yields a plain new object,
        /// so preference defaults from the constructor are not kept in that case. _filename is not
        /// changed here.
        /// </summary>
        private void Load(string uniqueName)
        {
            UniqueId = uniqueName;
            SiteInformation = Deserialize<SiteInformationViewModel>(SelrevoFileManager.Default.Device(uniqueName, true).SiteInformationFile);

            var connectionInformation = Deserialize<InstrumentConnectionSettingsViewModel>(SelrevoFileManager.Default.Device(uniqueName, true).ConnectionInformationFile);
            SerialPortConnectionSettings = connectionInformation;

            FileManager = SelrevoFileManager.Default.Device(UniqueId, true);
            Logs.LogsDirectory = FileManager.LogFilesRoot;
        }
        /// <summary>
        /// The finally block restarts log watching even after the early return or an exception.
        /// When a rename is needed while logging is active, nothing is written at all.
        /// </summary>
        public void Save()
        {
            try
            {
                Logs.StopWatch();

                if (_filename != _uniqueId || _filename == null)
                {
                    if (CheckIfLoggingStartedAndPromptToStop())
                        return;
                    Rename();
                }

                // Re-fetched after a possible rename so that the file paths below point at the
                // device's current folder.
                FileManager = SelrevoFileManager.Default.Device(UniqueId, true);
                Logs.LogsDirectory = FileManager.LogFilesRoot;

                Serialize(FileManager.SiteInformationFile, SiteInformation);
                SaveConnectionInformation();
            }
            finally
            {
                Logs.StartWatch();
            }
        }

        /// <summary>
        /// FileManager still refers to the old name when Rename is called. On failure both
        /// _filename and UniqueId are restored, which also restores Logs.DeviceName, and the
        /// exception is rethrown for EditAndSave to report.
        /// </summary>
        private void Rename()
        {
            var oldName = _filename;
            try
            {
                FileManager.Rename(_uniqueId);
                _filename = _uniqueId;
            }
            catch
            {
                _filename = oldName;
                UniqueId = oldName;
                throw;
            }
        }

        public void SaveConnectionInformation()
        {
            Serialize(FileManager.ConnectionInformationFile, SerialPortConnectionSettings);
        }

        private void Serialize<T>(string filename, T source)
            where T : class
        {

            // FileMode.Create truncates an existing file. FileShare.ReadWrite lets other readers
            // and writers keep it open.
            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, source);
            }
        }
        /// <summary>
        /// The new() constraint lets a missing file return a default instance instead of throwing.
        /// </summary>
        private T Deserialize<T>(string filename)
            where T : class, new()
        {
            if (!File.Exists(filename))
                return new T();

            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        private bool CheckIfLoggingStartedAndPromptToStop()
        {
            // Any null in the chain counts as not logging. When logging is running, the message is
            // shown and true tells the caller to stop.
            if (SimpleIoc.Default.GetInstance<MainViewModel>()?.SidePanel.DeviceViewModel?.Logging.IsLogStarted ?? false)
            {
                DialogService.ShowMessage("Please stop logging before renaming the device");
                return true;
            }

            return false;
        }
        #region BLE Codewrite
        private void CreateBleExplorer()
        {
            // A second call while an explorer is active does nothing, so only one search runs.
            if (BleDeviceExplorer != null)
                return;

            BleDeviceExplorer = new BleDeviceExplorerViewModel();
            BleDeviceExplorer.StartSearching();
        }
        /// <summary>
        /// Requires an active explorer. Clearing it also re-notifies IsBleDeviceExplorerActive.
        /// </summary>
        private void StopBle()
        {
            BleDeviceExplorer.StopSearching();
            BleDeviceExplorer = null;
        }
        /// <summary>
        /// With no selection nothing happens and the search keeps running. Otherwise the search is
        /// stopped and the explorer discarded before pairing. The id and name are only kept in
        /// memory until the connection settings are saved.
        /// </summary>
        private async Task UseSelectedBleDevice()
        {
            var device = BleDeviceExplorer.LastSelectedDevice;
            if (device == null)
                return;

            StopBle();

            await device.PairAsync();

            SerialPortConnectionSettings.BleDeviceId = device.Id;
            SerialPortConnectionSettings.BleDeviceName = device.Name;
        }
        #endregion BLE
    }
}
