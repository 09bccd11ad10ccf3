using System.Collections.Generic;

namespace InstrumentManager.UI
{
    /// <summary>
    /// Значения выбора прибора LPM и их подписи.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Единицы расхода при базовых условиях (регистр UnitSelector).
        /// </summary>
        public static Dictionary<int, string> QbaseUnits { get; } = new Dictionary<int, string>
        {
            { 0, "Nm³/h" },
            { 1, "scf/h" }
        };

        /// <summary>
        /// Единицы объема при базовых условиях.
        /// </summary>
        public static Dictionary<int, string> VbTotal { get; } = new Dictionary<int, string>
        {
            { 0, "Nm³" },
            { 1, "scf" }
        };

        /// <summary>
        /// Подсветка дисплея (регистр LpmLCDBacklight).
        /// </summary>
        public static Dictionary<int, string> Backlight { get; } = new Dictionary<int, string>
        {
            { 0, "Off" },
            { 1, "On" }
        };
    }
}
