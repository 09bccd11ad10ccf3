/*
 * Maps integers, or values whose text parses as an integer, to FlowcellType and back, using Uim1
 * for null, unparseable or non-FlowcellType input.
 */
using InstrumentManager.Core.Contracts.Meters;

using System;
using System.Globalization;
using System.Windows.Data;

namespace CYRORIX.ValueConverters
{
    /// <summary>
    /// Converts Int to flowcell type and back
    /// </summary>
    public class IntToFlowcellTypeConverter : IValueConverter
    {
        private static FlowcellType DefaultFlowcellType = FlowcellType.Uim1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return DefaultFlowcellType;

            int intValue;

            if (value is int)
            {
                intValue = (int)value;
            }
            else
            {
                if (!int.TryParse(value.ToString(), out intValue))
                {
                    return DefaultFlowcellType;
                }
            }

            // The value is narrowed to UInt16 before the enum cast, so outside a checked context
            // -1 becomes 65535.
            return (FlowcellType)(UInt16)(intValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a FlowcellType converts back as the default's integer.
            return (int)(value as FlowcellType? ?? DefaultFlowcellType);
        }
    }
}
