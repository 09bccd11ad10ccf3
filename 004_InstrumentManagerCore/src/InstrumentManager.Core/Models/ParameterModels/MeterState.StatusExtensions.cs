/*
 * String-formatting helpers for meter status. Versions come from hex-encoded registers through
 * HexToVersion or ShortToVersion, and checksums print as eight uppercase hex digits. Most helpers
 * look the register up by id on the MeterState and yield an empty string when it is absent;
 * GetFgpaVersion substitutes 0 instead, and the option board 2 methods always return an empty
 * string.
 */
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.ParameterModels
{
    public static class MeterStateStatusExtensions
    {
        /// <summary>
        /// Get full version of the FPGA image
        /// </summary>
        public static string GetFgpaVersion(this MeterState device)
        {
            // Missing halves default to 0 rather than being skipped, so the result still depends
            // on what ShortToVersion makes of 0.
            var msw = device.TryGetValue<NumericMeterValue>(ModbusGroups.Status.FPGAFwMsw)?.ToInt32() ?? 0;
            var lsw = device.TryGetValue<NumericMeterValue>(ModbusGroups.Status.FPGAFwLsw)?.ToInt32() ?? 0;

            var first = msw.ShortToVersion();
            var second = lsw.ShortToVersion();
            // Keeps only the first dot piece of the LSW version: "2.1" and "5.0" give "2.1.5", and
            // trimming drops a dot left by empty parts.
            return ($"{first}.{second.Split('.').FirstOrDefault()}").Trim('.');
        }

        /// <summary>
        /// Reads the DSP firmware version and converts it to a human-readable format.
        /// </summary>
        public static string GetFirmwareVersion(this MeterState device)
        {
            return GetVersion(device, ModbusGroups.Status.FWVersion);
        }

        /// <summary>
        /// Hex representation of DSP firmware checksum
        /// </summary>
        public static string GetFirmwareChecksum(this MeterState device)
        {
            return GetChecksum(device, ModbusGroups.Status.FWCRC);
        }

        /// <summary>
        /// Reads the parameters version and converts it to a human-readable format.
        /// </summary>
        public static string GetParameterVersion(this MeterState device)
        {
            return GetVersion(device, ModbusGroups.Status.ParamVersion);
        }

        /// <summary>
        /// Hex representation of parameters checksum
        /// </summary>
        public static string GetParameterChecksum(this MeterState device)
        {
            return GetChecksum(device, ModbusGroups.Status.ParamCRC);
        }

        public static string GetOptionBoard1Version(this MeterState device)
        {
            return GetVersion(device, ModbusGroups.Status.OptionVersion);
        }

        public static string GetOptionBoard1Checksum(this MeterState device)
        {
            return GetChecksum(device, ModbusGroups.Status.OptionCRC);

        }

        public static string GetOptionBoard2Version(this MeterState device)
        {
            return "";
        }

        public static string GetOptionBoard2Checksum(this MeterState device)
        {
            return "";
        }

        /// <summary>
        /// A null value gives an empty string rather than throwing.
        /// </summary>
        public static string ConvertToVersion(NumericMeterValue value)
        {
            return value?.ToInt32().HexToVersion() ?? "";
        }

        public static string ConvertToChecksum(NumericMeterValue value)
        {
            // X8 pads to eight uppercase hex digits, so 0x1A2B prints as "00001A2B".
            return value?.ToUint32().ToString("X8")?? "";
        }

        /// <summary>
        /// Lookup is by register id and needs a NumericMeterValue; any other value type counts as
        /// absent.
        /// </summary>
        private static string GetVersion(MeterState device, int registerId)
        {
            return ConvertToVersion(device.TryGetValue<NumericMeterValue>(registerId));
        }

        private static string GetChecksum(MeterState device, int registerId)
        {
            return ConvertToChecksum(device.TryGetValue<NumericMeterValue>(registerId));
        }
    }
}
