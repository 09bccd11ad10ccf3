/*
 * Does piecewise-linear lookup over (x, y) points, returning the end value when x falls outside
 * the range. Also wraps MathNet's simple least-squares line fit.
 */
using InstrumentManager.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.Core.Models.UimCareModels
{
    public class SimpleInterpolation
    {
        /// <summary>
        /// Throws on null or empty input, and returns the only y when there is one point, whatever
        /// x is. Otherwise it sorts a copy by x, clamps at both ends and interpolates between the
        /// neighbours.
        /// </summary>
        public static double Calculate(double x, IList<Tuple<double, double>> points)
        {
            Tuple<double, double> p1 = null;
            Tuple<double, double> p2 = null;

            if (points == null || points.Count == 0)
                throw new MeterException($"Reference cases not found");

            if (points.Count == 1)
                return points[0].Item2;

            var sortedPoints = points.OrderBy(p => p.Item1).ToArray();

            if (x < sortedPoints[0].Item1)
                return sortedPoints[0].Item2;

            if (x > sortedPoints[sortedPoints.Length - 1].Item1)
                return sortedPoints[sortedPoints.Length - 1].Item2;

            // An x within 1e-10 of a point returns that point's y. Otherwise p1 ends as the last
            // point below x, and p2 is the first point above it. Example: with (0,10) and (10,20),
            // x=4 gives p1=(0,10) and p2=(10,20), so the result is 10+4*10/10=14.
            foreach (var p in sortedPoints)
            {
                if (Math.Abs(p.Item1 - x) < 0.0000000001)
                    return p.Item2;

                if (p.Item1 < x)
                    p1 = p;

                if (p.Item1 > x)
                {
                    p2 = p;
                    break;
                }
            }

            // A NaN x fails every comparison, including the clamps. It reaches this check with p1
            // null and throws here.
            if (p1 == null)
                throw new MeterException("Value is less than minimum value");

            if (p2 == null)
                throw new MeterException("Value is greater than maximum value");

            return Calculate(x, p1.Item1, p1.Item2, p2.Item1, p2.Item2);
        }

        public static double Calculate(double x, double x1, double y1, double x2, double y2)
        {
            // Two points with x values within 1e-9 would divide by almost zero, so the midpoint of
            // their y values is returned instead.
            if (Math.Abs(x1 - x2) < 0.000000001)
                return (y1 + y2) / 2;

            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        // y = a1 * x + a0, where Item1 is a0 and Item2 is a1
        public static Tuple<double, double> Regression(IEnumerable<Tuple<double, double>> samples)
            => MathNet.Numerics.LinearRegression.SimpleRegression.Fit(samples);
    }
}
