/*
 * Yields the largest number among a multi-binding's values. Doubles are taken as they are and
 * anything else goes through StringFormatter.TryParseNumeric; nulls, values that do not parse, NaN
 * and values whose handling throws are skipped. A null or empty array gives 0.0, and when no value
 * counts the converter parameter is returned instead.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using InstrumentManager.Core.Utilities;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Localization;

namespace InstrumentManager.UI.ValueConverters
{
    public class MaxOfSetValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return 0.0;
            }

            var max = GetMax(values);

            // The result is a boxed double when any value counted, otherwise the parameter object
            // as given, which may be null or text.
            return max ?? parameter;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private double? GetMax(params object[] values)
        {
            double v = 0;
            double ?max = null;
            foreach (var value in values)
            {
                try
                {
                    var vOrd = double.NaN;

                    if (value == null)
                    {
                        continue;
                    }

                    if (value is double)
                    {
                        v = (double)value;
                        vOrd = v;
                    }
                    else if (StringFormatter.TryParseNumeric(value, out v))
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

                    // The first counted value seeds max; later ones replace it only when larger,
                    // so {2.0, null, 5.0, NaN} gives 5.0.
                    if (!max.HasValue || max.Value < vOrd)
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
