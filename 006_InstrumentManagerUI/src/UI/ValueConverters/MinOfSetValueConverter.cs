/*
 * Yields the smallest number among a multi-binding's values; a null or empty array, or a set in
 * which no value counts, gives 0.0. Each value is read through StringFormatter.TryParseNumeric,
 * and values it rejects, NaN and values whose handling throws are skipped.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.UI.ValueConverters
{
    public class MinOfSetValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return 0.0;
            }

            // The int 0 is widened to double, so the fallback is boxed 0.0 like the empty case.
            return GetMax(values) ?? 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private double? GetMax(params object[] values)
        {
            double v = 0;
            double? max = null;
            foreach (var value in values)
            {
                try
                {
                    double vOrd;
                    if (value is double)
                    {
                        v = (double)value;
                        vOrd = v;
                    }

                    if (StringFormatter.TryParseNumeric(value, out v))
                    {
                        vOrd = v;
                    }
                    else
                    {
                        continue;
                    }

                    if (double.IsNaN(vOrd))
                    {
                        continue;
                    }

                    // max holds the smallest so far: values 4, 1.5 and 9 in turn leave it at 4,
                    // then 1.5, then 1.5.
                    if (!max.HasValue || max.Value > vOrd)
                    {
                        max = vOrd;
                    }
                }
                catch { }
            }
            return max;
        }
    }
}
