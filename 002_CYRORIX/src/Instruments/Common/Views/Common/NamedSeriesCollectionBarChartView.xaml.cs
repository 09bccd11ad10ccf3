/*
 * Shows a set of parameter collections as a horizontal bar chart, and keeps a parallel list of
 * per-parameter settings placed beside the bars. A change of DataContext, of the DataContext
 * collection, or of any item collection leads to a full rebuild. InvalidateChart snapshots the
 * items into Values and moves the per-item change handlers over. ValueOnCollectionChanged then
 * recreates SeriesCollection and ParameterViewCollection. After each render the chart's inner
 * canvas is found, and on each of its layout passes the drawn bar rectangles pass their top and
 * height to the matching ParameterViewCollection entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using CYRORIX.Helpers;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.Views.Common
{
    public partial class NamedSeriesCollectionBarChartView : UserControl
    {
        /// <summary>
        /// Inner canvas of ThisChart that holds the bar rectangles; kept so its LayoutUpdated
        /// handler can be detached before another canvas is picked.
        /// </summary>
        private Canvas _chartCanvas;

        /// <summary>
        /// The default in PropertyMetadata is one instance shared by every control of this type, so
        /// the constructor replaces it with a collection of its own.
        /// </summary>
        public static readonly DependencyProperty ParameterViewCollectionProperty =
            DependencyProperty.Register(nameof(ParameterViewCollection),
                                        typeof(ObservableCollection<ParameterViewSettings>),
                                        typeof(NamedSeriesCollectionBarChartView),
                                        new PropertyMetadata(new ObservableCollection<ParameterViewSettings>()));

        public ObservableCollection<ParameterViewSettings> ParameterViewCollection
        {
            get => (ObservableCollection<ParameterViewSettings>) GetValue(ParameterViewCollectionProperty);
            private set => SetValue(ParameterViewCollectionProperty, value);
        }


        public static readonly DependencyProperty ValuesPanelWidthProperty =
            DependencyProperty.Register(nameof(ValuesPanelWidth),
                                        typeof(double),
                                        typeof(NamedSeriesCollectionBarChartView),
                                        new PropertyMetadata(40.0));

        public double ValuesPanelWidth
        {
            get => (double) GetValue(ValuesPanelWidthProperty);
            set => SetValue(ValuesPanelWidthProperty, value);
        }


        #region SeriesCollection Property

        /// <summary>
        /// Rebuilt as a new object on every refresh rather than edited in place, so bindings see a
        /// fresh value each time.
        /// </summary>
        public static readonly DependencyProperty SeriesCollectionProperty =
            DependencyProperty.Register(nameof(SeriesCollection), typeof(SeriesCollection),
                                        typeof(NamedSeriesCollectionBarChartView), new PropertyMetadata(null));

        public SeriesCollection SeriesCollection
        {
            get => (SeriesCollection) GetValue(SeriesCollectionProperty);
            private set => SetValue(SeriesCollectionProperty, value);
        }

        #endregion

        #region Values Property

        /// <summary>
        /// Holds an array snapshot of the DataContext items, so later changes to the DataContext
        /// collection do not alter it until the next InvalidateChart.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IEnumerable<ParameterCollectionViewModel>),
                                        typeof(NamedSeriesCollectionBarChartView), new PropertyMetadata(null));

        public IEnumerable<ParameterCollectionViewModel> Values
        {
            get => (IEnumerable<ParameterCollectionViewModel>) GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        #endregion

        #region Labels Property

        /// <summary>
        /// This default array is shared by all instances until a caller sets its own.
        /// </summary>
        public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register(nameof(Labels), typeof(string[]), typeof(NamedSeriesCollectionBarChartView),
                                        new PropertyMetadata(new[] { "P1", "P2", "P3", "P4" }));

        public string[] Labels
        {
            get => (string[]) GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        #endregion

        /// <summary>
        /// Plain property with no change notification, so it is only picked up by bindings made
        /// after it is set.
        /// </summary>
        public Func<double, string> Formatter { get; set; }

        public NamedSeriesCollectionBarChartView()
        {
            InitializeComponent();
            // Gives this instance its own list instead of the shared default.
            ParameterViewCollection = new ObservableCollection<ParameterViewSettings>();
            DataContextChanged += NamedValueCollectionBarChartView_DataContextChanged;
            Formatter = value => value.ToString("N");
            Chart.Colors = ChartColors.BarColors;
        }

        private void NamedValueCollectionBarChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the old collection first, so a replaced DataContext can no longer trigger
            // rebuilds of this view.
            var coll = e.OldValue as INotifyCollectionChanged;
            if (coll != null)
            {
                coll.CollectionChanged -= DataContextOnCollectionChanged;
            }
            var collNew = e.NewValue as INotifyCollectionChanged;
            if (collNew != null)
            {
                collNew.CollectionChanged += DataContextOnCollectionChanged;
            }
            InvalidateChart();
        }

        private void DataContextOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            InvalidateChart();
        }

        private void InvalidateChart()
        {
            // Handlers must come off the old snapshot before Values is replaced, or the old items
            // would keep calling ValueOnCollectionChanged.
            if (Values != null) UnboundValues();
            // A DataContext that is not a sequence of ParameterCollectionViewModel gives an empty
            // snapshot, which clears the chart.
            Values = (DataContext as IEnumerable<ParameterCollectionViewModel>)?.ToArray() ?? Enumerable.Empty<ParameterCollectionViewModel>();
            if (Values != null) BoundValues();
        }

        private void UnboundValues()
        {
            foreach (var notify in Values.OfType<INotifyCollectionChanged>())
            {
                notify.CollectionChanged -= ValueOnCollectionChanged;
            }
        }

        private void BoundValues()
        {
            foreach (var notify in Values.OfType<INotifyCollectionChanged>())
            {
                notify.CollectionChanged += ValueOnCollectionChanged;
            }
            // Draws the chart at once for the new snapshot; sender and arguments are not read, so
            // nulls are passed.
            ValueOnCollectionChanged(null, null);
        }

        private void ValueOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The split into per-device rows applies only when the DataContext is an
            // SnrGainViewModel with a DeviceCount other than 1.
            var deviceCount = 1;
            var snrGain = DataContext as SnrGainViewModel;
            if (snrGain != null) deviceCount = snrGain.DeviceCount;
            // Each bar's length comes from the parameter's TransformedValue.
            SeriesCollection = new SeriesCollection(Mappers.Xy<ParameterViewModel>().X(v => v.TransformedValue));

            // One row series per collection, each with its own colour from its position in Values.
            if (deviceCount == 1 || snrGain == null)
            {
                var index = 0;
                foreach (var rowValues in Values)
                {
                    SeriesCollection.Add(new RowSeries
                    {
                        Title = rowValues.CollectionName,
                        Values = new ChartValues<ParameterViewModel>(rowValues.Reverse()),
                        Fill = ChartColors.GetBarBrushByIndex(index),
                        MaxRowHeigth = 15
                    });
                    index++;
                }
            }
            else
            {
                var index = 0;
                // Only FourParametersViewModel items are charted in this branch; other collection
                // types are skipped.
                foreach (var rowValues in Values.OfType<FourParametersViewModel>())
                {
                    var vals = rowValues.ResetAndGetParameters();
                    // Integer division, for example 8 parameters over 2 devices gives 4 per row;
                    // with 9 the ninth falls outside every slice.
                    var rowCount = vals.Count / deviceCount;
                    for (var i = 0; i < deviceCount; i++)
                    {
                        // Slice i covers positions i*rowCount up to (i+1)*rowCount-1; with
                        // rowCount 4, device 2 gets positions 4 to 7, reversed.
                        var vals1 = vals.Skip(i * rowCount).Take(rowCount).Reverse().ToArray();
                        SeriesCollection.Add(new RowSeries
                        {
                            Title = rowValues.CollectionName + $" {i + 1}",
                            Values = new ChartValues<ParameterViewModel>(vals1),
                            Fill = ChartColors.GetBarBrushByIndex(index),
                            MaxRowHeigth = 15
                        });
                    }
                    // Advanced per collection, not per slice, so all device rows of one collection
                    // share a fill colour.
                    index++;
                }
            }
            var _paramValues = ParameterViewCollection;
            // Entries are recreated from scratch, so any Top or Height set earlier is lost until
            // the next layout pass.
            _paramValues.Clear();
            // One settings entry for each parameter, ordered by collection position and then by
            // position within the collection.
            foreach (var item in Values.SelectMany((x, i1) => x.Select((v, i2) => new { Index = i1, SeriesNumber = i2, Value = v })).OrderBy(x => x.Index).ThenBy(x => x.SeriesNumber))
            {
                _paramValues.Add(new ParameterViewSettings { Source = item.Value });
            }
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Removes the handler from the previously found canvas so it is never attached twice
            // across renders.
            if (_chartCanvas != null)
            {
                _chartCanvas.LayoutUpdated -= ChartCanvasOnLayoutUpdated;
            }
            // Takes the first Canvas nested in the chart's content Canvas; it is null if the chart
            // content has another shape.
            _chartCanvas = (ThisChart.Content as Canvas)?.Children.OfType<Canvas>().FirstOrDefault();
            if (_chartCanvas != null)
            {
                _chartCanvas.LayoutUpdated += ChartCanvasOnLayoutUpdated;
            }
            // Syncs positions right away instead of waiting for the next layout pass.
            ChartCanvasOnLayoutUpdated(_chartCanvas, EventArgs.Empty);
        }


        private void ChartCanvasOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            var chartCanvas = _chartCanvas;
            if (chartCanvas == null)
                return;
            // Rectangle tops are relative to this canvas, so its own offset is added to give
            // positions in its parent.
            var parentPanelTop = Canvas.GetTop(chartCanvas);
            var reactangles =
                chartCanvas.Children.OfType<Rectangle>().Select(x => new { Top = Canvas.GetTop(x), Source = x })
                           .OrderBy(x => x.Top).ToArray();
            var parameterViews = ParameterViewCollection;
            // Entry i uses rectangle 2i in top order; with 3 entries and 5 rectangles it reads
            // rectangles 0, 2 and 4, and it stops at whichever list ends first.
            for (int i = 0; i < parameterViews.Count && (i * 2) < reactangles.Length; i++)
            {
                var rowSettings = parameterViews[i];
                rowSettings.Top = reactangles[i * 2].Top + parentPanelTop;
                rowSettings.Height = reactangles[i * 2].Source.ActualHeight;
            }
            // Clears the clip on each X axis's parent Canvas, so axis content beyond that canvas's
            // bounds stays visible.
            foreach (var axis in ThisChart.AxisX)
            {
                var parentPanel = axis.Parent as Canvas;
                if (parentPanel != null)
                    parentPanel.Clip = null;
            }
        }

        private void MyContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            var ctx = sender as ContextMenu;
            if (ctx != null)
            {
                // A ContextMenu opens in its own popup tree and does not inherit the DataContext,
                // so it is copied over when the menu opens.
                ctx.DataContext = DataContext;
                // The menu items come from the Commands of this control's current DataContext,
                // bound through the control itself.
                ctx.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("DataContext.Commands") { Source = this });
            }
        }
    }
}
