// Stand-in for LiveCharts.Wpf (LiveCharts.Wpf, LiveCharts.Wpf.Charts.Base), which no registry serves: the charts are
// plain WPF UserControls that draw their series with WPF shapes (lines and scatter points, row bars, pie wedges) on a
// canvas, scaled to the axes the caller gives or else to the data, with the axes' titles; the series and axes are
// plain FrameworkElements that hold their settings. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series),
            typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null, (d, e) => ((Chart)d).OnDataChanged(d, EventArgs.Empty)));

        private readonly Axis _defaultX = new Axis();
        private readonly Axis _defaultY = new Axis();
        private readonly List<object> _watched = new List<object>();
        private bool _drawPending;

        protected Chart()
        {
            PlotArea = new Canvas { ClipToBounds = true };
            Content = new Canvas { Children = { PlotArea } };
            Model = new ChartCore((orientation, axis) => GetAxis(orientation, axis).Model,
                orientation => orientation == AxisOrientation.X ? ActualWidth : ActualHeight);
            AxisX.CollectionChanged += OnDataChanged;
            AxisY.CollectionChanged += OnDataChanged;
            SizeChanged += (s, e) =>
            {
                PlotArea.Width = ActualWidth;
                PlotArea.Height = ActualHeight;
                OnDataChanged(s, e);
            };
            Loaded += OnDataChanged;
            Unloaded += (s, e) => Watch(false);
        }

        /// <summary> The colours of the series that set no brush, in turn (the program sets its bar colours) </summary>
        public static List<Color> Colors { get; set; } = new[] { 0x2195F2, 0xF34336, 0xFEC007, 0x607D8A, 0x00BBD3, 0x9C27B0 }
            .Select(rgb => Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb)).ToList();

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX { get; } = new AxesCollection();

        public AxesCollection AxisY { get; } = new AxesCollection();

        public ChartCore Model { get; }

        /// <summary> The canvas the series and the axes' titles are drawn on, as large as the chart </summary>
        protected Canvas PlotArea { get; }

        protected abstract void DrawSeries(IList<Series> series);

        /// <summary> The points of a series' values, by its or the collection's mapper, without the NaN ones </summary>
        protected List<Point> GetPoints(Series series) =>
            series.Values.Cast<object>()
                .Select((value, index) => Mappers.Map(series.Configuration ?? Series.Configuration, value, index, series is RowSeries))
                .Where(point => point.HasValue && double.IsFinite(point.Value.X) && double.IsFinite(point.Value.Y))
                .Select(point => new Point(point.Value.X, point.Value.Y)).ToList();

        protected Brush GetBrush(Brush brush, int index) =>
            brush ?? new SolidColorBrush(Colors[index % Colors.Count]);

        protected Axis GetAxis(AxisOrientation orientation, int index)
        {
            var axes = orientation == AxisOrientation.X ? AxisX : AxisY;
            return index < axes.Count ? axes[index] : orientation == AxisOrientation.X ? _defaultX : _defaultY;
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            if (_drawPending)
                return;
            _drawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Draw));
        }

        private void Draw()
        {
            _drawPending = false;
            Watch(false);
            _watched.Clear();
            var series = Series?.OfType<Series>().Where(x => x.Values != null).ToList() ?? new List<Series>();
            if (Series != null)
                _watched.Add(Series);
            _watched.AddRange(series);
            _watched.AddRange(series.Select(x => x.Values));
            _watched.AddRange(series.SelectMany(x => x.Values.Cast<object>()));
            Watch(true);

            PlotArea.Children.Clear();
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;
            DrawSeries(series.Where(x => x.Visibility == Visibility.Visible).ToList());
            foreach (var axis in AxisX)
                AddTitle(axis.Title, TextAlignment.Center, true);
            for (var i = 0; i < AxisY.Count; i++)
                AddTitle(AxisY[i].Title, i == 0 ? TextAlignment.Left : TextAlignment.Right, false);
        }

        /// <summary> Redraws when a series, a value collection or a value changes (a value that tells it) </summary>
        private void Watch(bool on)
        {
            foreach (var item in _watched)
            {
                if (item is INotifyCollectionChanged collection)
                {
                    collection.CollectionChanged -= OnDataChanged;
                    if (on)
                        collection.CollectionChanged += OnDataChanged;
                }
                else if (item is INotifyPropertyChanged value)
                {
                    value.PropertyChanged -= OnDataChanged;
                    if (on)
                        value.PropertyChanged += OnDataChanged;
                }
                else if (item is Series series)
                {
                    series.Changed -= OnDataChanged;
                    if (on)
                        series.Changed += OnDataChanged;
                }
            }
        }

        private void AddTitle(string title, TextAlignment alignment, bool bottom)
        {
            if (string.IsNullOrEmpty(title))
                return;
            var text = new TextBlock { Text = title, Width = ActualWidth, TextAlignment = alignment };
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetTop(text, bottom ? ActualHeight - text.DesiredSize.Height : 0);
            PlotArea.Children.Add(text);
        }
    }
}

