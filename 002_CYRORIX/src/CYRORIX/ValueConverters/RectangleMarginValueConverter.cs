/*
 * Computes a Thickness that places a rectangle inside a box from its normalized corner
 * coordinates. NumericHelper turns each bound value into a double, with 0 for
 * DependencyProperty.UnsetValue or for text that does not parse. The converter needs at least four
 * values (x1, y1, x2, y2). Width, height, a start point and an end point may follow, and they
 * default to 1, 1, (0,0) and (1,1).
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CYRORIX.ValueConverters
{
    internal static class NumericHelper
    {
        public static double ConvertToNumber(object @value)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                return 0;
            }

            if (!InstrumentManager.Core.Utilities.StringFormatter.TryParseNumeric(value, out double result))
            {
                return 0;
            }

            return result;
        }
    }

    public class RectangleMarginValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With fewer than four values no margin is applied.
            if (values == null || values.Length < 4)
            {
                return new Thickness(0);
            }

            const int x1Index = 0;
            const int y1Index = 1;
            const int x2Index = 2;
            const int y2Index = 3;
            const int widthIndex = 4;
            const int heightIndex = 5;
            const int startPointIndex = 6;
            const int endPointIndex = 7;

            double x1 = NumericHelper.ConvertToNumber(values[x1Index]);
            double y1 = NumericHelper.ConvertToNumber(values[y1Index]);
            double x2 = NumericHelper.ConvertToNumber(values[x2Index]);
            double y2 = NumericHelper.ConvertToNumber(values[y2Index]);
            double width = 1;
            double height = 1;

            var startPoint = new Point(0, 0);
            var endPoint = new Point(1, 1);
            if (values.Length > 4)
            {
                width = NumericHelper.ConvertToNumber(values[widthIndex]);
            }

            if (values.Length > 5)
            {
                height = NumericHelper.ConvertToNumber(values[heightIndex]);
            }

            if (values.Length > 6)
            {
                // A value that is not a Point falls back to the same default as when it is absent.
                startPoint = (values[startPointIndex] as Point?) ?? new Point(0, 0);
            }

            if (values.Length > 7)
            {
                endPoint = (values[endPointIndex] as Point?) ?? new Point(1, 1);
            }

            // inverse direction
            if (startPoint.Y > endPoint.Y)
            {
                // When the start Y exceeds the end Y, the corners swap and are measured from the
                // opposite edges, mirroring the rectangle: start (0,1), end (0,0) style points
                // with y1 0.1 and y2 0.6 give top 0.4 and bottom 0.1 before scaling.
                var t = y1;
                y1 = y2;
                y2 = t;

                y1 = startPoint.Y - y1;
                y2 -= endPoint.Y;
            }
            else
            {
                // In the normal direction, top is the distance from the start edge to y1 and
                // bottom is the distance from y2 to the end edge; X works the same way.
                y1 -= startPoint.Y;
                y2 = endPoint.Y - y2;
            }

            if (startPoint.X > endPoint.X)
            {
                var t = x1;
                x1 = x2;
                x2 = t;

                x1 = startPoint.X - x1;
                x2 -= endPoint.X;
            }
            else
            {
                x1 -= startPoint.X;
                x2 = endPoint.X - x2;
            }

            // Example: width 200, height 100, default points, x1 0.25, y1 0.1, x2 0.75, y2 0.6
            // give Thickness(50, 10, 50, 40).
            return new Thickness(width * x1, height * y1, width * x2, height * y2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
