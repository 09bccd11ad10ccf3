using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.Helper
{
    /// <summary>
    /// A device type (the folder of its parameter definition files under configs/, e.g. "UIM") and its parameter version
    /// </summary>
    public class DeviceTypedVersion
    {
        public DeviceTypedVersion(string type, string version)
        {
            Type = type;
            Version = version;
        }

        public virtual string Type { get; }

        public virtual string Version { get; }

        public override string ToString() => $"{Type} {Version}";
    }

    /// <summary>
    /// Type and version are not chosen: they are read from the device when it is connected
    /// </summary>
    public sealed class AutodetectDeviceTypedVersion : DeviceTypedVersion
    {
        public static AutodetectDeviceTypedVersion Singleton { get; } = new AutodetectDeviceTypedVersion();

        private AutodetectDeviceTypedVersion()
            : base(DeviceVersions.Uim, null)
        {
        }

        public override string ToString() => "Autodetect";
    }

    /// <summary>
    /// The parameter definition files of the device types and versions: configs/{type}/{type}_{version}_ParamsWClassNames.xml
    /// </summary>
    public static class DeviceVersions
    {
        public const string Uim = "UIM";

        public static string ConfigsRoot => Path.Combine(AppContext.BaseDirectory, "configs");

        /// <summary>
        /// The definition file of the type and version (the version read from a meter, e.g. "2.4.0.0", is that of
        /// "2.4.0"); null when the type has no file for the version.
        /// </summary>
        public static string GetConfigurationFile(string type, string version)
        {
            if (string.IsNullOrEmpty(type))
                type = Uim;
            var folder = Path.Combine(ConfigsRoot, type);
            if (!Directory.Exists(folder) || !System.Version.TryParse(version ?? "", out var wanted))
                return null;
            return Directory.GetFiles(folder, FileName(type, "*")).FirstOrDefault(x => Full(ParseVersion(type, x)) == Full(wanted));
        }

        /// <summary>
        /// Autodetection: the type with the parameter version read from the meter (Status.ParamVersion) and the
        /// definition file of that version; fails as a connection does when there is no definition file for it.
        /// </summary>
        public static async Task<(DeviceTypedVersion TypedVersion, string File)> Detect(IConcurrentMeterStream meter, ushort slaveId, string type)
        {
            var registers = new ushort[2];
            await meter.ReadAsync(slaveId, ModbusGroups.Status.ParamVersion, registers.Length, registers, 0);
            var typed = new DeviceTypedVersion(type, ModbusMeterSerializer.ReadInt32(registers, 0).HexToVersion());
            return (typed, GetConfigurationFile(type, typed.Version) ?? throw new MeterConnectionException($"No parameter definition file for {typed}"));
        }

        private static string FileName(string type, string version) => $"{type}_{version}_ParamsWClassNames.xml";

        private static Version ParseVersion(string type, string file)
        {
            var name = Path.GetFileName(file);
            var text = name.Substring(type.Length + 1, name.Length - FileName(type, "").Length);
            return System.Version.TryParse(text, out var v) ? v : null;
        }

        private static Version Full(Version v) => v == null ? null : new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}
