using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.Utilities;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CYRORIX.AppSettings;
using CYRORIX.Common.Helpers;
using CYRORIX.Helper;
using CYRORIX.modals;
using CYRORIX.Mvvm;
using CYRORIX.Reports;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.CustomDialogs;
using static InstrumentManager.Core.Utilities.SelrevoFileManager;
using static System.Enum;

namespace CYRORIX.ViewModels.SidePanelViewModels
{
    public class SidePanelViewModel : BasicViewModel
    {
        private ICommand _rereadReadonceParameters;
        private ICommand _restoreRealMeterCommand;
        private ICommand _writeParametersIntoMeterCommand;
        private IMvvmDialogService _dialogService;
        private ICommand _addNewMeterCommand;
        private ICommand _showDevicesCommand;
        private ICommand _importMeterCommand;
        private ICommand _disonnectCommand;
        private ICommand _connectCommand;
        private ICommand _toggleRequestingDataCommand;
        public ObservableCollection<DeviceInfoViewModel> Meters { get; } = new ObservableCollection<DeviceInfoViewModel>();
        private DeviceInfoViewModel _selectedMeterInfo;
        public ICommand RereadReadonceParametersCommand { get { return _rereadReadonceParameters ?? (_rereadReadonceParameters = new SafeRelayCommandWithMessage(RereadReadonceParameters)); } }
        public ICommand RestoreRealMeterCommand { get { return _restoreRealMeterCommand ?? (_restoreRealMeterCommand = new SafeRelayCommandWithMessage(RestoreRealMeter)); } }
        public ICommand WriteParametersIntoMeterCommand { get { return _writeParametersIntoMeterCommand ?? (_writeParametersIntoMeterCommand = new SafeRelayCommandWithMessage(WriteParametersIntoMeter)); } }

        public IMvvmDialogService DialogService { get { return _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>()); } }
        public ICommand AddNewMeterCommand { get { return _addNewMeterCommand ?? (_addNewMeterCommand = new SafeRelayCommandWithMessage(AddAndSelectNewDevice)); } }
        public ICommand ShowDevicesCommand { get { return _showDevicesCommand ?? (_showDevicesCommand = new SafeRelayCommandWithMessage(ShowDevices)); } }
        public ICommand ImportMeterCommand { get { return _importMeterCommand ?? (_importMeterCommand = new SafeRelayCommandWithMessage(ImportMeter)); } }
        public ICommand DisonnectCommand { get { return _disonnectCommand ?? (_disonnectCommand = new SafeRelayCommandWithMessage(DisconnectDevice)); } }
        public ICommand ConnectCommand { get { return _connectCommand ?? (_connectCommand = new SafeRelayCommandWithMessage(ConnectDevice)); } }
        public ICommand ToggleRequestingDataCommand { get { return _toggleRequestingDataCommand ?? (_toggleRequestingDataCommand = new SafeRelayCommandWithMessage(ToggleRequestingData)); } }

        /// <summary>
        /// Backed by the static Utils.CanRead field, so the value is shared beyond this instance.
        /// </summary>
        public bool CanRead { get { return Utils.CanRead; } set { Set(nameof(CanRead), ref Utils.CanRead, value); } }

