using System.Collections.Generic;

namespace CYRORIX.ViewModel
{
    /// <summary>
    /// Scale settings of the overview charts, kept in the chart settings file
    /// </summary>
    public class ChartSettingsCollection : List<ChartSettings>
    {
    }

    public class ChartSettings
    {
        /// <summary> Chart name (VoG, VoS, SNR/GAIN, Turbulence) </summary>
        public string Chart { get; set; }

        /// <summary> Comma-separated maximum values the chart's scale can take </summary>
        public string MaxX { get; set; }
    }
}
