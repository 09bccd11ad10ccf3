using System;
using System.Windows;
using System.Windows.Data;

using InstrumentManager.Core.Contracts.Meters;

namespace CYRORIX.ValueConverters
{
    /// <summary>
    /// Converts flowcell type into visibility of a parameter control
    /// </summary>
    public class FlowCellVisibilityValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts parameter value and current flowcell type into visibility of parameter control.
        /// </summary>
        /// <param name="value">Current flowcell type.</param>
        /// <param name="parameter">Flowcell type required by the parameter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The "as" cast gives null for anything that is not a boxed FlowcellType, such as a
            // plain int.
            int? cellCount = ToFlowcellType(value)?.ToPathCount();
            int? meterCount = ToFlowcellType(parameter)?.ToPathCount();

            // If either type is unknown, the control stays visible.
            if (!cellCount.HasValue || !meterCount.HasValue)
            {
                return Visibility.Visible;
            }

            // The control is shown only when the current cell's path count is at least the count
            // the parameter requires.
            return cellCount >= meterCount && cellCount != null && meterCount != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private FlowcellType? ToFlowcellType(object value)
        {
            return value as FlowcellType?;
        }
    }


}