namespace LiveCharts.Wpf
{
    using LiveCharts.Wpf.Charts.Base;

    /// <summary>
    /// Draws line series as polylines (with their point geometries), scatter series as points and row series as bars
    /// side by side in each row; the X and Y axes keep the limits of the axes the caller gives, else follow the data
    /// (bars from zero, a row a unit high)
    /// </summary>
    public class CartesianChart : Chart
    {
        protected override void DrawSeries(IList<Series> series)
        {
            var points = series.Select(GetPoints).ToList();
            var rows = series.OfType<RowSeries>().ToList();
            Fit(AxisOrientation.X, AxisX, points.SelectMany(x => x).Select(x => x.X), rows.Count > 0, false);
            Fit(AxisOrientation.Y, AxisY, points.SelectMany(x => x).Select(x => x.Y), false, rows.Count > 0);
            for (var i = 0; i < series.Count; i++)
            {
                var pixels = points[i].Select(x => this.ConvertToPixels(x)).ToList();
                var stroke = GetBrush(series[i].Stroke, i);
                var fill = GetBrush(series[i].Fill, i);
                if (series[i] is RowSeries row)
                    DrawRows(row, points[i], rows.IndexOf(row), rows.Count, fill);
                else if (series[i] is LineSeries line)
                {
                    PlotArea.Children.Add(new Polyline
                    {
                        Points = new PointCollection(pixels), Stroke = stroke, StrokeThickness = 2,
                        StrokeDashArray = line.StrokeDashArray ?? new DoubleCollection()
                    });
                    if (line.PointGeometry != null)
                        pixels.ForEach(x => AddPoint(line.PointGeometry, x, 8, stroke, fill));
                }
                else
                    pixels.ForEach(x => AddPoint(DefaultGeometries.Circle, x, 10, stroke, GetBrush(series[i].Fill ?? series[i].Stroke, i)));
            }
        }

        private void Fit(AxisOrientation orientation, AxesCollection axes, IEnumerable<double> values, bool fromZero, bool rows)
        {
            var all = values.ToList();
            // Any axis given by the caller stops the fit, so an axis whose MinValue and MaxValue
            // stay NaN keeps the 0 to 1 limits of its AxisCore in this stub, unlike LiveCharts,
            // which fits NaN limits to the data.
            if (axes.Count > 0 || all.Count == 0)
                return;
            double min = all.Min(), max = all.Max();
            if (fromZero)
            {
                min = Math.Min(min, 0);
                max = Math.Max(max, 0);
            }

            var margin = rows ? 0.5 : max > min ? (max - min) * 0.05 : Math.Max(Math.Abs(max) * 0.1, 1);
            GetAxis(orientation, 0).Model.BotLimit = min - margin;
            GetAxis(orientation, 0).Model.TopLimit = max + margin;
        }

        private void DrawRows(RowSeries row, List<Point> points, int index, int count, Brush fill)
        {
            var height = ChartFunctions.GetUnitWidth(AxisOrientation.Y, Model) * 0.8 / count;
            if (row.MaxRowHeigth > 0)
                height = Math.Min(height, row.MaxRowHeigth);
            var x = GetAxis(AxisOrientation.X, 0).Model;
            var zero = ChartFunctions.ToPlotArea(Math.Min(Math.Max(0, x.BotLimit), x.TopLimit), AxisOrientation.X, Model);
            foreach (var point in points)
            {
                var end = this.ConvertToPixels(point);
                var bar = new Rectangle { Width = Math.Abs(end.X - zero), Height = height, Fill = fill };
                Canvas.SetLeft(bar, Math.Min(zero, end.X));
                Canvas.SetTop(bar, end.Y + (index - count / 2.0) * height);
                PlotArea.Children.Add(bar);
            }
        }

