/*
 * Holds the settings for one instrument connection, which can be serial ("rtu"), TCP, Bluetooth LE
 * or simulation, and exposes them for binding. Type chooses the kind, and UseSimulationMode
 * overrides it. The Is* helpers derive the active kind from these two, and they drive both the
 * computed flags and Title and the ShouldSerialize* methods. Through those methods XmlSerializer
 * writes only the fields of the active kind. On construction the serial port list is filled and
 * every [XmlElement] property is then set from the application settings.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using CYRORIX.Helpers;
using CYRORIX.Mvvm;
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;


namespace CYRORIX.ViewModels
{
    [Serializable]
    public class InstrumentConnectionSettingsViewModel : BasicViewModel
    {
        #region Construction

        public InstrumentConnectionSettingsViewModel()
        {
            // The order matters. UpdatePortNames clears SelectedPortName, so calling it after the
            // settings load would discard a saved port that is not currently attached. Called
            // first, it leaves the loaded value as it is.
            UpdatePortNames();
            LoadDefaultSettings();
        }
        #endregion


        #region Private Fields
        private const string SimulationType = "simulation";
        [NonSerialized] private ICommand _dropDownOpenedCommand;

        private string _type = "rtu";
        private int _timeout;
        private int _deviceId = 1;
        private int? _secondDeviceId;
        private DateTime? _lastConnected;
        private bool _useSimulationMode;

        #endregion

        #region ComPorts

        [XmlIgnore]
        public ObservableCollection<string> PortNames { get; } = new ObservableCollection<string>();

        public ICommand UpdatePortNamesCommand =>
            _dropDownOpenedCommand ?? (_dropDownOpenedCommand = new SafeRelayCommandWithMessage(UpdatePortNames));

        #endregion

        /// <summary>
        /// Simulation takes priority: when it is active, IsRtu, IsTcp and IsBle all return false,
        /// whatever Type says.
        /// </summary>
        private bool IsSimulation()
        {
            return UseSimulationMode;

        }

        private bool IsRtu()
        {
            if (IsSimulation()) return false;
            // A null or empty Type counts as serial, so a connection with no type set is treated
            // as "rtu".
            return string.IsNullOrEmpty(Type) || string.Equals(Type, "rtu", StringComparison.OrdinalIgnoreCase);

        }

        private bool IsTcp()
        {
            if (IsSimulation()) return false;
            return string.Equals(Type, "tcp", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsBle()
        {
            if (IsSimulation()) return false;
            return string.Equals(Type, "ble", StringComparison.OrdinalIgnoreCase);
        }

        [XmlIgnore]
        public string Title
        {
            get
            {
                if (IsSimulationConnection) return "Simulation";
                if (IsTcpConnection) return string.IsNullOrEmpty(TcpHost) ? "127.0.0.1" : TcpHost;
                if (IsBleConnection) return "Bluetooth";
                return SelectedPortName;
            }
        }
        #region Type (string)

        [XmlElement]
        public string Type
        {
            get => _type;
            set
            {
                // Every flag and Title is computed from Type, so change notifications are raised
                // for all of them, whether or not the value actually changed.
                Set(ref _type, value);
                RaisePropertyChanged(() => IsSimulationConnection);
                RaisePropertyChanged(() => IsRtuConnection);
                RaisePropertyChanged(() => IsTcpConnection);
                RaisePropertyChanged(() => IsBleConnection);
                RaisePropertyChanged(() => UseSimulationMode);
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize&lt;Name&gt; methods to decide whether to write each
        /// property. Type is left out in simulation, where UseSimulationMode is written instead.
        /// </summary>
        public bool ShouldSerializeType()
        {
            return !IsSimulation();
        }


        #endregion
        #region Timeout (int)

        [XmlElement("Timeout")]
        public int Timeout
        {
            get => _timeout;
            set => Set(ref _timeout, value);
        }

        #endregion

        #region DeviceId (int)

        [XmlElement("DeviceId")]
        public int DeviceId
        {
            get => _deviceId;
            set => Set(ref _deviceId, value);
        }

        #endregion

        #region SecondDeviceId (int?)

        [XmlElement]
        public int? SecondDeviceId
        {
            get => _secondDeviceId;
            set
            {
                // Set returns true only when the value changes, so UseSecondDeviceId is
                // re-notified only on an actual change.
                if (Set(ref _secondDeviceId, value))
                    RaisePropertyChanged(() => UseSecondDeviceId);
            }
        }

        [XmlIgnore]
        public bool UseSecondDeviceId
        {
            // True only for a positive id; null, 0 and negative values all read as "not used".
            get => SecondDeviceId is null or <= 0 ? false : true;
            set
            {
                // Turning the option on keeps an existing positive id. Otherwise the id becomes
                // DeviceId + 1, or 2 when DeviceId is 0 or negative; for example, DeviceId 5 gives
                // 6 and DeviceId 0 gives 2. Turning it off clears the id to null.
                if (value)
                {
                    if (SecondDeviceId is > 0) return;
                    SecondDeviceId = DeviceId > 0 ? DeviceId + 1 : 2;
                }
                else
                {
                    SecondDeviceId = null;
                }
            }
        }
        #endregion

        #region LastConnected (DateTime)

        [XmlElement]
        public DateTime? LastConnected
        {
            get => _lastConnected;
            set => Set(ref _lastConnected, value);
        }
        #endregion

        #region Metertype (string)

        [XmlElement]
        public string Metertype { get; set; }

        #endregion

        #region MeterbodySerial (string)

        [XmlElement]
        public string MeterbodySerial { get; set; }

        #endregion

        #region ElectronicsSerial (string)

        [XmlElement]
        public string ElectronicsSerial { get; set; }

        #endregion

        #region ParameterChecksum (string)

        [XmlElement]
        public string ParameterChecksum { get; set; }

        #endregion

        #region IsSimulationConnection (bool)

        [XmlIgnore]
        public bool IsSimulationConnection => IsSimulation();

        #endregion

        #region UseSimulationMode (bool)

        [XmlElement]
        public bool UseSimulationMode
        {
            // Derived from Type rather than from the backing field, so a Type of "simulation" in
            // any letter case reads as true.
            get => string.Equals(Type, SimulationType, StringComparison.OrdinalIgnoreCase);
            set
            {
                Set(ref _useSimulationMode, value);
                // Setting this to true also rewrites Type. An XML file that contains only
                // <UseSimulationMode>true</UseSimulationMode> therefore restores a simulation
                // connection even though Type was not written.
                if (value)
                    Type = SimulationType;
            }
        }

       
        [XmlElement]
        public int UnitCode { get; set; }

        

        /// <summary>
        /// Written only in simulation, which is the reverse of ShouldSerializeType. A saved file
        /// holds either Type or UseSimulationMode.
        /// </summary>
        public bool ShouldSerializeUseSimulationMode()
        {
            return IsSimulation();
        }

        #endregion

        #region IsRtuConnection (bool)

        [XmlIgnore]
        public bool IsRtuConnection => IsRtu();

        #endregion
        #region SelectedPortName (string)

        [XmlElement("ComPort")]
        public string SelectedPortName
        {
            get => _selectedPort;
            set
            {
                Set(ref _selectedPort, value);
                RaisePropertyChanged(() => Title);
            }
        }

        private string _selectedPort;

        /// <summary>
        /// The serial fields ComPort, BaudRate, Parity and StopBits are written only for an RTU
        /// connection. With Type "tcp", for example, the XML has TcpHost and TcpPort but none of
        /// these.
        /// </summary>
        public bool ShouldSerializeSelectedPortName()
        {
            return IsRtu();
        }

        #endregion

        #region BaudRate (int)=115200

        [XmlElement("BaudRate")]
        public int BaudRate
        {
            get => _baudRate;
            set => Set(ref _baudRate, value);
        }

        private int _baudRate = 115200;

        public bool ShouldSerializeBaudRate()
        {
            return IsRtu();
        }

        #endregion
        #region Parity (string)

        [XmlElement("Parity")]
        public string ParityName
        {
            get => _parity;
            set
            {
                // Normalizes the case to the spelling in Global.Parities when a case-insensitive
                // match exists; otherwise the value is stored as given.
                var name = Global.Parities.FirstOrDefault(x => string.Equals(x.Name, value, StringComparison.OrdinalIgnoreCase))?.Name ?? value;
                Set(ref _parity, name);
            }
        }

        public bool ShouldSerializeParityName()
        {
            return IsRtu();
        }

        private string _parity = "NONE";
        [XmlIgnore]
        public int ParityValue => Global.Parities.FirstOrDefault(x => string.Equals(x.Name, ParityName, StringComparison.OrdinalIgnoreCase))?.Value ?? 0;


        #endregion

        #region StopBits (int)=1

        [XmlElement("StopBits")]
        public int StopBits
        {
            get => _stopBits;
            set => Set(ref _stopBits, value);
        }

        private int _stopBits = 1;

        public bool ShouldSerializeStopBits()
        {
            return IsRtu();
        }

        #endregion

        #region IsTcpConnection (bool)

        [XmlIgnore]
        public bool IsTcpConnection => IsTcp();


        #endregion
        #region TcpHost (string)

        [XmlElement]
        public string TcpHost
        {
            get => _tcpHost;
            set
            {
                Set(ref _tcpHost, value);
                RaisePropertyChanged(nameof(Title));
            }
        }

        private string _tcpHost = "127.0.0.1";

        public bool ShouldSerializeTcpHost()
        {
            return IsTcp();
        }

        #endregion

        #region TcpPort (short)

        [XmlElement]
        public short TcpPort { get; set; } = 502;

        public bool ShouldSerializeTcpPort()
        {
            return IsTcp();
        }

        #endregion
        #region BleSignalStrength (double)

        [XmlIgnore]
        public double? BleSignalStrength
        {
            get => _bleSignalStrength;
            // NaN is stored as null, so a reading that is "no value" and one that is "not a
            // number" look the same to bindings. The value is never persisted.
            set => Set(ref _bleSignalStrength, value.HasValue && !double.IsNaN(value.Value) ? value : null);
        }

        [NonSerialized]
        private double? _bleSignalStrength;

        #endregion
        #region IsBleConnection (bool)

        [XmlIgnore]
        public bool IsBleConnection => IsBle();
        #endregion

        #region BleDeviceId (string)

        [XmlElement]
        public string BleDeviceId
        {
            get => _bleDeviceId;
            set => Set(ref _bleDeviceId, value);
        }

        private string _bleDeviceId;

        #endregion

        #region BleDeviceName (string)

        [XmlElement]
        public string BleDeviceName
        {
            // Falls back to the device id when no name is set, so the displayed name is never
            // empty while an id exists.
            get => string.IsNullOrEmpty(_bleDeviceName) ? _bleDeviceId : _bleDeviceName;
            set => Set(ref _bleDeviceName, value);
        }

        private string _bleDeviceName;

        #endregion

        public bool ShouldSerializeBleDeviceId()
        {
            return IsBle();
        }

        public bool ShouldSerializeBleDeviceName()
        {
            return IsBle();
        }

        /// <summary>
        /// Fills the persisted properties from the application settings by reflection. Only public
        /// properties with [XmlElement] take part. The settings key is the element name when one is
        /// given, otherwise the property name: SelectedPortName uses "ComPort" and Type uses
        /// "Type". A missing key, or a value that cannot be assigned, is written to the console and
        /// that property keeps its current value. Because the setters run, setting
        /// UseSimulationMode to true rewrites Type, so the final Type can depend on the order in
        /// which reflection returns the properties.
        /// </summary>
        public void LoadDefaultSettings()
        {
            foreach (var propertyInfo in GetType().GetProperties())
            {
                var elementAttribute = propertyInfo.GetCustomAttribute<XmlElementAttribute>();
                if (elementAttribute == null) continue;
                var name = string.IsNullOrEmpty(elementAttribute.ElementName)
                    ? propertyInfo.Name
                    : elementAttribute.ElementName;
                try
                {
                    propertyInfo.SetValue(this, Properties.Settings.Default[name]);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                }
            }
        }

        /// <summary>
        /// Refills PortNames from the serial ports present now, sorted by name. The previous
        /// selection is restored only if it is still listed. For example, "COM3" stays null after a
        /// refresh that finds only COM1 and COM4. Clearing the selection first means Title is also
        /// re-notified.
        /// </summary>
        private void UpdatePortNames()
        {
            var selected = SelectedPortName;
            SelectedPortName = null;
            PortNames.Clear();
            foreach (var address in SerialPort.GetPortNames().OrderBy(x => x))
            {
                PortNames.Add(address);
            }

            if (PortNames.Contains(selected))
                SelectedPortName = selected;
        }

        /// <summary>
        /// Pairs each stored Type key with its display label. The keys are the same strings that
        /// IsRtu, IsTcp, IsBle and SimulationType compare against.
        /// </summary>
        public static List<KeyValuePair<string, string>> Types =
            new()
            {
                new KeyValuePair<string, string>("rtu", "COM"),
                new KeyValuePair<string, string>("tcp", "TCP"),
                new KeyValuePair<string, string>("ble", "Bluetooth LE"),
                new KeyValuePair<string, string>("simulation", "Simulation")
            };

    }

}
