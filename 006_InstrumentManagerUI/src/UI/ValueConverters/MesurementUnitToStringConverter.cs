/*
 * Produces a unit label for a physical property type from a multi-binding whose values are the
 * type, then optionally a measurement provider, a format string and an integer flag. For VbVolume
 * and VbTotal a positive flag picks the label from a Constants table; otherwise the provider, or
 * the one in SimpleIoc.Default, supplies it. An unset type gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using InstrumentManager.Core.Contracts.Meters;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Localization;

namespace InstrumentManager.UI.ValueConverters
{
    public class MesurementUnitToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values must be non-null with at least one element, since the first is read
            // unchecked.
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return "";
            }

            PhysicalPropertyType type = (values[0] as PhysicalPropertyType?) ?? PhysicalPropertyType.Unset;
            if (type == PhysicalPropertyType.Unset)
            {
                return "";
            }

            var mp = (values.Length > 1 ? values[1] as IMesurementProvider : null) ?? SimpleIoc.Default.GetInstance<IMesurementProvider>();


            var str = values.Length > 2 && values[2] != DependencyProperty.UnsetValue ? values[2]?.ToString() : null;
            var flg = values.Length > 3 ? (values[3] as int?).GetValueOrDefault() : 0;
            if (flg > 0)
            {
                string val;
                // A flag absent from the table falls through to the provider's unit.
                if (type == PhysicalPropertyType.VbVolume && Constants.QbaseUnits.TryGetValue(flg, out val))
                {
                    return Format(val, str);
                }
                if (type == PhysicalPropertyType.VbTotal && Constants.VbTotal.TryGetValue(flg, out val))
                {
                    return Format(val, str);
                }
            }

            var unit = mp != null ? mp.ConvertToMesurementUnit(type) : null;
            return Format(unit, str);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private string Format(object value, string format)
        {
            if (!string.IsNullOrEmpty(format))
            {
                // format holds a {0} placeholder for the unit; a null unit formats as empty text,
                // while without a format a null unit returns null.
                return string.Format(format, value);
            }

            return value?.ToString();
        }

    }

}
