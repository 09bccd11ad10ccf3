/*
 * Converts between numbers and text for WPF bindings and also acts as a validation rule. Convert
 * parses the incoming value with StringFormatter.TryParseNumeric and formats it with the binding
 * parameter as a numeric format string. ConvertBack and Validate both use GetValue, which throws
 * FormatException on input that does not parse.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

using InstrumentManager.Contracts;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ValueConverters
{
    /// <summary>
    /// Just converts any value to double and after that to string with specified format
    /// </summary>
    public class DoubleToStringValueConverter : ValidationRule, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A value that does not parse yields null instead of an exception, the same as a null
            // value, so the target shows nothing.
            if (!StringFormatter.TryParseNumeric(value, out double numericValue))
            {
                return null;
            }

            var format = parameter as string;
            // A null culture falls back to the UI culture from Conventions.
            return ApplyFormat(numericValue, format, culture ?? Conventions.Formatting.UiCulture);
        }

        private string ApplyFormat(double value, string format, CultureInfo culture)
        {
            // NaN is shown as an empty string instead of the culture's NaN symbol.
            if (double.IsNaN(value))
            {
                return "";
            }

            if (string.IsNullOrEmpty(format))
            {
                return value.ToString(culture);
            }

            // A malformed format string that makes ToString throw falls back to default
            // formatting.
            try
            {
                return value.ToString(format, culture);
            }
            catch
            {
                return value.ToString(culture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parse failure returns Binding.DoNothing, so the source keeps its previous value.
            try
            {
                return GetValue(value);
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The message of the exception thrown by GetValue becomes the validation error text.
            try
            {
                GetValue(value);
                return ValidationResult.ValidResult;
            }
            catch (Exception exception)
            {
                return new ValidationResult(false, exception.Message);
            }
        }

        private double GetValue(object value)
        {
            if (StringFormatter.TryParseNumeric(value, out double numericValue))
            {
                return numericValue;
            }

            throw new FormatException(string.Format(@"Can not convert '{0}' to floating point number", value));
        }

    }
}