        private DeviceInfoViewModel AddNewMeter()
        {
            try
            {
                var deviceInfoViewModel = new DeviceInfoViewModel(SelrevoFileManager.Default.GenerateDeviceName());
                // A false result means the edit was cancelled; nothing is added and callers get
                // null.
                if (!deviceInfoViewModel.EditAndSave(true))
                {
                    return null;
                }

                if (deviceInfoViewModel.SerialPortConnectionSettings.UseSimulationMode)
                {
                    // Simulation has no meter to query, so a fixed Uim version is used.
                    deviceInfoViewModel.Version = "2.4.0";
                    deviceInfoViewModel.TypedVersion = new DeviceTypedVersion(DeviceVersions.Uim, deviceInfoViewModel.Version);
                }

                var typedVersion = deviceInfoViewModel.TypedVersion;
                if (typedVersion != null)
                {
                    if (typedVersion.Version != null)
                    {
                        var type = typedVersion.Type;
                        // Simulation with UnitCode 1 uses the imperial simulation config. Every
                        // other case uses the configuration file for the device type and version.
                        var configFile = deviceInfoViewModel.SerialPortConnectionSettings.UseSimulationMode && deviceInfoViewModel.SerialPortConnectionSettings.UnitCode == 1 ? Path.GetFullPath("configs/Simulation/Imperial.xml") : DeviceVersions.GetConfigurationFile(type, typedVersion.Version);
                        var vm = new MainDeviceViewModel(null, deviceInfoViewModel, configFile);
                        if (deviceInfoViewModel.SerialPortConnectionSettings.UseSimulationMode)
                        {
                            vm.Source.FirstOrDefault(x => x.Key == ModbusGroups.FlowCell.Type).Value?.ValueList.Set("1");
                            SaveSimulationLog(vm);
                        }

                        vm.TrySaveParameters();
                    }
                }

                Meters.Add(deviceInfoViewModel);
                return deviceInfoViewModel;
            }
            catch (Exception e)
            {
                // Failures are logged and return null, so callers using ?. simply do nothing.
                Console.WriteLine(e);
                return null;
            }
        }
        private void AddAndSelectNewDevice()
        {
            AddNewMeter()?.LoadParameters();
        }
        private void ShowDevices()
        {
            var vm = new DeviceListViewModel(Meters);
            if (!DialogService.ShowCustomDialog(vm, 500, 600, "Devices"))
            {
                return;
            }
            // A confirmed dialog with no selection creates a new meter.
            var device = vm.SelectedDevice ?? AddNewMeter();
            if (device == null)
            {
                return;
            }
            device.LoadParameters();
        }
        private void SaveSimulationLog(MainDeviceViewModel vm)
        {
            var dataRoot = vm.DeviceInfo.FileManager?.LogFilesRoot;
            if (vm.DeviceInfo.SerialPortConnectionSettings.UseSimulationMode)
            {
                // UnitCode 0 copies the metric log; any other value copies the imperial log.
                var source = vm.DeviceInfo.SerialPortConnectionSettings.UnitCode == 0 ? Path.GetFullPath("configs/Simulation/Metric.csv") : Path.GetFullPath("configs/Simulation/Imperial.csv");
                var target = Path.Combine(dataRoot, "log.csv");
                // An existing log is kept, so repeated connections do not reset simulated data.
                if (!File.Exists(target))
                    File.Copy(source, target);
            }
        }
        private void ImportMeter()
        {
            DialogService.LoadFromFileStreamAsync(ImportMeter, false, defaultExt: ".zip");
        }
        private async Task ImportMeter(Stream stream)
        {
            ProgressDialogController progress = null;
            // The device folder is chosen before the try so the catch can delete it on any
            // failure, including cancel.
            var device = SelrevoFileManager.Default.Device(SelrevoFileManager.Default.GenerateDeviceName());
            try
            {
                progress = await DialogService.ShowProgressAsync("Importing device data...");
                FileUtility.UnpackZipFile(stream, device.DeviceRoot);
                var deviceInfo = DeviceInfoViewModel.Open(device.DeviceName);
                await progress.CloseAsync();
                // Cleared after closing so finally does not close the dialog a second time.
                progress = null;
                // Cancelling the edit throws so the unpacked device is deleted by the catch.
                if (!deviceInfo.EditAndSave())
                {
                    throw new MeterException("Imported device will be removed");
                }
                Meters.Add(deviceInfo);
            }
            catch (Exception e)
            {
                device.Delete();
                await DialogService.ShowMessageAsync("Error", e.Message);
            }
            finally
            {
                if (progress != null)
                {
                    await progress.CloseAsync();
                }
            }
        }
        public DeviceInfoViewModel SelectedMeterInfo => _selectedMeterInfo;

