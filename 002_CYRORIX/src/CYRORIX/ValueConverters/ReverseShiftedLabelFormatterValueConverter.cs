using System;

namespace CYRORIX.ValueConverters
{
    /// <summary>
    /// Labels of the time axis of a history chart, whose X value is the seconds from the left edge of a window of
    /// periodSeconds that ends secondsOffset seconds before maxDate
    /// </summary>
    public static class ReverseShiftedLabelFormatterValueConverter
    {
        public static string GetLabel(double x, DateTime? maxDate, int secondsOffset, double periodSeconds)
        {
            if (!maxDate.HasValue || double.IsNaN(x))
                return string.Empty;
            var time = maxDate.Value.AddSeconds(x - periodSeconds - secondsOffset);
            return time.ToString("HH:mm:ss", Conventions.Formatting.UiCulture);
        }
    }
}
