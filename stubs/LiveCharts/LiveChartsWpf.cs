// Stand-in for LiveCharts.Wpf (LiveCharts.Wpf, LiveCharts.Wpf.Charts.Base), which no registry serves: the charts are
// plain WPF UserControls that hold their series and axes and draw nothing; the series, axes and separators are plain
// FrameworkElements that hold their settings. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Wpf;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series),
            typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null));

        protected Chart()
        {
            Content = new Canvas();
            Model = new ChartCore(
                (orientation, axis) => GetAxis(orientation == AxisOrientation.X ? AxisX : AxisY, axis),
                orientation => orientation == AxisOrientation.X ? ActualWidth : ActualHeight);
        }

        public static List<Color> Colors { get; set; }

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX { get; set; } = new AxesCollection();

        public AxesCollection AxisY { get; set; } = new AxesCollection();

        public ChartCore Model { get; }

        private static AxisCore GetAxis(AxesCollection axes, int index) =>
            index < axes.Count ? axes[index].Model : new AxisCore();
    }
}

namespace LiveCharts.Wpf
{
    using LiveCharts.Wpf.Charts.Base;

    public class CartesianChart : Chart
    {
    }

    public class PieChart : Chart
    {
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class Axis : FrameworkElement
    {
        public AxisCore Model { get; } = new AxisCore();

        public string Title { get; set; }

        public Func<double, string> LabelFormatter { get; set; }

        public double ActualMinValue => Model.BotLimit;

        public double ActualMaxValue => Model.TopLimit;
    }

    public abstract class Series : FrameworkElement, ISeriesView
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        public object Configuration { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public DoubleCollection StrokeDashArray { get; set; }

        public bool DataLabels { get; set; }

        public Func<ChartPoint, string> LabelPoint { get; set; }
    }

    public class LineSeries : Series
    {
        public Geometry PointGeometry { get; set; }

        public double LineSmoothness { get; set; }
    }

    public class RowSeries : Series
    {
        public double MaxRowHeigth { get; set; }
    }

    public class PieSeries : Series
    {
    }

    public class ScatterSeries : Series
    {
    }

    public static class DefaultGeometries
    {
        public static readonly Geometry Circle = Geometry.Parse("M 0,0 A 180,180 180 1 1 1,1 Z");

        public static readonly Geometry Triangle = Geometry.Parse("M 0,1 L 1,1 0.5,0 Z");
    }

    public static class Extentions
    {
        public static Point ConvertToChartValues(this Chart chart, Point screenPoint, int axisX = 0, int axisY = 0) =>
            new Point(ChartFunctions.FromPlotArea(screenPoint.X, AxisOrientation.X, chart.Model, axisX),
                ChartFunctions.FromPlotArea(screenPoint.Y, AxisOrientation.Y, chart.Model, axisY));

        public static Point ConvertToPixels(this Chart chart, Point chartPoint, int axisX = 0, int axisY = 0) =>
            new Point(ChartFunctions.ToPlotArea(chartPoint.X, AxisOrientation.X, chart.Model, axisX),
                ChartFunctions.ToPlotArea(chartPoint.Y, AxisOrientation.Y, chart.Model, axisY));
    }
}