        private MainDeviceViewModel _realTimeDeviceViewModel = new MainDeviceViewModel();
        public MainDeviceViewModel RealTimeDeviceViewModel
        {
            get { return _realTimeDeviceViewModel; }
            set
            {
                var oldVm = _realTimeDeviceViewModel;
                // Set returns true only when the value actually changes, so the old view model is
                // cleaned up only when it is replaced.
                if (Set(ref _realTimeDeviceViewModel, value) && oldVm != null)
                {
                    oldVm.Cleanup();
                }
                RaiseParametersLoadedChanged();
                SimpleIoc.Default.GetInstance<ITimModel>().SelectedMeter = value;
            }
        }
        private MainDeviceViewModel _deviceViewModel;
        public MainDeviceViewModel DeviceViewModel
        {
            // Falls back to the real-time view model. A different value means parameters loaded
            // from a file are shown.
            get { return _deviceViewModel ?? _realTimeDeviceViewModel; }
            set
            {
                Set(ref _deviceViewModel, value);
                RaiseParametersLoadedChanged();
            }
        }
        private void RaiseParametersLoadedChanged()
        {
            RaisePropertyChanged(nameof(IsInRealTime));
            RaisePropertyChanged(nameof(IsParamatersLoaded));
            RaisePropertyChanged(nameof(IsParamatersLoadedOrOffline));
        }
        /// <summary>
        /// IsInRealTime and IsParamatersLoaded are mutually exclusive whenever
        /// RealTimeDeviceViewModel is set.
        /// </summary>
        public bool IsInRealTime => RealTimeDeviceViewModel != null && (DeviceViewModel == RealTimeDeviceViewModel);
        public bool IsParamatersLoaded => RealTimeDeviceViewModel != null && !(DeviceViewModel == RealTimeDeviceViewModel);
        public bool IsParamatersLoadedOrOffline => IsParamatersLoaded || (IsDeviceSelected && RealTimeDeviceViewModel?.IsConnected == false);
        private bool _isDeviceSelected;
        public bool IsDeviceSelected
        {
            get
            {
                return _isDeviceSelected;
            }

            set
            {
                Set(() => IsDeviceSelected, ref _isDeviceSelected, value);
            }
        }
        #region events

        public SidePanelViewModel()
        {
            // Evaluated on each call, so it always resolves the file manager of the currently
            // selected device.
            DeviceManager.Current = () => RealTimeDeviceViewModel?.DeviceInfo?.FileManager;
            Messenger.Default.Register<MeterConnectionToggledMessage>(this, async msg => await OnConnectionToggled(msg));
            Messenger.Default.Register<LoadParametersMessage>(this, async msg => await OnLoadParametersMessage(msg));
            Messenger.Default.Register<UpdateCurrentValueMessage<MainDeviceViewModel>>(this, UpdateCurrentValue);
            Messenger.Default.Register<MeterRemovedMessage>(this, RemoveMeter);
            Load();
        }

        private void SetSelectedMeterInfo(DeviceInfoViewModel value, bool connect)
        {
            // Reselecting the same meter only connects if it is not already connected.
            if (_selectedMeterInfo != value)
            {
                if (_selectedMeterInfo != null)
                {
                    _selectedMeterInfo.IsSelected = false;
                    if (DeviceViewModel != null)
                    {
                        DeviceViewModel.IsSelected = false;
                    }
                    // The previous meter is deselected and disconnected before its view model is
                    // replaced.
                    Disconnect();
                }
                if (value != null)
                {
                    Set(nameof(SetSelectedMeterInfo), ref _selectedMeterInfo, value);
                    value.IsSelected = true;
                }
                else
                {
                    // Clearing the selection never connects.
                    connect = false;
                }
                // The field is assigned through Set above, so the public property's change is
                // raised here.
                RaisePropertyChanged(nameof(SelectedMeterInfo));
                // With nothing selected, an empty MainDeviceViewModel is used, so
                // RealTimeDeviceViewModel is not left null by this method.
                RealTimeDeviceViewModel = _selectedMeterInfo == null ?
                    new MainDeviceViewModel() :
                    new MainDeviceViewModel((ushort)_selectedMeterInfo.SerialPortConnectionSettings.DeviceId, SelectedMeterInfo);
                DeviceViewModel = RealTimeDeviceViewModel;
                IsDeviceSelected = true;
                if (DeviceViewModel != null)
                {
                    DeviceViewModel.IsSelected = true;
                }
                if (connect)
                {
                    Connect();
                }
            }
            else if (_selectedMeterInfo != null && !_selectedMeterInfo.IsConnected && connect)
            {
                Connect();
            }
        }
        
