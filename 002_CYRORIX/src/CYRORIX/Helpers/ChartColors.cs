using System.Collections.Generic;
using System.Windows.Media;
using InstrumentManager.Core;

namespace CYRORIX.Helpers
{
    /// <summary>
    /// Colours of the chart series, taken from the branding (Config.BarColors / Config.BarBrushes)
    /// </summary>
    public static class ChartColors
    {
        public static List<Color> BarColors => Config.BarColors;

        /// <summary> Brush of the bar series with the given index (the colours repeat) </summary>
        public static Brush GetBarBrushByIndex(int index)
        {
            var brushes = Config.BarBrushes;
            return brushes[index % brushes.Count];
        }

        /// <summary> Brush of the history line with the given index (the colours repeat) </summary>
        public static Brush GetBrushByIndex(int index) => GetBarBrushByIndex(index);

        /// <summary>
        /// Line thickness of the history line with the given index: lines that repeat a colour already used
        /// are drawn thinner so that they stay apart
        /// </summary>
        public static double GetThicknessByIndex(int index, int count)
        {
            var colors = Config.BarColors.Count;
            return count > colors && index >= colors ? 1 : 2;
        }
    }
}
