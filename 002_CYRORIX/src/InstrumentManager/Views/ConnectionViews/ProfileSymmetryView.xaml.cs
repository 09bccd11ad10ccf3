/*
 * Plots one or two averaged positions from a `ProfileSymmetryViewModel` as a scatter chart, and
 * hides the chart when the absolute `VogCor` of the current flow falls below the `TimCareVogMin`
 * setting reached through the `MainViewModel` from `SimpleIoc`. A data-context change moves the
 * collection and property subscriptions to the new object and calls `InvalidateChart`.
 * `InvalidateChart` builds a new `SeriesCollection` only when the model changes or no series
 * exists. Property changes write the averages into `ObservablePoint` objects that are created once
 * and reused, so the existing series redraws without being rebuilt. After each render, a
 * `LayoutUpdated` handler on the chart's inner canvas recomputes the visible chart-value corners
 * and the pixels-per-unit ratios.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Ioc;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ConnectionViewModels;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    /// Interaction logic for ProfileSymmetryView.xaml
    /// </summary>
    public partial class ProfileSymmetryView : UserControl
    {
        public static readonly DependencyProperty XRatioProperty =
            DependencyProperty.Register("XRatio", typeof (double), typeof (ProfileSymmetryView), new PropertyMetadata(1d));

        public static readonly DependencyProperty YRatioProperty =
            DependencyProperty.Register("YRatio", typeof (double), typeof (ProfileSymmetryView), new PropertyMetadata(1d));

        public static readonly DependencyProperty TopLeftPointProperty =
            DependencyProperty.Register("TopLeftPoint", typeof (Point), typeof (ProfileSymmetryView),
                new PropertyMetadata(default(Point)));

        public static readonly DependencyProperty RightBottomPointProperty =
            DependencyProperty.Register("RightBottomPoint", typeof (Point), typeof (ProfileSymmetryView),
                new PropertyMetadata(default(Point)));

        public static readonly DependencyProperty YFormatterProperty =
            DependencyProperty.Register("YFormatter", typeof (Func<double, string>), typeof (ProfileSymmetryView),
                new PropertyMetadata(new Func<double, string>(x => x.ToString("0.##"))));

        public static readonly DependencyProperty XFormatterProperty =
            DependencyProperty.Register("XFormatter", typeof (Func<double, string>), typeof (ProfileSymmetryView),
                new PropertyMetadata(new Func<double, string>(x => x.ToString("0.##"))));

        public static readonly DependencyProperty SeriesCollectionProperty =
            DependencyProperty.Register("SeriesCollection", typeof (SeriesCollection), typeof (ProfileSymmetryView),
                new PropertyMetadata(null));

        /// <summary>
        /// This is the view model the current series was built for; a mismatch with `DataContext`
        /// forces `InvalidateChart` to rebuild.
        /// </summary>
        private ProfileSymmetryViewModel currentContext;

        /// <summary>
        /// These points are mutated in place and never replaced, and `currentPoint` sits in both
        /// arrays, so updates reach whichever series is shown.
        /// </summary>
        private readonly ObservablePoint currentPoint;
        private readonly ObservablePoint currentPoint2;
        private readonly ObservablePoint[] collection2;
        private readonly ObservablePoint[] collection1;
        /// <summary>
        /// Only changes to these property names move the plotted points.
        /// </summary>
        private static ICollection<string> props = new[] {"AveX","AveY","AveX2","AveY2"};

        private Rectangle _topChartRectangle;
        private Canvas _chartCanvas;
        public double XRatio
        {
            get { return (double) GetValue(XRatioProperty); }
            set { SetValue(XRatioProperty, value); }
        }

        public double YRatio
        {
            get { return (double) GetValue(YRatioProperty); }
            set { SetValue(YRatioProperty, value); }
        }

        public Point TopLeftPoint
        {
            get { return (Point) GetValue(TopLeftPointProperty); }
            set { SetValue(TopLeftPointProperty, value); }
        }

        public Point RightBottomPoint
        {
            get { return (Point) GetValue(RightBottomPointProperty); }
            set { SetValue(RightBottomPointProperty, value); }
        }

        public Func<double, string> YFormatter
        {
            get { return (Func<double, string>) GetValue(YFormatterProperty); }
            private set { SetValue(YFormatterProperty, value); }
        }

        public Func<double, string> XFormatter
        {
            get { return (Func<double, string>) GetValue(XFormatterProperty); }
            private set { SetValue(XFormatterProperty, value); }
        }

        public SeriesCollection SeriesCollection
        {
            get { return (SeriesCollection) GetValue(SeriesCollectionProperty); }
            private set { SetValue(SeriesCollectionProperty, value); }
        }

        public ProfileSymmetryView()
        {
            currentPoint = new ObservablePoint(0, 0);
            currentPoint2 = new ObservablePoint(0, 0);
            // `collection2` carries both points and is chosen when the model reports more than two
            // devices; `collection1` carries only the first.
            collection2 = new[] { currentPoint, currentPoint2 };
            collection1 = new[] { currentPoint };
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The view unsubscribes from the old context before subscribing to the new one, so a
        /// replaced view model no longer drives this chart. The collection and property interfaces
        /// are checked independently because a context may implement either or both.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldData = e.OldValue as INotifyCollectionChanged;
            if (oldData != null)
            {
                oldData.CollectionChanged -= DataContextOnCollectionChanged;
            }
            var oldViewModel = e.OldValue as INotifyPropertyChanged;
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= OnDataContextPropertyChanged;
            }

            var newData = e.NewValue as INotifyCollectionChanged;
            if (newData != null)
            {
                newData.CollectionChanged += DataContextOnCollectionChanged;
            }
            var newViewModel = e.NewValue as INotifyPropertyChanged;
            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += OnDataContextPropertyChanged;
            }
            InvalidateChart();
        }

        private void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The visibility check runs on every property change, including unrelated names, and
            // clears the series while the flow is below the threshold.
            if (HideForSmallVog())
            {
                SeriesCollection = null;
                return;
            }
            // `currentContext` stays null until `InvalidateChart` has built a series, so earlier
            // notifications are ignored.
            if (currentContext == null || !props.Contains(e.PropertyName))
                return;
            currentPoint.X = currentContext.AveX;
            currentPoint.Y = currentContext.AveY;
            currentPoint2.X = currentContext.AveX2;
            currentPoint2.Y = currentContext.AveY2;
        }

        private void DataContextOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            InvalidateChart();
        }

        private void InvalidateChart()
        {
            var model = DataContext as ProfileSymmetryViewModel;
            // When the model is unchanged and the chart is hidden, nothing is rebuilt;
            // `HideForSmallVog` has already cleared the series.
            if (currentContext == model && HideForSmallVog())
                return;
            if (model == null)
            {
                SeriesCollection = null;
                return;
            }

            // When the series exists and the model is the same, the shared points keep it current,
            // so no rebuild is needed.
            if (SeriesCollection == null || currentContext != model)
            {
                // Returning before `currentContext` is assigned keeps the model mismatch in place,
                // so a later call tries the rebuild again.
                if(HideForSmallVog())
                    return;
                currentContext = model;
                currentPoint.X = currentContext.AveX;
                currentPoint.Y = currentContext.AveY;
                currentPoint2.X = currentContext.AveX2;
                currentPoint2.Y = currentContext.AveY2;
                // NaN coordinates are plotted at 0, and every coordinate is rounded to three
                // decimals, so 1.23456 is drawn at 1.235.
                var mapper = Mappers.Xy<ObservablePoint>().X(v => Math.Round(double.IsNaN(v.X) ? 0 : v.X, 3)).Y(v => Math.Round(double.IsNaN(v.Y) ? 0 : v.Y, 3));
                // With three devices both points are shown; with two or fewer, only the first
                // point is shown.
                var collection = model.DeviceCount > 2 ? collection2 : collection1;
                SeriesCollection = new SeriesCollection(mapper)
                {
                    new ScatterSeries
                    {
                        Values = new ChartValues<ObservablePoint>(collection)
                    }
                };
            }
        }

        /// <summary>
        /// Returns true and clears the series when the absolute `VogCor` is below the alarm
        /// minimum; for example, a `VogCor` of -0.4 against a minimum of 0.5 hides the chart. The
        /// setting is read up to three times, and any exception in the chain only skips to the next
        /// attempt. If every attempt fails, `alarm` stays 0 and the comparison is false, so the
        /// chart stays visible. The lookups before the loop are outside any try block.
        /// </summary>
        private bool HideForSmallVog()
        {
            var vm = SimpleIoc.Default.GetInstance<MainViewModel>();
            var flow = vm.SidePanel.RealTimeDeviceViewModel.State.Current;
            var vog= flow.VogCor;
            double alarm = 0;
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    alarm = vm.SidePanel.RealTimeDeviceViewModel.UimCare.TabContent.Settings.TimCareVogMin.Value;
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
            var hide = (Math.Abs(vog) < alarm);
            if(hide)
                SeriesCollection = null;
            return hide;
        }

        /// <summary>
        /// A `ContextMenu` opens in its own popup tree, so the view's data context is copied onto
        /// it, letting its bindings resolve against the same model.
        /// </summary>
        private void MyContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as System.Windows.Controls.ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.DataContext = DataContext;
            }
        }

        /// <summary>
        /// The inner canvas is looked up again on every render, and the handler is detached from
        /// the previous canvas first, so handlers do not pile up when the chart content is
        /// replaced.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Canvas chartFirstCanvas = (ThisChart.Content as Canvas);
            if (_chartCanvas != null)
            {
                _chartCanvas.LayoutUpdated -= ChartCanvasOnLayoutUpdated;
            }
            _chartCanvas = chartFirstCanvas?.Children.OfType<Canvas>().FirstOrDefault();
            if (_chartCanvas != null)
            {
                _chartCanvas.LayoutUpdated += ChartCanvasOnLayoutUpdated;
            }
            // This runs the calculation once right away, without waiting for the next layout pass.
            ChartCanvasOnLayoutUpdated(null, EventArgs.Empty);
        }
        private void ChartCanvasOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            // The pixel corners of the chart are converted into chart coordinates to give the
            // visible value range.
            var topLeft = ThisChart.ConvertToChartValues(new Point(0, 0));
            var rightbottom = ThisChart.ConvertToChartValues(new Point(ThisChart.ActualWidth, ThisChart.ActualHeight));

            TopLeftPoint = topLeft;
            RightBottomPoint = rightbottom;

            // The ratios are pixels per chart unit; for example, 400 px spanning X values 0 to 8
            // gives an `XRatio` of 50. A zero span yields Infinity, or NaN when the pixel size is
            // also 0.
            XRatio = ThisChart.ActualWidth / Math.Abs(rightbottom.X - topLeft.X);
            YRatio = ThisChart.ActualHeight / Math.Abs(rightbottom.Y - topLeft.Y);
        }
    }
}
