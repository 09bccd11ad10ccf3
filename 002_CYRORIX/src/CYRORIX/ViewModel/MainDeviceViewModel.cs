/*
 * Holds one meter as the program shows it. A parameter file is loaded into ParamManager, the live,
 * parameter and hidden record tables and State, and the tab view models are built over these.
 * OpenAndConnect opens the connection; for a device with no loaded file it detects the version,
 * loads its definition and rebuilds the tabs. It then stamps the slave id on every record and
 * starts the read/write counter job and the live-data job. DisconnectAndClose stops the jobs and
 * closes the connection. CopyValuesToState moves the records' text values into State's numbers;
 * SaveParameters writes them back into the definition file's structure, converting numbers between
 * the grids' culture and the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.BleDevices;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.MesurementUnitProviders;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.PreferencesModels;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Helper;
using CYRORIX.Jobs;
using CYRORIX.modals;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.ViewModels.LoggingViewModels;
using CYRORIX.ViewModels.MeterInformationViewModels;
using CYRORIX.ViewModels.MeterViewModels;
using CYRORIX.ViewModels.SidePanelViewModels;
using CYRORIX.ViewModels.TrendingViewModels;

namespace CYRORIX.ViewModel
{
    /// <summary>
    /// One meter as the program shows it: its connection, its parameters (the parameter definition file in
    /// ParamManager and the live / parameter tables), its state for the charts and the tabs of the main window.
    /// </summary>
    public partial class MainDeviceViewModel : BasicViewModel, IDeviceModel
    {
        /// <summary>
        /// The backing field of IsConnected; a change raises ConnectionChaged.
        /// </summary>
        private bool _isConnected;
        private bool _isSelected;
        private IList<IMeterTabIem> _tabs;
        /// <summary>
        /// Both jobs are created in OpenAndConnect and stopped and set to null in
        /// DisconnectAndClose, so a new connection gets new jobs.
        /// </summary>
        private MeaterReadWriteCounterJob _readWriteCounterJob;
        /// <summary>
        /// Set only for BLE connections while the WatchBleRssi preference is on; StopRssiWatching
        /// clears it.
        /// </summary>
        private DeviceRssiWatcher _rssiWatcher;
        /// <summary>
        /// Assigned only after Open and, for a new device, version detection have succeeded, so
        /// Device stays null after a failed connect.
        /// </summary>
        private IConcurrentMeterConnection _connection;

        #region Construction

        /// <summary>
        /// Placeholder while no device is selected.
        /// </summary>
        public MainDeviceViewModel()
        {
            // The tabs are built over the empty default State and tables; no file is loaded.
            CreateTabs();
        }

        /// <summary>
        /// A device of the side panel, with its latest saved parameters (or the defaults of its version).
        /// </summary>
        public MainDeviceViewModel(ushort slaveId, DeviceInfoViewModel info)
            : this(slaveId, info, GetConfigurationFile(info))
        {
        }

        /// <summary>
        /// A device shown with the parameters of <paramref name="configFile"/> (a definition file or a saved parameter file).
        /// </summary>
        public MainDeviceViewModel(ushort? slaveId, DeviceInfoViewModel info, string configFile)
        {
            // A null slave id becomes 0; OpenAndConnect later replaces it with the connection
            // settings' DeviceId.
            SlaveId = slaveId ?? 0;
            DeviceInfo = info;
            ConfigurationFile = configFile;
            // Without a file, the tables and State stay empty; GetConfigurationFile returns null
            // for a device with no saved file and no known version.
            if (!string.IsNullOrEmpty(configFile))
            {
                LoadConfiguration(configFile);
            }
            // This runs after LoadConfiguration, so the tabs are created over the filled Source
            // and State.
            CreateTabs();
        }

        /// <summary>
        /// OpenAndConnect calls this again after loading a detected definition. Every tab view
        /// model is replaced, so the old UimCare and Connection must be cleaned up first and _tabs
        /// reset for Tabs to rebuild.
        /// </summary>
        private void CreateTabs()
        {
            Connection = new ConnectionViewModel(State, this);
            Connection.ProfileSymmetry.SetDevice(this);
            // MeterInformation gets the Source collection object itself, which LoadConfiguration
            // fills.
            MeterInformation = new MeterInformationViewModel { Device = this, Source = Source };
            if (DeviceInfo != null)
            {
                MeterInformation.SiteInformation = DeviceInfo.SiteInformation;
            }
            LiveData = new LiveDataViewModel(LiveDataTable, this);
            ParamData = new ParamDataViewModel(ParamDataTable, this);
            UimCare = new UimCareTabViewModel(this);
            Logging = new DeviceLoggingViewModel(this);
            Trending = new TrendingViewModel(this);
        }

        /// <summary>
        /// The order of choice is the most recent saved parameter file that still exists, then the
        /// imperial simulation file for simulation with UnitCode 1, then the fixed UIM definition
        /// for a simulated device without a version, then the definition of the typed version. The
        /// result is null when there is no version.
        /// </summary>
        private static string GetConfigurationFile(DeviceInfoViewModel info)
        {
            var saved = info?.FileManager?.TryGetRecentParametersFile();
            if (!string.IsNullOrEmpty(saved) && File.Exists(saved))
            {
                return saved;
            }
            var settings = info?.SerialPortConnectionSettings;
            if (settings != null && settings.UseSimulationMode && settings.UnitCode == 1)
            {
                // Path.GetFullPath resolves this relative path against the current working
                // directory.
                return Path.GetFullPath("configs/Simulation/Imperial.xml");
            }
            var typed = info?.TypedVersion;
            if (settings != null && settings.UseSimulationMode && typed?.Version == null)
            {
                // the definition a simulated device gets when it is added
                return DeviceVersions.GetConfigurationFile(DeviceVersions.Uim, "2.4.0");
            }
            return typed?.Version == null ? null : DeviceVersions.GetConfigurationFile(typed.Type, typed.Version);
        }

        /// <summary>
        /// Loads the parameter file into ParamManager, the tables and the meter state, showing the file's values.
        /// </summary>
        private void LoadConfiguration(string configFile)
        {
            // ParamManager is loaded first because PopulateTreeAndGrids builds the tables from its
            // registers; State is built from the same file's DTO.
            ParamManager.LoadParameters(configFile);
            State.Current = ReadParameterFile(configFile).FromDto();

            Utils.PopulateTreeAndGrids(SlaveId, ParamManager, LiveDataTable, LiveDataIDHash, ParamDataTable, ParamDataIDHash);
            // Register records placed in neither the live nor the parameter table go to
            // HiddenIDHash, so AggregatedSource covers every record.
            foreach (DictionaryEntry entry in ParamManager.mRegisterParamTableHash)
            {
                var record = (ParameterDataRecord)entry.Value;
                if (!LiveDataIDHash.ContainsKey(record.ModbusId) && !ParamDataIDHash.ContainsKey(record.ModbusId))
                {
                    HiddenIDHash.Add(record.ModbusId, record);
                }
            }
            // Parameters with ModbusID 0 or an empty value are skipped. A comma-separated value
            // becomes the record's list, each item passed through FromFileValue: "1.5,2" becomes
            // "1,5" and "2" in a culture whose decimal separator is the comma.
            foreach (var p in ParamManager.mParamContainer.ParameterGroups.SelectMany(g => g.Parameters))
            {
                if (p.ModbusID != 0 && !string.IsNullOrEmpty(p.Value) && ParamManager.mRegisterParamTableHash[p.ModbusID] is ParameterDataRecord rec)
                {
                    // Value-changed handling of the record is off while the file values are set
                    // and is turned back on right after.
                    rec.IgnoreValueChangedEvent = true;
                    rec.ValueList.Replace(p.Value.Split(',').Select(FromFileValue).ToList());
                    rec.IgnoreValueChangedEvent = false;
                }
            }
            // Source gets only the live and parameter tables; AggregatedSource gets the hidden
            // records too.
            Source.Add(LiveDataIDHash);
            Source.Add(ParamDataIDHash);
            AggregatedSource.Add(LiveDataIDHash);
            AggregatedSource.Add(ParamDataIDHash);
            AggregatedSource.Add(HiddenIDHash);
            // State's numeric values now follow the file's values.
            CopyValuesToState();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the constructor and by OpenAndConnect.
        /// </summary>
        public ushort SlaveId { get; private set; }

        public DeviceInfoViewModel DeviceInfo { get; set; }

        public InstrumentConnectionSettingsViewModel ConnectionSettings => DeviceInfo?.SerialPortConnectionSettings;

        public string ConfigurationFile { get; set; }

        public string Name => DeviceInfo?.UniqueId;

        public event EventHandler ConnectionChaged;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // The event is raised only when Set reports that the value actually changed.
                if (Set(ref _isConnected, value))
                {
                    ConnectionChaged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }

        public ParamManager ParamManager { get; } = new ParamManager();

        public ObservableCollection<ParameterDataRecord> LiveDataTable { get; } = new ObservableCollection<ParameterDataRecord>();

        public ObservableCollection<ParameterDataRecord> ParamDataTable { get; } = new ObservableCollection<ParameterDataRecord>();

        public ObservableDictionary<ushort, ParameterDataRecord> LiveDataIDHash { get; } = new ObservableDictionary<ushort, ParameterDataRecord>();

        public ObservableDictionary<ushort, ParameterDataRecord> ParamDataIDHash { get; } = new ObservableDictionary<ushort, ParameterDataRecord>();

        /// <summary>
        /// Records the tables do not show (hidden by their options).
        /// </summary>
        public ObservableDictionary<ushort, ParameterDataRecord> HiddenIDHash { get; } = new ObservableDictionary<ushort, ParameterDataRecord>();

        /// <summary>
        /// The records of the live and parameter tables.
        /// </summary>
        public ParametersCollection Source { get; } = new ParametersCollection();

        /// <summary>
        /// All records of the parameter file, the hidden ones too.
        /// </summary>
        public ParametersCollection AggregatedSource { get; } = new ParametersCollection();

        /// <summary>
        /// Parameters of the device that a loaded parameter file does not hold.
        /// </summary>
        public ObservableCollection<ParameterDataRecord> NotLoadedParameters { get; } = new ObservableCollection<ParameterDataRecord>();

        /// <summary>
        /// State.Current exists from the start, with an empty group list, so CopyValuesToState and
        /// AddTabs can run before any file is loaded.
        /// </summary>
        public MeterStateContainer State { get; } = new MeterStateContainer { Current = new MeterState { ParameterGroups = new List<ParameterGroupModel>() } };

        public MeterState Model => State.Current;

        public SiteInformation SiteInformation => State.Current?.SiteInformation;

        /// <summary>
        /// The open connection (IConcurrentMeterStream), null while disconnected.
        /// </summary>
        public object Device => _connection;

        /// <summary>
        /// Version 1 when there is no model.
        /// </summary>
        public int MajorVersion => Model?.GetMajorVersion() ?? 1;

        /// <summary>
        /// The US customary provider is used only when the model says so; otherwise, including with
        /// no model, the metric one.
        /// </summary>
        public IMesurementProvider UnitTypeFormatProvider =>
            Model?.MesurementSystemType == MesurementSystemType.UsCustomary
                ? UsCustomarySystemProvider.Singleton
                : MetricSystemProvider.Singleton;

        /// <summary>
        /// Null while disconnected; each connection creates a new job.
        /// </summary>
        public LiveDataJob LiveDataJob { get; private set; }

        #endregion

        #region Tabs

        public ConnectionViewModel Connection { get; private set; }

        public MeterInformationViewModel MeterInformation { get; private set; }

        public LiveDataViewModel LiveData { get; private set; }

        public ParamDataViewModel ParamData { get; private set; }

        public UimCareTabViewModel UimCare { get; private set; }

        public DeviceLoggingViewModel Logging { get; private set; }

        public TrendingViewModel Trending { get; private set; }

        /// <summary>
        /// The tabs of the main window, in tab order.
        /// </summary>
        public IList<IMeterTabIem> Tabs
        {
            get
            {
                // Built once and cached; OpenAndConnect sets _tabs to null after CreateTabs so the
                // next read builds the list over the new view models, and AddTabs may append
                // Diagnostics.
                if (_tabs == null)
                {
                    var tabs = new List<IMeterTabIem> { Connection, MeterInformation, LiveData, ParamData, UimCare };
                    AddTabs(tabs);
                    _tabs = tabs;
                }
                return _tabs;
            }
        }

        partial void AddTabs(IList<IMeterTabIem> tabs);

        /// <summary>
        /// The groups of the parameter file, with their records below them from <paramref name="level"/> 1 on.
        /// </summary>
        public HierarchicalViewModel Nodes { get; } = new HierarchicalViewModel();

        /// <summary>
        /// At level 0 only the group nodes are added. From level 1, each group also gets one child
        /// per parameter with a nonzero ModbusID, bound to its register record.
        /// </summary>
        public void BuildNodes(int level)
        {
            Nodes.Clear();
            foreach (var group in ParamManager.mParamContainer.ParameterGroups)
            {
                var node = Nodes.Add(group.Name);
                if (level < 1)
                {
                    continue;
                }
                foreach (var p in group.Parameters.Where(x => x.ModbusID != 0))
                {
                    node.Children.Add(p.Name).ViewModel = ParamManager.mRegisterParamTableHash[p.ModbusID];
                }
            }
            // One notification after the whole rebuild.
            RaisePropertyChanged(nameof(Nodes));
        }

        #endregion

        #region Connection

        /// <summary>
        /// Opens the connection of the device settings, reads the meter into the tables in the live-data loop.
        /// </summary>
        public async Task OpenAndConnect()
        {
            // Thrown before anything is opened; any later failure is caught below and does not
            // reach the caller.
            var settings = ConnectionSettings ?? throw new MeterConnectionException("No device is selected");
            IConcurrentMeterConnection connection = null;
            try
            {
                connection = CreateConnection(settings);
                await connection.Open();
                // An empty ConfigurationFile means no definition is loaded yet. The version is
                // detected over the open connection with the settings' DeviceId; DeviceInfo is not
                // null here because the settings came from it.
                if (string.IsNullOrEmpty(ConfigurationFile))
                {
                    // a new device: the definition file of the meter's version, in tabs made again on its parameters
                    (DeviceInfo.TypedVersion, ConfigurationFile) = await DeviceVersions.Detect(connection, (ushort)settings.DeviceId, DeviceInfo.TypedVersion.Type);
                    LoadConfiguration(ConfigurationFile);
                    // The old tab view models are cleaned up before CreateTabs replaces them; the
                    // empty property name tells bindings that every property may have changed.
                    UimCare.Cleanup();
                    Connection.Cleanup();
                    CreateTabs();
                    _tabs = null;
                    RaisePropertyChanged(string.Empty);
                }
            }
            catch (Exception e)
            {
                // not connected: the caller sees IsConnected false
                connection?.Dispose();
                Console.WriteLine(e);
                // The message appears only when a dialog service is registered; either way the
                // method returns normally with IsConnected still false.
                var dialogService = SimpleIoc.Default.IsRegistered<IMvvmDialogService>() ? SimpleIoc.Default.GetInstance<IMvvmDialogService>() : null;
                if (dialogService != null)
                {
                    await dialogService.ShowMessageAsync("Unable to connect to device", e.GetBaseException().Message);
                }
                return;
            }
            // Stored only after success.
            _connection = connection;

            SlaveId = (ushort)settings.DeviceId;
            // The settings' DeviceId becomes the slave id of every register record before
            // InitModbusGroups runs with it as text.
            foreach (var record in ParamManager.mRegisterParamTableHash.Values.Cast<ParameterDataRecord>())
            {
                record.SlaveId = SlaveId;
            }
            Utils.InitModbusGroups(ParamManager, SlaveId.ToString());

            // The counter job's start and finish events drive the TX and RX indicators of the
            // Connection tab.
            _readWriteCounterJob = new MeaterReadWriteCounterJob();
            _readWriteCounterJob.OperationStarted += on => Connection.RxTx.TxStatus.Status = on;
            _readWriteCounterJob.OperationFinished += on => Connection.RxTx.RxStatus.Status = on;
            _readWriteCounterJob.Start();

            // LiveDataJob's constructor casts Device, which is _connection, to
            // IConcurrentMeterStream, so _connection must already be set here.
            LiveDataJob = new LiveDataJob(this);
            LiveDataJob.Start();
            // Raises ConnectionChaged only after both jobs have started.
            IsConnected = true;
            if (DeviceInfo != null)
            {
                DeviceInfo.IsConnected = true;
            }
            RaisePropertyChanged(nameof(Device));

            // RSSI is watched only for BLE connections while the preference is on. The start time
            // is stored so RaiseLiveDataUpdated can stop the watch after
            // MaxHoursOfBleRssiWatching.
            if (settings.IsBleConnection && SimpleIoc.Default.GetInstance<PreferencesModel>().General.WatchBleRssi)
            {
                SimpleIoc.Default.GetInstance<PreferencesModel>().General.BleRssiWatchStartTime = DateTime.Now;
                _rssiWatcher = new DeviceRssiWatcher(settings.BleDeviceId);
                _rssiWatcher.StartWatching();
            }
        }

        private IConcurrentMeterConnection CreateConnection(InstrumentConnectionSettingsViewModel settings)
        {
            // Simulation needs ConfigurationFile set: the connection is built from that file's DTO
            // and a stream opened on log.csv in the device's log folder.
            if (settings.UseSimulationMode)
            {
                var dto = ReadParameterFile(ConfigurationFile);
                var log = File.OpenRead(Path.Combine(DeviceInfo.FileManager.LogFilesRoot, "log.csv"));
                return new SimulationModeConcurrentConnection(new SimulationModeConnection(dto, log));
            }
            else
            {
                // Data bits are fixed at 8; parity and stop bits are cast from the settings into
                // the System.IO.Ports enums; an empty or blank host becomes the loopback address.
                var modbusSettings = new ModbusConnectionSettings
                {
                    ConnectionType = settings.Type,
                    SlaveId = (ushort)settings.DeviceId,
                    PortName = settings.SelectedPortName,
                    BaudRate = settings.BaudRate,
                    DataBits = 8,
                    Parity = (System.IO.Ports.Parity)settings.ParityValue,
                    StopBits = (System.IO.Ports.StopBits)settings.StopBits,
                    Timeout = TimeSpan.FromMilliseconds(settings.Timeout),
                    Hostname = string.IsNullOrWhiteSpace(settings.TcpHost) ? "127.0.0.1" : settings.TcpHost,
                    TcpPort = settings.TcpPort,
                    BleDeviceId = settings.BleDeviceId,
                };
                return new ConcurrentMeterConnection(
                    ModbusConnectionFactory.Create(modbusSettings, SimpleIoc.Default.GetInstance<IMvvmDialogService>()));
            }

        }

        /// <summary>
        /// Stops the jobs and closes the connection.
        /// </summary>
        public void DisconnectAndClose()
        {
            // The jobs are stopped and dropped first, and only then is the connection closed.
            LiveDataJob?.Stop();
            LiveDataJob = null;
            _readWriteCounterJob?.Stop();
            _readWriteCounterJob = null;
            StopRssiWatching();
            if (Logging?.IsLogStarted == true)
            {
                Logging.StopLog();
            }

            // The field is cleared before closing, so Device reads null from here on.
            var connection = _connection;
            _connection = null;
            if (connection != null)
            {
                try
                {
                    // Close gets five seconds and the wait gives up after ten. An exception from
                    // either is only logged, and Dispose runs in every case.
                    connection.Close(TimeSpan.FromSeconds(5)).Wait(TimeSpan.FromSeconds(10));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                connection.Dispose();
                if (DeviceInfo != null)
                {
                    DeviceInfo.IsConnected = false;
                }
            }
            // Set even when no connection was open.
            IsConnected = false;
            RaisePropertyChanged(nameof(Device));
        }

        private void StopRssiWatching()
        {
            _rssiWatcher?.StopWatching();
            _rssiWatcher = null;
        }

        /// <summary>
        /// Called by the live-data loop after each read cycle: the meter state follows the tables.
        /// </summary>
        public void RaiseLiveDataUpdated()
        {
            // State takes the table values first, and only then are its listeners told.
            CopyValuesToState();
            State.RaiseStateUpdated();

            // Each call copies the RSSI into the connection settings. The watch stops once the
            // start time is missing or older than MaxHoursOfBleRssiWatching: with a limit of 2, on
            // the first call after two hours.
            if (_rssiWatcher != null)
            {
                ConnectionSettings.BleSignalStrength = _rssiWatcher.SignalStrength;
                var general = SimpleIoc.Default.GetInstance<PreferencesModel>().General;
                if (general.BleRssiWatchStartTime == null ||
                    DateTime.Now - general.BleRssiWatchStartTime.Value > TimeSpan.FromHours(general.MaxHoursOfBleRssiWatching))
                {
                    StopRssiWatching();
                }
            }
        }

        /// <summary>
        /// For each register record with a matching state parameter, the value text at each index
        /// is parsed into Numeric at the same index, up to the shorter of the two lengths. Text
        /// that does not parse leaves the old number.
        /// </summary>
        private void CopyValuesToState()
        {
            var state = State.Current;
            if (state?.ParameterGroups == null)
            {
                return;
            }
            foreach (DictionaryEntry entry in ParamManager.mRegisterParamTableHash)
            {
                var record = (ParameterDataRecord)entry.Value;
                var values = state.TryGetParameter(record.ModbusId)?.Values;
                if (values == null)
                {
                    continue;
                }
                var strings = record.ValueList.ToArray();
                for (int i = 0; i < values.Length && i < strings.Length; i++)
                {
                    if (StringFormatter.TryParseNumeric(strings[i], out double value))
                    {
                        values[i].Numeric = value;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the edits made while offline out of the write queue.
        /// </summary>
        public Task<List<ModbusWriteHoldingMsg>> ProcessUnwrittenMessages()
        {
            // Copying and clearing run under the queue's lock, so an edit enqueued under the same
            // lock is either returned or kept, never lost between the two steps; the returned task
            // is already complete.
            lock (ParamManager.mWriteMessageQ)
            {
                var messages = ParamManager.mWriteMessageQ.ToList();
                ParamManager.mWriteMessageQ.Clear();
                return Task.FromResult(messages);
            }
        }

        /// <summary>
        /// Reads the parameters that are read once again.
        /// </summary>
        public void ReloadReadOnceParameters()
        {
            // Nothing happens while disconnected.
            if (IsConnected)
            {
                Utils.ResetModbusGroups(ParamManager, SlaveId.ToString());
            }
        }

        public DeviceSeriesType GetDeviceType()
        {
            // UIM unless the model reports an LPM.
            return Model != null && Model.IsLpm() ? DeviceSeriesType.LPM : DeviceSeriesType.UIM;
        }

        /// <summary>
        /// Clears the state history (a device read from a log).
        /// </summary>
        public void Reset()
        {
            State.Clear();
        }

        #endregion

        #region Parameter files

        /// <summary>
        /// Writes the parameter file with the current values (the format of the definition files).
        /// </summary>
        public void SaveParameters(Stream stream)
        {
            // The loaded file's own DTO is the base, so its structure is kept. Only parameters
            // whose record has at least one value get a new Value, and null parameter lists count
            // as empty.
            var dto = ReadParameterFile(ConfigurationFile);
            foreach (var p in dto.ParameterGroups.SelectMany(g => g.Parameters ?? new List<ParameterDto>()))
            {
                if (p.ModbusId != 0 && ParamManager.mRegisterParamTableHash[(ushort)p.ModbusId] is ParameterDataRecord record && record.ValueList.Count > 0)
                {
                    p.Value = string.Join(",", record.ValueList.Select(ToFileValue));
                }
            }
            // The result is written as ParameterContainerDto XML.
            new XmlSerializer(typeof(ParameterContainerDto)).Serialize(stream, dto);
        }

        private static ParameterContainerDto ReadParameterFile(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return ParameterContainerDto.Deserialize(stream);
            }
        }

        // the grids show numbers in the UI culture; the file holds them invariant, as its separator is the comma
        private static string ToFileValue(string value)
        {
            // Text starting with "0x" and text that is not numeric are kept; a number is written
            // in the invariant culture, so a grid value parsed as 1.5 becomes "1.5".
            return value != null && !value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && StringFormatter.TryParseNumeric(value, out double number)
                ? number.ToString(CultureInfo.InvariantCulture)
                : value;
        }

        // the reverse of ToFileValue: the file's invariant numbers in the grids' culture; hex and text stay
        internal static string FromFileValue(string value)
        {
            // Only text that parses as an invariant float gets its "." replaced by the current
            // decimal separator: "1.5" becomes "1,5" in a comma culture, while "0x10" fails
            // NumberStyles.Float and stays.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                ? value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                : value;
        }

        /// <summary>
        /// Saves the parameters into the device's parameter folder; false when that fails.
        /// </summary>
        public bool TrySaveParameters()
        {
            try
            {
                var manager = DeviceInfo?.FileManager;
                // Without a file manager or a loaded file, the result is false without an
                // exception.
                if (manager == null || string.IsNullOrEmpty(ConfigurationFile))
                {
                    return false;
                }
                Directory.CreateDirectory(manager.ParameterFilesRoot);
                // MeterInformation builds the file name from the manager and the current time; a
                // failure anywhere is logged and returns false.
                var file = Path.Combine(manager.ParameterFilesRoot, MeterInformation.GenerateParameterFileName(manager, DateTime.Now));
                using (var stream = File.Create(file))
                {
                    SaveParameters(stream);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The device is disconnected first, then the tab view models are cleaned up and State is
        /// disposed, and the base cleanup comes last.
        /// </summary>
        public override void Cleanup()
        {
            DisconnectAndClose();
            UimCare.Cleanup();
            Connection.Cleanup();
            State.Dispose();
            base.Cleanup();
        }
    }
}
