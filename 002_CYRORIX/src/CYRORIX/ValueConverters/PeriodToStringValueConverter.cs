/*
 * Turns a TimeSpan into a short English phrase of days, hours and minutes, ignoring seconds.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace CYRORIX.ValueConverters
{
    public class PeriodToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan period))
            {
                return null;
            }

            var result = new StringBuilder();
            var time = period;
            // A single day is written as a day only when hours follow. Exactly one day with zero
            // hours is shown as "24 hours" instead, e.g. 1 day 0 hours 30 minutes gives "24 hours
            // 30 minutes ".
            if (time.Days > 1)
            {
                result.Append($"{time.Days} day ");
            }
            else if (time.Days == 1 && time.Hours > 0)
            {
                result.Append($"{time.Days} day ");
            }

            if (time.Days == 1 && time.Hours == 0)
            {
                result.Append($"24 hours ");
            }
            else if (time.Hours == 1)
            {
                result.Append($"1 hour ");
            }
            else if (time.Hours > 1)
            {
                result.Append($"{time.Hours} hours ");
            }


            if (time.Minutes == 1)
            {
                result.Append($"1 minute ");
            }
            else if (time.Minutes > 0)
            {
                result.Append($"{time.Minutes} minutes ");
            }

            // Each part ends with a space, so the text keeps a trailing space. A span under one
            // minute, or a negative span, gives an empty string.
            return result.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