        private void UpdateCurrentValue(UpdateCurrentValueMessage<MainDeviceViewModel> msg)
        {
            // When connected, the received view model becomes the displayed one. Otherwise its
            // values are copied into the current one.
            if (DeviceViewModel.IsConnected)
            {
                DeviceViewModel = msg.CurrentValue;
            }
            else
            {
                LoadOfflineParameters(msg.CurrentValue);
            }
            var setting = AppConfig.Default.AccessSettings.Current;
            // Resent so the UI re-evaluates access-dependent state for the newly shown parameters.
            Messenger.Default.Send(new UserAccessLevelChangedMessage(setting));
        }

        private void LoadOfflineParameters(MainDeviceViewModel device)
        {
            // With no live connection, status indicators are disabled and the received values are
            // merged into the current view instead of replacing it.
            foreach (var overall in DeviceViewModel.Connection.Details.OverallStatusCollection)
            {
                overall.IsEnabled = false;
            }
            foreach (var measurement in DeviceViewModel.Connection.Details.MeasurementStatusCollection)
            {
                measurement.IsEnabled = false;
            }
            DeviceViewModel.NotLoadedParameters.Clear();
            var modifiedOrError = new HashSet<ParameterDataRecord>();
            foreach (var item in DeviceViewModel.Source)
            {
                var parameter = DeviceViewModel.Model.TryGetParameter(item.Key);
                // Only writable parameters are compared. Parameters absent from the incoming
                // device are collected in NotLoadedParameters.
                if (parameter != null && !parameter.IsReadOnly)
                {
                    var deviceItem = item.Value;
                    ParameterDataRecord meterItem;
                    if (!device.Source.TryGetValue(item.Key, out meterItem))
                    {
                        DeviceViewModel.NotLoadedParameters.Add(deviceItem);
                        continue;
                    }
                    // Compares only up to the shorter of the two value lists. Extra entries on
                    // either side are left as they are.
                    for (int i = 0; i < deviceItem.ValueList.Count && i < meterItem.ValueList.Count; i++)
                    {
                        if (deviceItem.ValueList[i] != meterItem.ValueList[i])
                        {
                            modifiedOrError.Add(deviceItem);
                            deviceItem.ValueList[i] = meterItem.ValueList[i];
                        }
                    }
                }
            }
        }

        private void RemoveMeter(MeterRemovedMessage msg)
        {
            // Matched by reference against the message sender.
            var removedItem = Meters.FirstOrDefault(x => x == msg.Sender);
            if (removedItem != null)
            {
                Meters.Remove(removedItem);
            }
            // Also true when both are null, which clears IsDeviceSelected.
            if (removedItem == SelectedMeterInfo)
            {
                IsDeviceSelected = false;
            }
        }

        #endregion
        #region load data

        public void Load()
        {
            LoadMeters();
        }

