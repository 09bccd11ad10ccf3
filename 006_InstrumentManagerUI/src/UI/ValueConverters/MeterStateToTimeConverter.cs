/*
 * Reads the timestamp of a meter state for display, accepting either a MeterState or a
 * MeterStateContainer, whose Current state is used; anything else gives null.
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
    public class MeterStateToTimeConverter : IValueConverter
    {
        /// <summary>
        /// Exposes the same conversion as a delegate, usable without a converter instance.
        /// </summary>
        public static Func<object, DateTime?> Handler => ConvertToDateTime;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToDateTime(value);
        }

        /// <summary>
        /// Only one-way bindings work; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static DateTime? ConvertToDateTime(object value)
        {
            // A container with no current state also ends in null.
            var state = (value as MeterState) ?? ((value as MeterStateContainer)?.Current);
            if(state == null)
            {
                return null;
            }

            return state.StateTime;
        }
    }
}