        private void AddPoint(Geometry geometry, Point center, double size, Brush stroke, Brush fill)
        {
            var point = new Path { Data = geometry, Stretch = Stretch.Fill, Width = size, Height = size, Stroke = stroke, Fill = fill };
            Canvas.SetLeft(point, center.X - size / 2);
            Canvas.SetTop(point, center.Y - size / 2);
            PlotArea.Children.Add(point);
        }
    }

    /// <summary> Draws each series as a wedge of a full circle, as large as the sum of its values </summary>
    public class PieChart : Chart
    {
        protected override void DrawSeries(IList<Series> series)
        {
            var values = series.Select(x => GetPoints(x).Sum(point => Math.Max(point.Y, 0))).ToList();
            var total = values.Sum();
            var radius = Math.Min(ActualWidth, ActualHeight) / 2 - 2;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var start = 0.0;
            for (var i = 0; i < series.Count && total > 0 && radius > 0; i++)
            {
                var sweep = values[i] / total * 2 * Math.PI;
                var wedge = new PathFigure { StartPoint = center, IsClosed = true };
                wedge.Segments.Add(new LineSegment(center + radius * new Vector(Math.Sin(start), -Math.Cos(start)), true));
                wedge.Segments.Add(new ArcSegment(center + radius * new Vector(Math.Sin(start + sweep), -Math.Cos(start + sweep)),
                    new Size(radius, radius), 0, sweep > Math.PI, SweepDirection.Clockwise, true));
                PlotArea.Children.Add(new Path
                {
                    Data = values[i] < total ? new PathGeometry(new[] { wedge }) : new EllipseGeometry(center, radius, radius),
                    Fill = GetBrush(series[i].Fill, i), Stroke = Brushes.White, StrokeThickness = 1
                });
                start += sweep;
            }
        }
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class Axis : FrameworkElement
    {
        private double _minValue = double.NaN, _maxValue = double.NaN;

        public AxisCore Model { get; } = new AxisCore();

        /// <summary> The lowest value the axis shows (NaN: the chart's own), passed on to the Model </summary>
        public double MinValue
        {
            get => _minValue;
            set { _minValue = value; if (!double.IsNaN(value)) Model.BotLimit = value; }
        }

        /// <summary> The highest value the axis shows (NaN: the chart's own), passed on to the Model </summary>
        public double MaxValue
        {
            get => _maxValue;
            set { _maxValue = value; if (!double.IsNaN(value)) Model.TopLimit = value; }
        }

        public string Title { get; set; }

        /// <summary>
        /// Stored but never read: this stub draws no axis labels, unlike LiveCharts, which formats
        /// each label of the axis with this function.
        /// </summary>
        public Func<double, string> LabelFormatter { get; set; }

        public double ActualMinValue => Model.BotLimit;

        public double ActualMaxValue => Model.TopLimit;
    }

    public abstract class Series : FrameworkElement, ISeriesView
    {
        /// <summary> A setting of the series changed (such as its Visibility) </summary>
        internal event EventHandler Changed;

        /// <summary>
        /// Never read here, as this stub draws no tooltip or legend, unlike LiveCharts, which shows
        /// the series' title in them.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// A plain property that raises no Changed, so assigning a new collection is drawn only
        /// when some other change triggers a redraw, unlike LiveCharts, where Values is a
        /// dependency property whose change updates the chart.
        /// </summary>
        public IChartValues Values { get; set; }

        public object Configuration { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public DoubleCollection StrokeDashArray { get; set; }

        /// <summary>
        /// DataLabels and LabelPoint are never read, so no point labels appear here, unlike
        /// LiveCharts, which draws a label at each point when DataLabels is true, with text from
        /// LabelPoint when it is set.
        /// </summary>
        public bool DataLabels { get; set; }

        public Func<ChartPoint, string> LabelPoint { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LineSeries : Series
    {
        public Geometry PointGeometry { get; set; }

        /// <summary>
        /// Ignored in this stub, whose lines are straight segments between points, unlike
        /// LiveCharts, which curves the line by this factor, 0 giving straight lines.
        /// </summary>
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