        private void LoadMeters()
        {
            try
            {
                foreach (var d in SelrevoFileManager.Default.GetDevices())
                {
                    // Each device is opened in its own try, so one broken device does not stop the
                    // rest from loading.
                    try
                    {
                        var deviceViewModel = DeviceInfoViewModel.Open(d.DeviceName);
                        Meters.Add(deviceViewModel);
                        deviceViewModel.Logs.StartWatch();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        #endregion
        #region other
        private async Task OnConnectionToggled(MeterConnectionToggledMessage message)
        {
            // Any loaded parameter view is dropped first, so the toggle acts on the real-time view
            // model.
            RestoreRealMeter();
            var src = message.Sender as DeviceInfoViewModel;

            if (SelectedMeterInfo != null && SelectedMeterInfo.IsConnected)
            {
                if (!await CanChangeConnection())
                {
                    return;
                }
                // Toggling the meter that is already connected means disconnect, so src becomes
                // null and the selection is cleared.
                if (src == SelectedMeterInfo)
                {
                    src = null;
                }
            }
            SetSelectedMeterInfo(src, src != null);
        }
        private async Task OnLoadParametersMessage(LoadParametersMessage message)
        {
            ProgressDialogController progress = null;
            try
            {
                progress = await DialogService.ShowProgressAsync("Loading device parameters", "");
                var device = message.Sender as DeviceInfoViewModel;
                if (SelectedMeterInfo != null && SelectedMeterInfo.IsConnected)
                {
                    if (!await CanChangeConnection())
                    {
                        return;
                    }
                }
                Disconnect();
                SetSelectedMeterInfo(device, false);
                // A null file means no parameters were ever saved for this device, i.e. it was
                // never connected.
                var file = DeviceViewModel.MeterInformation.GetRecentParametersFile();
                if (file != null)
                {
                    DeviceViewModel.ConfigurationFile = file;
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        ReportBuilderViewModel.LoadParameters(DeviceViewModel, stream, true);
                        device.IsSelected = true;
                    }
                    // Broadcasts the loaded flow cell value under the FlowCell type token.
                    Messenger.Default.Send(new MeterInt16ParameterChangedMessage(ModbusGroups.FlowCell.Type, new short[] { (short)DeviceViewModel.Model.Flowcell }), ModbusGroups.FlowCell.Type);
                }
                else
                {
                    await progress.CloseAsync();
                    progress = null;
                    var result = await DialogService.ShowMessageAsync("", "Cannot load latest parameters, connection to the device should be made at least once", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Connect to the device",
                        NegativeButtonText = "Cancel"
                    });
                    if (result == MessageDialogResult.Affirmative)
                    {
                        Connect();
                    }
                    else
                    {
                        SetSelectedMeterInfo(null, false);
                    }
                }
                device = null;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (progress != null)
                {
                    await progress.CloseAsync();
                }
                // Runs on every exit, including cancel and error, so access-dependent UI is
                // refreshed.
                var setting = AppConfig.Default.AccessSettings.Current;
                Messenger.Default.Send(new UserAccessLevelChangedMessage(setting));
            }
        }
        private async Task<bool> CanChangeConnection()
        {
            return await DialogService.ShowMessageAsync("Caution", $"You are connected to the device '{SelectedMeterInfo.UniqueId}'. Are you sure you would like to disconnect from the device?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
            {
                AffirmativeButtonText = "Yes, disconnect from the device",
                AnimateShow = false,
                AnimateHide = false,
            }) == MessageDialogResult.Affirmative;
        }
        private void Disconnect()
        {
            DeviceViewModel.DisconnectAndClose();
            // A generation above the highest one collects all generations.
            GC.Collect(3, GCCollectionMode.Forced);
        }
        private void DisconnectDevice()
        {
            if (SelectedMeterInfo != null)
            {
                // The sender is this view model, not a DeviceInfoViewModel, so OnConnectionToggled
                // treats it as a disconnect.
                Messenger.Default.Send<MeterConnectionToggledMessage>(new MeterConnectionToggledMessage() { Sender = this });
            }
        }
        private void ConnectDevice()
        {
            if (SelectedMeterInfo != null)
            {
                Messenger.Default.Send<MeterConnectionToggledMessage>(new MeterConnectionToggledMessage() { Sender = SelectedMeterInfo });
            }
        }
        private void ToggleRequestingData()
        {
            CanRead = !CanRead;
        }
        private async Task Connect()
        {
            ushort slaveId = (ushort)DeviceViewModel.DeviceInfo.SerialPortConnectionSettings.DeviceId;
            // Turns polling on for the new connection.
            CanRead = true;
            GC.Collect(3, GCCollectionMode.Forced);
            var prorgess = await DialogService.ShowProgressAsync($"Connecting to '{DeviceViewModel.DeviceInfo.UniqueId}'", "Trying to connect...");
            prorgess.SetIndeterminate();
            var src = DeviceViewModel;
            var state = 0;
            // Counts meter read/write tasks that ran to completion. state stays 0 if no exchange
            // with the meter succeeded during this attempt.
            Action<MeterReadWriteEventMessage> action = (MeterReadWriteEventMessage msg) =>
            {
                msg.Task.ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        Interlocked.Increment(ref state);
                    }
                });
            };
            try
            {
                // Registered against the captured src, not the DeviceViewModel property, so the
                // Unregister in finally uses the same recipient even if DeviceViewModel is
                // replaced meanwhile.
                Messenger.Default.Register<MeterReadWriteEventMessage>(src, action);
                var messagesToWrite = await DeviceViewModel.ProcessUnwrittenMessages();
                SaveSimulationLog(DeviceViewModel);
                await DeviceViewModel.OpenAndConnect();
                // A failed open leaves the meter deselected and returns. finally still unregisters
                // the handler and closes the progress dialog.
                if (!DeviceViewModel.IsConnected)
                {
                    _selectedMeterInfo.IsSelected = false;
                    DeviceViewModel.IsSelected = false;
                    return;
                }
                bool shouldOverwrite = false;
                if (messagesToWrite.Count > 0)
                {
                    // Four status registers starting at MeasStatus are read before the calibration
                    // switch flag is checked.
                    var status = new ushort[4];
                    await ((IConcurrentMeterStream)DeviceViewModel.Device).ReadAsync(slaveId, ModbusGroups.Status.MeasStatus, status.Length, status, 0);
                    // With the calibration switch flag clear, only unprotected parameters are
                    // written. With it set, the user confirms overwriting everything.
                    if (!DeviceViewModel.Model.MeterStatus.HasFlag(MeterStatus.CalibrationSwitch))
                    {
                        shouldOverwrite = await SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowMessageAsync("Warning", "Calibration protection: only unprotected parameters will be written.", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                        {
                            AffirmativeButtonText = "Proceed",
                            NegativeButtonText = "Skip",
                        }) == MessageDialogResult.Affirmative;
                    }
                    else
                    {
                        shouldOverwrite = (await SimpleIoc.Default.GetInstance<IMvvmDialogService>()
                                                   .ShowMessageAsync("All parameters in device will be overwritten", "Are you sure?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                                                   {
                                                       AffirmativeButtonText = "Yes",
                                                       NegativeButtonText = "No",
                                                   }) == MessageDialogResult.Affirmative);
                    }
                }
                // Declining leaves messagesToWrite unqueued; the connection then continues to the
                // parameter check.
                if (shouldOverwrite)
                {
                    DeviceViewModel.ParamManager.mWriteMessageQ.AddRange(messagesToWrite);
                    prorgess.SetMessage("Writing parameters to device...");
                    prorgess.Maximum = 1;
                    prorgess.SetIndeterminate();
                    // Waits at least 60 one-second ticks, or one tick per queued message when
                    // there are more than 60, and stops as soon as the write queue is empty. For
                    // example, 120 messages allow up to 120 seconds.
                    for (int i = 0; i < 60 || i < messagesToWrite.Count; i++)
                    {
                        await Task.Delay(1000);
                        if (DeviceViewModel.ParamManager.mWriteMessageQ.Count == 0)
                        {
                            break;
                        }
                        // The remaining fraction is turned into progress. For example, 30 of 120
                        // left gives d = 0.25 and progress 0.75. If the queue has grown past the
                        // original count, d > 1 and progress shows 0 rather than a negative value.
                        double d = (double)DeviceViewModel.ParamManager.mWriteMessageQ.Count / messagesToWrite.Count;
                        prorgess.SetProgress(d > 1 ? 0 : 1 - d);

                    }
                }
                prorgess.SetIndeterminate();
                prorgess.SetMessage("Checking parameters...");
                var meterType = DeviceViewModel.MeterInformation.GeneralInformation.MeterType;
                var meterBodySerial = DeviceViewModel.MeterInformation.GeneralInformation.MeterbodySerialNumber;
                var electronicsSerial = DeviceViewModel.MeterInformation.GeneralInformation.ElectronicsSerialNumber;
                var parameterCheckSum = DeviceViewModel.MeterInformation.VersionsAndChecksums.ParameterVersion.Checksum;
                var parametersLoaded = false;
                var checksumLoaded = false;
                for (int i = 0; i < 60 && !(parametersLoaded && checksumLoaded); i++)
                {
                    await Task.Delay(1000);
                    // A value counts as arrived once its source holds an entry at ValueIndex. For
                    // example, ValueIndex 2 needs at least 3 entries.
                    if (meterType.Source.Count >= meterType.ValueIndex + 1 && meterBodySerial.Source.Count >= meterBodySerial.ValueIndex + 1 && electronicsSerial.Source.Count >= electronicsSerial.ValueIndex + 1)
                    {
                        parametersLoaded = true;
                    }
                    if (parameterCheckSum.Source.Count >= parameterCheckSum.ValueIndex + 1)
                    {
                        checksumLoaded = true;
                    }
                }
                await prorgess.CloseAsync();
                prorgess = null;
                // Only the identity values and at least one completed read/write are required. A
                // missing checksum alone does not fail the connection.
                if (!parametersLoaded || state == 0)
                {
                    await DialogService.ShowMessageAsync("Error", "Unable to connect to device, please check wiring and communication parameters");
                    // Thrown after the message so the catch below closes the connection.
                    throw new MeterConnectionException("Unable to connect to device, please check wiring and communication parameters");
                }
                var metertype = meterType.Value.ToString();
                var meterbodySerialValue = meterBodySerial.Value;
                var electronicsSerialValue = electronicsSerial.Value;
                var parameterCheckSumValue = parameterCheckSum.Value;
                var settings = DeviceViewModel.DeviceInfo.SerialPortConnectionSettings;
                // An empty stored identity is filled from the meter, so the first connection
                // adopts whatever device answers and never counts as a mismatch.
                if (string.IsNullOrWhiteSpace(settings.Metertype))
                {
                    settings.Metertype = metertype;
                }
                if (string.IsNullOrWhiteSpace(settings.MeterbodySerial))
                {
                    settings.MeterbodySerial = meterbodySerialValue;
                }
                if (string.IsNullOrWhiteSpace(settings.ElectronicsSerial))
                {
                    settings.ElectronicsSerial = electronicsSerialValue;
                }
                if (string.IsNullOrWhiteSpace(settings.ParameterChecksum))
                {
                    settings.ParameterChecksum = parameterCheckSumValue;
                }

