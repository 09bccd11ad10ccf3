/*
 * Turns meter status codes into short and long text by looking up the integer value in a fixed
 * table. The table is keyed by 0 and one power of two per status bit. Any value that is not a key,
 * such as a combination of several bits, falls back to the enum's ToString. IsDiagnosticBit
 * separates plain diagnostic states from no status and from StatusBad.
 */
using System.Collections.Generic;

namespace InstrumentManager.Core.Contracts.Meters
{
    public static class MeterStatusExtensions
    {
        public static bool IsDiagnosticBit(this MeterStatus status)
        {
            // Zero and StatusBad give false. Every other value gives true, including combinations
            // of several bits.
            return status != 0 && status != MeterStatus.StatusBad;
        }

        public static string GetShortDescription(this MeterStatus status)
        {
            // The status is cast to int for the lookup, so a value like 3 (bits 1 and 2 together)
            // finds no entry and returns status.ToString().
            return _descriptions.TryGetValue((int)status, out var description) ? description.Short : status.ToString();
        }

        public static string GetLongDescription(this MeterStatus status)
        {
            return _descriptions.TryGetValue((int) status, out var description) ? description.Long : status.ToString();
        }

        /// <summary>
        /// Immutable pair that holds the short text and the long text of one status value.
        /// </summary>
        private class Description
        {
            public string Short { get; }
            public string Long { get; }

            public Description(string s, string l)
            {
                Short = s;
                Long = l;
            }
        }
        /// <summary>
        /// Keys are 0 and the powers of two from 1 to 32768. The table is built once, when the
        /// class is first used, and is only read afterwards.
        /// </summary>
        private static Dictionary<int, Description> _descriptions = new Dictionary<int, Description>()
        {
            {0, new Description("No_error", "No Error") },
            {1, new Description("Warning", "Measurement Warning") },
            {2, new Description("Error", "Measurement Error") },
            {4, new Description("CalSwitch_unlock", "Calibration lock open") },
            {8, new Description("System_error", "Inconsistency in system parameters") },
            {16, new Description("FPGA_error", "Inconsistency in FPGA parameters") },
            {32, new Description("Flash_mem_error", "Error accessing internal flash memory") },
            {64, new Description("RTCBattFail", "RTC clock battery failure") },
            {128, new Description("Ispare", "Not enough power") },
            {256, new Description("Firmware_error", "Firmware checksum error") },
            {512, new Description("Factory_defaults", "Started from factory defaults") },
            {1024, new Description("ParamCRC_Error", "Parameter checksum error") },
            {2048, new Description("Optionboard_timeout", "Option board does not respond") },
            {4096, new Description("TestMode", "Device is in test mode") },
            {8192, new Description("DigOutOverflow", "LF pulse output overflow") },
            {16384, new Description("TotalStorageInitError", "Totalizer storage error - no valid flash record found on startup") },
            {32768, new Description("TotalPersistError", "Totalizer persistence error - totalizer storage verification failed") },
        };
    }
}
