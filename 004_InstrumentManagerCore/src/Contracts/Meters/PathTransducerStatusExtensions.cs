/*
 * Maps path transducer status values to short and long diagnostic text. A static table keyed on
 * single-bit integer values, plus 0 for no error, backs both lookups. IsDiagnosticBit treats any
 * value other than 0 and StatusBad as a diagnostic bit. Each lookup needs an exact key, so a value
 * with several bits set finds no entry and falls back to the enum's own ToString.
 */
using System.Collections.Generic;

namespace InstrumentManager.Core.Contracts.Meters
{
    public static class PathTransducerStatusExtensions
    {
        /// <summary>
        /// Dictionary of descriptions short and long indexed on diagnostic flag bit value.
        /// </summary>
        private static Dictionary<int, Description> _descriptions = new Dictionary<int, Description> {
            { 0, new Description("No_error", "No Error") },
            { 1<<0, new Description("Performance_bad", "Performance too low") },
            { 1<<1, new Description("No_Correlation", "MaxAmp and/or MinAmp below low limit") },
            { 1<<2, new Description("SNR_Range", "Signal to noise ratio too low") },
            { 1<<3, new Description("Signal_overflow", "Signal too large") },
            { 1<<4, new Description("MinMaxZoom_Range", "Min and Max indices of raw signal too far away") },
            { 1<<5, new Description("Envelope_slope_range", "Signal signature out of range") },
            { 1<<6, new Description("Envelope_slope_dev", "% deviation filter on Signal signature") },
            { 1<<7, new Description("DetPoint_Range", "Zero Cross out of range") },
            { 1<<8, new Description("ZC_DETPT_Filter", "Detectionpoint corrected by ZC_DETPT_filter") },
            { 1<<9, new Description("DeltaT_error", "ABS((DetPTCorrBA - DetPtCorrAB) - (ZeroCrossBA - ZeroCrossAB))") },
            { 1<<10, new Description("DemodTransittimeAccel", "Transittime accelleration too high (cycle skip)") },
            { 1<<11, new Description("EnvPeakSkip", "Envelope peak skip (packet)") },
            { 1<<12, new Description("SPARE", "SPARE") },
            { 1<<13, new Description("SPARE", "SPARE") },
            { 1<<14, new Description("SPARE", "SPARE") },
            { 1<<15, new Description("SPARE", "SPARE") },
            { 1<<16, new Description("VOSRange", "Velocity of sound out of range") },
            { 1<<17, new Description("VOGRange", "Velocity of gas out of range") },
            { 1<<18, new Description("WetGasVOS", "Wetgas filter triggered substitution based on VOS") },
            { 1<<19, new Description("WetGasVOG", "Wetgas filter triggered substitution based on VOG") },
            { 1<<20, new Description("Substitution", "Path being substituted based on historical data") }
        };
        /// <summary>
        /// Private pair of an identifier-style short text and a readable long text for one table
        /// entry; the table initializer sets both once per entry.
        /// </summary>
        private class Description
        {
            public string Short { get; set; }
            public string Long { get; set; }
            public Description(string s, string l)
            {
                Short = s;
                Long = l;
            }
        }
        /// <summary>
        /// Evaluates if a diagnostic status bit is present
        /// </summary>
        public static bool IsDiagnosticBit(this PathTransducerStatus status)
            => status != 0 && status != PathTransducerStatus.StatusBad;

        /// <summary>
        /// Gets short description of diagnostic bit
        /// </summary>
        public static string GetShortDescription(this PathTransducerStatus status)
        {
            // The key is the whole enum value cast to int. For example, 1<<3 (8) returns
            // "Signal_overflow" and 0 returns "No_error", while 8|1 = 9 has no entry and returns
            // status.ToString().
            if (!_descriptions.TryGetValue((int)status, out Description description))
                return status.ToString();

            return description.Short;
        }

        /// <summary>
        /// Gets long description of diagnostic bit
        /// </summary>
        public static string GetLongDescription(this PathTransducerStatus status)
        {
            // Same exact-key lookup as the short form. Bits 12 to 15 all give "SPARE", so the text
            // alone cannot tell those four bits apart.
            if (!_descriptions.TryGetValue((int)status, out Description description))
                return status.ToString();

            return description.Long;
        }
    }
}
