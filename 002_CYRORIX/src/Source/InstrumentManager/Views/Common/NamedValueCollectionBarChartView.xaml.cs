/*
 * Shows a collection of parameters as a horizontal LiveCharts bar chart and exposes the bar
 * positions so that other controls bound to this view can line up with the rows. Changing the
 * DataContext or the collection it holds calls InvalidateChart. InvalidateChart builds one
 * RowSeries for a plain parameter collection. For a FourParametersViewModel it builds one
 * RowSeries per device, each over an equal slice of the parameters. It also refills
 * ParameterViewCollection with one settings entry per parameter, in row order. After each render
 * and chart layout pass, the layout handler copies the on-screen top and height of the bar
 * rectangles into those settings entries and refreshes ChartAreaTopOffset, ChartAreaItemHeight and
 * HasVisibleBars.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.SeriesAlgorithms;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using CYRORIX.Helpers;
using CYRORIX.ValueConverters;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.Views.Common
{
    public partial class NamedValueCollectionBarChartView
    {
        public static readonly DependencyProperty ParameterViewCollectionProperty = DependencyProperty.Register("ParameterViewCollection", typeof(ObservableCollection<ParameterViewSettings>), typeof(NamedValueCollectionBarChartView), new PropertyMetadata());
        public static readonly DependencyProperty HasVisibleBarsProperty = DependencyProperty.Register("HasVisibleBars", typeof(bool), typeof(NamedValueCollectionBarChartView), new PropertyMetadata(false));
        public static readonly DependencyProperty ValuePanelWidthProperty = DependencyProperty.Register("ValuePanelWidth", typeof(double), typeof(NamedValueCollectionBarChartView), new PropertyMetadata(30d));
        public static readonly DependencyProperty ChartAreaTopOffsetProperty = DependencyProperty.Register("ChartAreaTopOffset", typeof(double), typeof(NamedValueCollectionBarChartView), new PropertyMetadata(0d));
        public static readonly DependencyProperty ChartAreaItemHeightProperty = DependencyProperty.Register("ChartAreaItemHeight", typeof(double), typeof(NamedValueCollectionBarChartView), new PropertyMetadata(0d));
        public static readonly DependencyProperty ValuesPanelWidthProperty = DependencyProperty.Register("ValuesPanelWidth", typeof(double), typeof(NamedValueCollectionBarChartView), new PropertyMetadata(40d));
        public static readonly DependencyProperty SeriesCollectionProperty = DependencyProperty.Register("SeriesCollection", typeof(SeriesCollection), typeof(NamedValueCollectionBarChartView), new PropertyMetadata());
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IEnumerable<ParameterViewModel>), typeof(NamedValueCollectionBarChartView), new PropertyMetadata());
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register("Labels", typeof(IList<string>), typeof(NamedValueCollectionBarChartView), new PropertyMetadata());
        /// <summary>
        /// NaN is the default, so MaxLimit2 receives NaN until a limit is set.
        /// </summary>
        public static readonly DependencyProperty MaxXLimitProperty = DependencyProperty.Register("MaxXLimit", typeof(double), typeof(NamedValueCollectionBarChartView), new PropertyMetadata(double.NaN, PropertyChangedCallback));

        /// <summary>
        /// Runs only when MaxXLimit changes; the DataContext handler copies the limit separately
        /// when a new collection arrives.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (((d as NamedValueCollectionBarChartView)?.DataContext as ParameterCollectionViewModel) is ParameterCollectionViewModel collection)
            {
                // The new value arrives as a boxed double, so the as-cast gives a double? holding
                // it.
                collection.MaxLimit2 = e.NewValue as double?;
            }
        }

        /// <summary>
        /// Step 1 places one axis separator per unit.
        /// </summary>
        public static LiveCharts.Wpf.Separator AxisSeparator = new LiveCharts.Wpf.Separator { Step = 1 };

        /// <summary>
        /// Rebuilt by InvalidateChart and updated in place by ChartCanvasOnLayoutUpdated; the
        /// setter is private, so callers only observe it.
        /// </summary>
        public ObservableCollection<ParameterViewSettings> ParameterViewCollection
        {
            get => (ObservableCollection<ParameterViewSettings>)GetValue(ParameterViewCollectionProperty);
            private set => SetValue(ParameterViewCollectionProperty, value);
        }

        public bool HasVisibleBars
        {
            get => (bool)GetValue(HasVisibleBarsProperty);
            set => SetValue(HasVisibleBarsProperty, value);
        }

        public double ValuePanelWidth
        {
            get => (double)GetValue(ValuePanelWidthProperty);
            set => SetValue(ValuePanelWidthProperty, value);
        }

        public double ChartAreaTopOffset
        {
            get => (double)GetValue(ChartAreaTopOffsetProperty);
            set => SetValue(ChartAreaTopOffsetProperty, value);
        }

        public double ChartAreaItemHeight
        {
            get => (double)GetValue(ChartAreaItemHeightProperty);
            set => SetValue(ChartAreaItemHeightProperty, value);
        }

        public double ValuesPanelWidth
        {
            get => (double)GetValue(ValuesPanelWidthProperty);
            set => SetValue(ValuesPanelWidthProperty, value);
        }

        public SeriesCollection SeriesCollection
        {
            get => (SeriesCollection)GetValue(SeriesCollectionProperty);
            private set => SetValue(SeriesCollectionProperty, value);
        }

        public IEnumerable<ParameterViewModel> Values
        {
            get => (IEnumerable<ParameterViewModel>)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public IList<string> Labels
        {
            get => (IList<string>)GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        public double MaxXLimit
        {
            get => (double)GetValue(MaxXLimitProperty);
            set => SetValue(MaxXLimitProperty, value);
        }

        /// <summary>
        /// One filtered wrapper per device series, created on first need and reused across
        /// rebuilds, so the list only grows.
        /// </summary>
        private List<FilteredCollection<ParameterViewModel, ParameterViewModel>> _invertedCollectionsList = new List<FilteredCollection<ParameterViewModel, ParameterViewModel>>();
        /// <summary>
        /// Wraps the current source for the label list; its MainCollection is repointed on every
        /// rebuild.
        /// </summary>
        private FilteredCollection<ParameterViewModel, string> _invertedLabels = new FilteredCollection<ParameterViewModel, string>(x => x.Name, false, null);

        public NamedValueCollectionBarChartView()
        {
            InitializeComponent();
            ParameterViewCollection = new ObservableCollection<ParameterViewSettings>();
            DataContextChanged += NamedValueCollectionBarChartView_DataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Sets each wrapper's MainCollection to null while unloaded; OnLoaded reassigns them
        /// through InvalidateChart.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            foreach (var c in _invertedCollectionsList)
                c.MainCollection = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            InvalidateChart();
        }

        /// <summary>
        /// The view subscribes only to a DataContext that implements INotifyCollectionChanged, and
        /// it unsubscribes from the old one first so a replaced collection no longer triggers
        /// rebuilds.
        /// </summary>
        private void NamedValueCollectionBarChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= DataContextOnCollectionChanged;
            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
                newCollection.CollectionChanged += DataContextOnCollectionChanged;
            if (newCollection is ParameterCollectionViewModel parameterCollection)
                parameterCollection.MaxLimit2 = MaxXLimit;
            InvalidateChart();
        }

        private void DataContextOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            InvalidateChart();
        }

        /// <summary>
        /// Rebuilds series, labels and row settings from the DataContext. Every RowSeries shares a
        /// mapper that sets each parameter's X value from TransformedValueOrZero, which a RowSeries
        /// draws as bar length. deviceCount stays 1 unless the DataContext is a
        /// FourParametersViewModel.
        /// </summary>
        private void InvalidateChart()
        {
            var dataContext = DataContext;
            var deviceCount = 1;
            if (dataContext is FourParametersViewModel fourParametersViewModel)
            {
                deviceCount = fourParametersViewModel.DeviceCount;
            }

            var innerCollections = _invertedCollectionsList;

            var mapper = Mappers.Xy<ParameterViewModel>().X(v => v.TransformedValueOrZero);
            if (deviceCount == 1)
            {
                if (innerCollections.Count == 0)
                    innerCollections.Add(new FilteredCollection<ParameterViewModel, ParameterViewModel>(x => x, true, null));
                // If the DataContext is not an enumerable of parameters, both assignments get null
                // and Labels becomes null.
                innerCollections[0].MainCollection = dataContext as IEnumerable<ParameterViewModel>;
                _invertedLabels.MainCollection = dataContext as IEnumerable<ParameterViewModel>;
                Labels = _invertedLabels.MainCollection?.Select(x => x.Name).ToList();
                SeriesCollection = new SeriesCollection(mapper)
                {
                    new RowSeries
                    {
                        Title = "1",
                        MaxRowHeigth = 20,
                        Values = new ChartValues<ParameterViewModel>(innerCollections[0])
                    }
                };
            }
            else if (dataContext is FourParametersViewModel comparisonViewModel)
            {
                var parameters = comparisonViewModel.ResetAndGetParameters();
                // Integer division: with 2 devices and 6 parameters each series gets 3, indices
                // 0–2 and 3–5. With 7 parameters, the seventh is left out of every series.
                var countPerSeries = parameters.Count / deviceCount;
                SeriesCollection = new SeriesCollection(mapper);
                for (int s = 0; s < deviceCount; s++)
                {
                    if (innerCollections.Count <= s)
                        innerCollections.Add(new FilteredCollection<ParameterViewModel, ParameterViewModel>(x => x, true, null));
                    // ToArray takes a snapshot of the slice, so later changes to the parameter
                    // list show up only after the next rebuild.
                    innerCollections[s].MainCollection = parameters.Skip(s * countPerSeries).Take(countPerSeries).ToArray();
                    SeriesCollection.Add(new RowSeries
                    {
                        Title = (s + 1).ToString(),
                        MaxRowHeigth = 15,
                        Values = new ChartValues<ParameterViewModel>(innerCollections[s]),
                        Fill = ChartColors.GetBarBrushByIndex(0)
                    });
                }
                // Labels come from the first device's slice, so each name appears once per row
                // rather than once per bar.
                _invertedLabels.MainCollection = innerCollections[0].MainCollection;
                Labels = _invertedLabels.MainCollection?.Select(x => x.Name).Take(countPerSeries).ToList();
            }
            var viewSettingsCollection = ParameterViewCollection;
            // Cleared and refilled in place so that bindings to the same collection instance see
            // the change.
            viewSettingsCollection.Clear();
            if (dataContext is FourParametersViewModel comparisonViewModel2)
            {
                var parameters = comparisonViewModel2.ResetAndGetParameters();
                var countPerSeries = parameters.Count / deviceCount;
                // Orders entries by position within a slice, then by device. With 2 devices and
                // parameters p0–p5, the order is p0, p3, p1, p4, p2, p5, so each parameter's bars
                // from all devices sit together.
                foreach (var forChart in parameters
                    .Select((v, i2) => new { SeriesNumber = i2 / countPerSeries, Index = i2 % countPerSeries, v })
                    .OrderBy(x => x.Index)
                    .ThenBy(x => x.SeriesNumber))
                {
                    viewSettingsCollection.Add(new ParameterViewSettings { Source = forChart.v });
                }
            }
            // Forces a render so OnRender runs again and re-reads the chart's inner canvas after
            // the series were replaced.
            ThisChart.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The plot area is taken as the first Canvas child of the chart's content Canvas; it
            // can be null before the chart has built its visuals.
            _chartCanvas = (ThisChart.Content as Canvas)?.Children.OfType<Canvas>().FirstOrDefault();
            // ChartAreaTopOffset follows the plot canvas's Canvas.Top through a binding, so later
            // moves of the canvas are picked up without a new render.
            SetBinding(ChartAreaTopOffsetProperty,
                new Binding
                {
                    Path = new PropertyPath(Canvas.TopProperty),
                    Source = _chartCanvas
                });
            if (_chartCanvas != null)
                _chartCanvas.LayoutUpdated += ChartCanvasOnLayoutUpdated;
            // Called directly so the row positions are filled in even if no layout pass follows
            // this render.
            ChartCanvasOnLayoutUpdated(null, EventArgs.Empty);
        }

        private void ChartCanvasOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            var canvas = _chartCanvas;
            // Bar rectangles are positioned relative to the plot canvas, so its own top is added
            // to give offsets in this view's coordinates.
            double top = Canvas.GetTop(canvas);
            var rectangles = canvas.Children.OfType<Rectangle>().Select(x => new { Top = Canvas.GetTop(x), Source = x }).OrderBy(x => x.Top).ToArray();
            var viewCollection = ParameterViewCollection;
            // Uses every second rectangle in top-to-bottom order, and the loop stops when either
            // the settings or those rectangles run out. With 3 settings and 5 rectangles, entries
            // 0–2 take rectangles 0, 2 and 4.
            for (int i = 0; i < viewCollection.Count && i * 2 < rectangles.Length; i++)
            {
                viewCollection[i].Top = rectangles[i * 2].Top + top;
                viewCollection[i].Height = rectangles[i * 2].Source.ActualHeight;
            }

            var firstrect = GetTopRectangle(_chartCanvas);

            // HasVisibleBars becomes false when the plot canvas is missing or holds no rectangles.
            HasVisibleBars = firstrect != null;

            // The MultiBinding is replaced only when a different rectangle becomes topmost, so a
            // binding is not rebuilt on every layout pass.
            if (!ReferenceEquals(_topChartRectangle, firstrect))
            {
                _topChartRectangle = firstrect;
                // ChartRectangleToValueConverter turns the top rectangle's Canvas.Top and
                // ActualHeight into ChartAreaItemHeight; either value changing re-evaluates it.
                SetBinding(ChartAreaItemHeightProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding
                        {
                            Path = new PropertyPath(Canvas.TopProperty),
                            Source = _topChartRectangle
                        },
                        new Binding(nameof(ActualHeight))
                        {
                            Source = _topChartRectangle
                        }
                    },
                    Converter = new ChartRectangleToValueConverter()
                });
            }
            foreach (var axis in ThisChart.AxisX)
            {
                if (axis.Parent is Canvas parent)
                {
                    // A null Clip lets the X axis content draw outside its parent canvas bounds.
                    parent.Clip = null;
                }
            }

        }

        private Rectangle _topChartRectangle;
        private Canvas _chartCanvas;

        /// <summary>
        /// Returns the rectangle with the smallest Canvas.Top, or null when there is no canvas or
        /// it holds no rectangles.
        /// </summary>
        private Rectangle GetTopRectangle(Canvas canvas)
        {
            if (canvas == null)
                return null;
            var firstrect = canvas.Children.OfType<Rectangle>().OrderBy(Canvas.GetTop).FirstOrDefault();
            return firstrect;
        }

        /// <summary>
        /// A ContextMenu opens in its own popup outside this view's visual tree, so it does not
        /// inherit the DataContext; the handler copies it in on each opening.
        /// </summary>
        private void MyContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            if (sender is ContextMenu cm)
            {
                cm.DataContext = DataContext;
            }
        }
    }
}
