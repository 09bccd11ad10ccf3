// Stand-in for LiveCharts (the chart-independent part: LiveCharts, .Configurations, .Defaults), which no registry
// serves: the value and series collections, the mappers and the axis/plot-area arithmetic that the project calls.
// Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public enum AxisOrientation
    {
        X,
        Y
    }

    public interface ISeriesView
    {
    }

    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
        public SeriesCollection()
        {
        }

        public SeriesCollection(object configuration)
        {
            Configuration = configuration;
        }

        public object Configuration { get; set; }
    }

    public class ChartPoint
    {
    }

    public class AxisCore
    {
        public bool EvaluatesUnitWidth { get; set; }

        public double BotLimit { get; set; }

        public double TopLimit { get; set; } = 1;
    }

    /// <summary>The plot area of a chart: its axes and its size in pixels.</summary>
    public class ChartCore
    {
        private readonly Func<AxisOrientation, int, AxisCore> _axis;
        private readonly Func<AxisOrientation, double> _length;

        public ChartCore(Func<AxisOrientation, int, AxisCore> axis, Func<AxisOrientation, double> length)
        {
            _axis = axis;
            _length = length;
        }

        internal AxisCore GetAxis(AxisOrientation orientation, int axis) => _axis(orientation, axis);

        internal double GetLength(AxisOrientation orientation) => _length(orientation);
    }

    public static class ChartFunctions
    {
        public static double ToPlotArea(double value, AxisOrientation source, ChartCore chart, int axis = 0)
        {
            var a = chart.GetAxis(source, axis);
            var share = (value - a.BotLimit) / (a.TopLimit - a.BotLimit);
            return chart.GetLength(source) * (source == AxisOrientation.X ? share : 1 - share);
        }

        public static double FromPlotArea(double value, AxisOrientation source, ChartCore chart, int axis = 0)
        {
            var a = chart.GetAxis(source, axis);
            var share = value / chart.GetLength(source);
            return a.BotLimit + (a.TopLimit - a.BotLimit) * (source == AxisOrientation.X ? share : 1 - share);
        }

        public static double GetUnitWidth(AxisOrientation source, ChartCore chart, int axis = 0)
        {
            var a = chart.GetAxis(source, axis);
            return chart.GetLength(source) / (a.TopLimit - a.BotLimit);
        }
    }
}

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T>
    {
        public Func<T, double> XFunc { get; private set; }

        public Func<T, double> YFunc { get; private set; }

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            XFunc = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            YFunc = predicate;
            return this;
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
