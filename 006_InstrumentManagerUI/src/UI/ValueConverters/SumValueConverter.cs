/*
 * Adds up a multi-binding's values after parsing each with StringFormatter.TryParseNumeric. One
 * value that does not parse, or whose parsing throws, turns the whole result into NaN; a null or
 * empty array gives 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.UI.ValueConverters
{
    public class SumValueConverter : IMultiValueConverter
    {


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var res = 0.0;
            double v = default(double);
            if (values != null)
            {
                foreach (var val in values)
                {
                    try
                    {
                        if (StringFormatter.TryParseNumeric(val, out v))
                        {
                            res += v;
                        }
                        else
                        {
                            // Stops at the first bad value, so any partial sum already built is
                            // discarded.
                            return double.NaN;
                        }
                    }
                    catch (Exception)
                    {
                        return double.NaN;
                    }
                }
            }

            return res;
        }

        static bool TryParseDouble(object value, CultureInfo culture, out double result)
        {
            try
            {
                result = System.Convert.ToDouble(value, culture);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
