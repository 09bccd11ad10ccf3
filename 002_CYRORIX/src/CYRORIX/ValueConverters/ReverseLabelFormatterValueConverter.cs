/*
 * Builds a label formatter that shows each axis value d as a reference minus d, with the reference
 * taken from the bound value. ConvertBack is not supported.
 */
using InstrumentManager.Contracts;

using System;
using System.Globalization;
using System.Windows.Data;

namespace CYRORIX.ValueConverters
{
    public class ReverseLabelFormatterValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The culture chosen here is captured by the returned delegate and used for every
            // label.
            if (culture == null)
            {
                culture = Conventions.Formatting.UiCulture;
            }

            if (value == null)
            {
                return new Func<double, string>(d => (-d).ToString(culture));
            }

            // Example: with a reference of 10.0, an axis value of 3 is labelled "7".
            if (value is double max)
            {
                return new Func<double, string>(d => (max - d).ToString(culture));
            }

           // A DateTime uses only its time of day in seconds, and a TimeSpan uses its total
           // seconds.
           if (value is DateTime dt)
            {
                return new Func<double, string>(d => (dt.TimeOfDay.TotalSeconds - d).ToString(culture));
            }

            if (value is TimeSpan ts)
            {
                return new Func<double, string>(d => (ts.TotalSeconds - d).ToString(culture));
            }

            if (int.TryParse(value.ToString(), out int stringToConvert))
            {   
                return new Func<double, string>(d => (stringToConvert - d).ToString(culture));
            }

            // Any other value acts as a reference of zero, just as null does.
            return new Func<double, string>(d => (-d).ToString(culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
