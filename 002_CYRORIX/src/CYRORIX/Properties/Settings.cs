/*
 * User-scoped application settings behind one synchronized instance. Each property reads and
 * writes the base indexer under its own name, so the string key must match the property name. When
 * nothing is stored, a DefaultSettingValue string is converted to the property's type. Properties
 * without one start as null, because all of them are strings or nullable types.
 */
using System;
using System.Configuration;

namespace CYRORIX.Properties
{
    /// <summary>
    /// Application settings (defaults of a new device's connection settings are read from here by name)
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance so that access through its indexer is locked, and
        /// returns that same object, which keeps the cast valid.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("rtu")]
        public string Type { get => (string)this["Type"]; set => this["Type"] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Timeout { get => (int)this["Timeout"]; set => this["Timeout"] = value; }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int DeviceId { get => (int)this["DeviceId"]; set => this["DeviceId"] = value; }

        /// <summary>
        /// There is no default, so this stays null until a second id has been saved; callers must
        /// handle null.
        /// </summary>
        [UserScopedSetting]
        public int? SecondDeviceId { get => (int?)this["SecondDeviceId"]; set => this["SecondDeviceId"] = value; }

        [UserScopedSetting]
        public DateTime? LastConnected { get => (DateTime?)this["LastConnected"]; set => this["LastConnected"] = value; }

        [UserScopedSetting]
        public string Metertype { get => (string)this["Metertype"]; set => this["Metertype"] = value; }

        [UserScopedSetting]
        public string MeterbodySerial { get => (string)this["MeterbodySerial"]; set => this["MeterbodySerial"] = value; }

        [UserScopedSetting]
        public string ElectronicsSerial { get => (string)this["ElectronicsSerial"]; set => this["ElectronicsSerial"] = value; }

        [UserScopedSetting]
        public string ParameterChecksum { get => (string)this["ParameterChecksum"]; set => this["ParameterChecksum"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseSimulationMode { get => (bool)this["UseSimulationMode"]; set => this["UseSimulationMode"] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int UnitCode { get => (int)this["UnitCode"]; set => this["UnitCode"] = value; }

        [UserScopedSetting]
        public string ComPort { get => (string)this["ComPort"]; set => this["ComPort"] = value; }

        /// <summary>
        /// Stored as the full rate, for example 115200. The meter registers in DeviceConstants
        /// store the same rate in hundreds, as 1152.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("115200")]
        public int BaudRate { get => (int)this["BaudRate"]; set => this["BaudRate"] = value; }

        [UserScopedSetting, DefaultSettingValue("NONE")]
        public string Parity { get => (string)this["Parity"]; set => this["Parity"] = value; }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int StopBits { get => (int)this["StopBits"]; set => this["StopBits"] = value; }

        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string TcpHost { get => (string)this["TcpHost"]; set => this["TcpHost"] = value; }

        [UserScopedSetting, DefaultSettingValue("502")]
        public short TcpPort { get => (short)this["TcpPort"]; set => this["TcpPort"] = value; }

        [UserScopedSetting]
        public string BleDeviceId { get => (string)this["BleDeviceId"]; set => this["BleDeviceId"] = value; }

        [UserScopedSetting]
        public string BleDeviceName { get => (string)this["BleDeviceName"]; set => this["BleDeviceName"] = value; }
    }
}
