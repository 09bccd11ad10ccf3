/*
 * Converts a numeric meter value to a boolean that is true when every bit of the converter
 * parameter is also set in the value; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;

namespace InstrumentManager.UI.ValueConverters
{
    public class MeterFlagToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null when value is not a NumericMeterValue; the lifted & then yields null, which
            // never equals prm, so the result is false.
            var mvalue = (value as NumericMeterValue)?.ToInt64();
            long prm = (long)System.Convert.ChangeType(parameter, typeof(long));
            var res = mvalue & prm;
            // Parameter 6 (binary 110): value 7 gives 6, true; value 5 gives 4, false.
            return (res == prm);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private bool ConvertToBoolean(object value, object parameter)
        {
            long msg = (long)System.Convert.ChangeType(value, typeof(long));
            long prm = (long)System.Convert.ChangeType(parameter, typeof(long));
            return (msg & prm) == prm;
        }

    }
}
