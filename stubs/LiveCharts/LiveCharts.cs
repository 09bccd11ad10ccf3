// Stand-in for LiveCharts (the chart-independent part: LiveCharts, .Configurations, .Defaults), which no registry
// serves: the value and series collections, the mappers that turn the values into points and the axis/plot-area
// arithmetic that the project calls. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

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
    internal interface IPointMapper
    {
        bool TryMap(object value, int index, out (double X, double Y) point);
    }

    public class CartesianMapper<T> : IPointMapper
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

        bool IPointMapper.TryMap(object value, int index, out (double X, double Y) point)
        {
            point = (index, index);
            if (!(value is T item))
            {
                return false;
            }

            point = (XFunc?.Invoke(item) ?? index, YFunc?.Invoke(item) ?? index);
            return true;
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();

        /// <summary>
        /// The point of the value at the index: by the mapper when it maps values of that type (an unset X or Y is the
        /// index), else an ObservablePoint's X and Y, or a number on its index (rows: the number on X); null for others
        /// </summary>
        internal static (double X, double Y)? Map(object mapper, object value, int index, bool rows)
        {
            if (mapper is IPointMapper pointMapper && pointMapper.TryMap(value, index, out var point))
            {
                return point;
            }

            switch (value)
            {
                case LiveCharts.Defaults.ObservablePoint observable:
                    return (observable.X, observable.Y);
                case double number:
                    return rows ? (number, index) : (index, number);
                default:
                    return null;
            }
        }
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>A point that tells the charts when it moves</summary>
    public class ObservablePoint : INotifyPropertyChanged
    {
        private double _x;
        private double _y;

        public ObservablePoint(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double X
        {
            get => _x;
            set
            {
                _x = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X)));
            }
        }

        public double Y
        {
            get => _y;
            set
            {
                _y = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y)));
            }
        }
    }
}