                // Only meter type and the two serial numbers decide whether this is a different
                // device. A checksum difference alone is handled in the else branch.
                if (settings.Metertype != metertype || settings.MeterbodySerial != meterbodySerialValue || settings.ElectronicsSerial != electronicsSerialValue)
                {
                    var mdc = new MismatchedConnectionViewModel();
                    DialogService.ShowCustomDialog(mdc, 400, 300, "Connected device is different", "", "");
                    if (mdc.SelectedAction == MismatchedConnectionViewModel.ActionType.Cancel)
                    {
                        throw new MeterConnectionException("Connected device is different. Connection will be closed");
                    }
                    else if (mdc.SelectedAction == MismatchedConnectionViewModel.ActionType.NewDevice)
                    {
                        // The new record copies the current connection settings and then takes
                        // over the open connection. SelectedMeterInfo is set directly rather than
                        // through SetSelectedMeterInfo, which would disconnect.
                        var device = new DeviceInfoViewModel(SelrevoFileManager.Default.GenerateDeviceName());
                        settings.CopyPublicProperties(device.SerialPortConnectionSettings);
                        if (!device.EditAndSave())
                        {
                            throw new MeterConnectionException("Connected device is different. Connection will be closed");
                        }
                        DeviceViewModel.DeviceInfo.IsConnected = false;
                        DeviceViewModel.DeviceInfo = device;
                        device.IsConnected = true;
                        device.IsSelected = true;
                        Meters.Add(device);
                        _selectedMeterInfo = device;
                        RaisePropertyChanged(nameof(SelectedMeterInfo));
                        settings = device.SerialPortConnectionSettings;
                    }
                    // In both the update and new-device paths, the stored identity is overwritten
                    // with the values read from the meter.
                    settings.Metertype = metertype;
                    settings.MeterbodySerial = meterbodySerialValue;
                    settings.ElectronicsSerial = electronicsSerialValue;
                    settings.ParameterChecksum = parameterCheckSumValue;
                }
                else if (settings.ParameterChecksum != parameterCheckSumValue)
                {
                    // Going on adopts the meter's checksum as the stored one. Cancelling throws so
                    // the connection is closed.
                    if (await DialogService.ShowMessageAsync("Warning", "Parameter checksum is different from the one in the database", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Proceed",
                        NegativeButtonText = "Cancel",
                    }) == MessageDialogResult.Negative)
                    {
                        throw new MeterConnectionException("Parameter checksum is different from the one in the database. User canceled connetion");
                    }
                    DeviceViewModel.DeviceInfo.SerialPortConnectionSettings.ParameterChecksum = parameterCheckSumValue;
                }

                DeviceViewModel.DeviceInfo.SerialPortConnectionSettings.LastConnected = DateTime.Now;
                DeviceViewModel.DeviceInfo.SaveConnectionInformation();
                DeviceViewModel.TrySaveParameters();
                
            }
            catch (Exception e)
            {
                // Any failure during connecting closes the connection. The inner catch keeps a
                // failing close from escaping the handler.
                Console.Write(e);
                try
                {
                    DeviceViewModel.DisconnectAndClose();
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1);
                }

            }
            finally
            {
                Messenger.Default.Unregister(src, action);
                if (prorgess != null)
                {
                    await prorgess.CloseAsync();
                }
            }
        }
        private void RestoreRealMeter()
        {
            DeviceViewModel = RealTimeDeviceViewModel;
        }
        public void RereadReadonceParameters()
        {
            DeviceViewModel?.ReloadReadOnceParameters();
            // Avoids reloading the same view model twice when no parameter file is loaded.
            if (RealTimeDeviceViewModel != DeviceViewModel)
            {
                RealTimeDeviceViewModel?.ReloadReadOnceParameters();
            }
        }

        private async void WriteParametersIntoMeter()
        {
            // Nothing to write while the real-time view is shown.
            if (DeviceViewModel == RealTimeDeviceViewModel)
            {
                return;
            }
            if (!RealTimeDeviceViewModel.IsConnected)
            {
                await DialogService.ShowMessageAsync("Warning", "Device is not connected", MessageDialogStyle.Affirmative, new MetroDialogSettings
                {
                    AffirmativeButtonText = "Cancel"
                });
                return;
            }
            var mainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
            if (mainViewModel != null)
            {
                if (!mainViewModel.SidePanel.RealTimeDeviceViewModel.Model.MeterStatus.HasFlag(MeterStatus.CalibrationSwitch))
                {
                    if (await SimpleIoc.Default.GetInstance<IMvvmDialogService>()
                                          .ShowMessageAsync("Warning", "Calibration protection: only unprotected parameters will be written. Do you want to proceed?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                                          {
                                              AffirmativeButtonText = "Proceed",
                                              NegativeButtonText = "Cancel"
                                          }) != MessageDialogResult.Affirmative)
                    {
                        return;
                    }
                }
            }
            var versionParameter = RealTimeDeviceViewModel.Model.TryGetParameter(ModbusType.ParamVersion);
            // Both parameter sets must carry the same parameter version. The first value of
            // ParamVersion is converted from hex before comparing.
            var selectedVersion = StringFormatter.HexToVersion((int)DeviceViewModel.Model.TryGetParameter(ModbusType.ParamVersion).Values[0].Numeric);
            var currentversion = StringFormatter.HexToVersion((int)versionParameter.Values[0].Numeric);
            if (selectedVersion != currentversion)
            {
                await DialogService.ShowMessageAsync("Warning", $"Can not load parameters: parameter version '{selectedVersion}' is wrong. Expected parameter version is '{currentversion}'. To import parameters from older versions go offline and load the parameter file.", MessageDialogStyle.Affirmative, new MetroDialogSettings
                {
                    AffirmativeButtonText = "Cancel"
                });

                return;
            }
            ReportBuilderViewModel.LoadParametersIntoMeter(DeviceViewModel.ParamManager.mParamContainer, RealTimeDeviceViewModel, true, true);
            // After writing, the view returns to the live device and the loaded file is recorded
            // as the one written.
            DeviceViewModel = RealTimeDeviceViewModel;
            var model = SimpleIoc.Default.GetInstance<MainViewModel>();
            model.LastWrittenParameterFile = model.LastLoadedParameterFile;
        }
        #endregion
    }
}
