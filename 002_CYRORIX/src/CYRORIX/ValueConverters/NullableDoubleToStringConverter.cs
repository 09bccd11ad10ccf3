/*
 * Shows a double in the UI culture, with the parameter as an optional format string, and parses
 * edited text back into a double, with null for empty input.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ValueConverters
{
    public class NullableDoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-double, including null, gives null. The culture argument is not used; the UI
            // culture always applies.
            if (!(value is double ticks))
            {
                return null;
            }

            var format = parameter as string;
            if (!string.IsNullOrEmpty(format))
            {
                return ticks.ToString(format, Conventions.Formatting.UiCulture);
            }

            return ticks.ToString(Conventions.Formatting.UiCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text))
            {
                return null;
            }

            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Surrounding whitespace is removed before parsing, and text that still fails to parse
            // throws FormatException to the binding.
            text = text.Trim();
            if (StringFormatter.TryParseNumeric(text, out double ticks))
            {
                return ticks;
            }

            throw new FormatException(@"Please enter a numeric value");
        }
    }
}
