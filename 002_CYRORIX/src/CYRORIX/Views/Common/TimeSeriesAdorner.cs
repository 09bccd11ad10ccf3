/*
 * Draws the selected parameter group's series directly over the chart and sets the automatic
 * Y-axis bounds the chart uses. While the chart is loaded, a background loop queues an
 * InvalidateVisual on the UI dispatcher about once a second. Each render fixes the visible
 * window's right edge and writes it to the view model's MaxVisibleDate. It then collects min and
 * max per auto-scaled axis from points inside the window, pads them into AxisYDetails, and strokes
 * each visible line clipped to the plot canvas. The window spans SelectedPeriod seconds ending
 * SecondsOffset seconds before the right edge, and the chart's X axis counts seconds from the
 * window's left edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Models.HistoryModels;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using CYRORIX.Helpers;
using CYRORIX.ViewModels.TimeSeries;
using CYRORIX.ViewModels.TrendingViewModels;

namespace CYRORIX.Views.Common
{
    public class TimeSeriesAdorner : Adorner
    {
        /// <summary>
        /// Running extremes for one Y axis. NaN means no value has been seen yet, and each
        /// comparison tests for it first, so the first value sets both Max and Min.
        /// </summary>
        private class AxisAgregatedData
        {
            public double Max = double.NaN;
            public double Min = double.NaN;
        }
        /// <summary>
        /// Every change redraws the adorner; the rendering itself reads SecondsOffset from the view
        /// model.
        /// </summary>
        public static readonly DependencyProperty SecondsOffsetProperty = DependencyProperty.Register(
            "SecondsOffset", typeof(int), typeof(TimeSeriesAdorner), new PropertyMetadata(default(int), SecondsOffsetPropertyChangedCallback));

        private static void SecondsOffsetPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as TimeSeriesAdorner)?.InvalidateVisual();
        }
        public int SecondsOffset
        {
            get { return (int)GetValue(SecondsOffsetProperty); }
            set { SetValue(SecondsOffsetProperty, value); }
        }

        private static readonly TimeSpan TimeTolerance = TimeSpan.FromSeconds(6);
        private ParameterCollectionTimeChart _source;

        /// <summary>
        /// Reused across lines and renders; each line's points are copied into it before they are
        /// walked.
        /// </summary>
        private List<ParameterTimePoint> buffer = new List<ParameterTimePoint>();

        public TimeSeriesAdorner(ParameterCollectionTimeChart adornedElement) : base(adornedElement)
        {
            _source = adornedElement;

            _source.IsVisibleChanged += SourceOnIsVisibleChanged;
            _source.DataContextChanged += SourceOnDataContextChanged;

            // Loaded restarts the update loop and Unloaded cancels it. The constructor also starts
            // a loop, so ticks begin before Loaded, and Loaded then replaces that loop with a
            // fresh one.
            _source.Loaded += (sender, args) => StartUpdates();
            _source.Unloaded += (sender, args) => _token?.Cancel();
            StartUpdates();

            SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(Visibility))
            {
                Source = _source
            });
        }

        /// <summary>
        /// Right edge of the visible time window, kept between renders so that a paused open-ended
        /// view stays at the edge it had.
        /// </summary>
        private DateTime? _maxVisibleDate;

        private void SourceOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
        }

        private void SourceOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private CancellationTokenSource _token;

        private void StartUpdates()
        {
            // Cancelling the previous source first means repeated Loaded events leave a single
            // running loop rather than one per event.
            _token?.Cancel();
            _token = new CancellationTokenSource();
            var token = _token.Token;
            Task.Factory.StartNew(() => UpdateAdorner(token));
        }

        private async Task UpdateAdorner(CancellationToken token)
        {
            // The token is checked only between iterations, so a cancelled loop can still queue
            // one more invalidate after its delay.
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(1000);
                // The loop runs off the UI thread, so the invalidate is queued through the UI
                // dispatcher at Render priority.
                await GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.InvokeAsync(InvalidateVisual, DispatcherPriority.Render);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Any exception from rendering is written to the console, so it does not propagate out
            // of OnRender.
            try
            {
                ProcessRendering(drawingContext);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void ProcessRendering(DrawingContext drawingContext)
        {
            var model = _source.DataContext as ParameterHistoryGroupCollectionViewModel;
            var player = _source.Player;

            var selectedGroup = model?.SelectedGroup;

            if (selectedGroup == null || selectedGroup.Items.Count == 0)
            {
                return;
            }

            var period = model.SelectedPeriod;

            var startTime = player.StartDate;
            var endTime = player.EndDate;

            // A finite EndDate marks a fixed playback range, and its end becomes the right edge.
            // With DateTime.MaxValue the edge follows MaxDisplayTime, or the clock when that is
            // not a DateTime, except that a paused player keeps the edge it already has.
            if (player.EndDate != DateTime.MaxValue)
            {
                _maxVisibleDate = endTime;
            }
            else
            {
                if (!_maxVisibleDate.HasValue ||
                    !player.IsPaused)
                {
                    var timeNow = _source.MaxDisplayTime as DateTime? ?? DateTime.Now;
                    // A default time gives no usable window, so nothing is aggregated or drawn.
                    if (timeNow == default)
                    {
                        return;
                    }

                    _maxVisibleDate = timeNow;
                }
            }

            // Shared with the pointer readout, which needs this value before it can label X
            // positions.
            model.MaxVisibleDate = _maxVisibleDate.Value;

            var maxDateMinusThreshold = _maxVisibleDate.Value;

            // A side counts as manual only if its mode is manual and both bounds are set;
            // otherwise it is auto-scaled below.
            bool manualScaleLeft = model.LeftScaleMode.IsScaleModeManual && model.LeftScaleMode.MaxValue != null && model.LeftScaleMode.MinValue != null;
            bool manualScaleRight = model.RightScaleMode.IsScaleModeManual && model.RightScaleMode.MaxValue != null && model.RightScaleMode.MinValue != null;

            // Process max and min values

            var agregatedValues = new List<AxisAgregatedData>(selectedGroup.Items.Count);
            // One accumulator per Y axis detail; items whose AxisNumber is not below this count
            // are left out of aggregation.
            for (int i = 0; i < selectedGroup.AxisYDetails.Count; i++)
            {
                agregatedValues.Add(new AxisAgregatedData());
            }

            for (int i = 0; i < selectedGroup.Items.Count; i++)
            {
                if (selectedGroup.Items[i].IsVisible && selectedGroup.Items[i].IsEnabled &&
                    selectedGroup.Items[i].AxisNumber < agregatedValues.Count)
                {
                    var data = agregatedValues[selectedGroup.Items[i].AxisNumber];
                    try
                    {
                        // The empty branch skips aggregation for axis 0 under a manual left scale,
                        // for axis 1 under a manual right scale, and for any axis number other
                        // than 0 and 1. Only the two sides' automatic scales collect values.
                        if( (selectedGroup.Items[i].AxisNumber == 0 && manualScaleLeft ) ||
                            (selectedGroup.Items[i].AxisNumber != 0 && (selectedGroup.Items[i].AxisNumber != 1 || manualScaleRight))
                            )
                        {

                        }
                        else
                        {
                            var isAllValuesInGroupNull = true;

                            foreach (var p in selectedGroup.Items[i])
                            {
                                if (p.Time < startTime || p.Time > endTime)
                                {
                                    continue;
                                }

                                // Age in seconds back from the right edge; a point counts when
                                // SecondsOffset <= age <= period + SecondsOffset. For example,
                                // with edge 12:00:00, offset 0 and a 60 s period, 11:59:30 (age
                                // 30) counts, but 11:58:50 (age 70) and any point after the edge
                                // do not.
                                var pointTimeDiff = maxDateMinusThreshold - p.Time;

                                var startTimeMinusDiff = pointTimeDiff.TotalSeconds;

                                if (startTimeMinusDiff < model.SecondsOffset)
                                {
                                    continue;
                                }

                                if (startTimeMinusDiff > model.SelectedPeriod.TotalSeconds + model.SecondsOffset)
                                {
                                    continue;
                                }

                                isAllValuesInGroupNull = false;

                                var p1 = p.Value;

                                if (selectedGroup.Items[i].Transformer != null)
                                {
                                    p1 = selectedGroup.Items[i].Transformer(p.Value);
                                }

                                if (double.IsNaN(data.Max) ||
                                        data.Max < p1)
                                {
                                    data.Max = p1;
                                }

                                if (double.IsNaN(data.Min) ||
                                        data.Min > p1)
                                {
                                    data.Min = p1;
                                }
                            }

                            // When no point falls inside the window, the series' last value sets
                            // the range instead; a default Time on that point skips it.
                            if (isAllValuesInGroupNull)
                            {
                                var latestPoint = selectedGroup.Items[i].LastOrDefault();
                                if (latestPoint.Time != default)
                                {
                                    var p1 = latestPoint.Value;

                                    if (selectedGroup.Items[i].Transformer != null)
                                    {
                                        p1 = selectedGroup.Items[i].Transformer(latestPoint.Value);
                                    }

                                    if (double.IsNaN(data.Max) ||
                                            data.Max < p1)
                                    {
                                        data.Max = p1;
                                    }

                                    if (double.IsNaN(data.Min) ||
                                            data.Min > p1)
                                    {
                                        data.Min = p1;
                                    }
                                }
                            }
                        }
                        
                    }
                    catch (Exception e )
                    {
                        Console.WriteLine(e);
                    }


                }
            }

            // calculate evenly distributed min max values

            for (int i = 0; i < agregatedValues.Count && i < selectedGroup.AxisYDetails.Count; i++)
            {
                // Fixed axes keep their bounds. The others get the aggregated range padded by 10%
                // of its span on each side, so 20..30 becomes 19..31.
                if (!selectedGroup.AxisYDetails[i].IsMinMaxFixed)
                {
                    // A flat range with a span under 0.001 is first widened by 0.001 each way so
                    // the padding is not zero. All values at 5 give 4.999..5.001, which then pads
                    // to 4.9988..5.0012.
                    if (Math.Abs(agregatedValues[i].Max - agregatedValues[i].Min) < 0.001)
                    {
                        agregatedValues[i].Max += 0.001;
                        agregatedValues[i].Min -= 0.001;
                    }

                    var threshold = 0.1 * Math.Abs(agregatedValues[i].Max - agregatedValues[i].Min);

                    // A bound is written only when it moves by more than 0.001. An axis with no
                    // aggregated data has NaN here, which fails every comparison, so its bound
                    // stays as it was.
                    if (double.IsNaN(selectedGroup.AxisYDetails[i].MaxValue) || Math.Abs(agregatedValues[i].Max + threshold - selectedGroup.AxisYDetails[i].MaxValue) > 0.001)
                    {
                        if (double.IsNaN(selectedGroup.AxisYDetails[i].MaxValue) || Math.Abs(selectedGroup.AxisYDetails[i].MaxValue - (agregatedValues[i].Max + threshold)) > 0.000000001)
                        {
                            selectedGroup.AxisYDetails[i].MaxValue = agregatedValues[i].Max + threshold;
                        }
                    }

                    if (double.IsNaN(selectedGroup.AxisYDetails[i].MinValue) || Math.Abs(agregatedValues[i].Min - threshold - selectedGroup.AxisYDetails[i].MinValue) > 0.001)
                    {
                        if (double.IsNaN(selectedGroup.AxisYDetails[i].MinValue) || Math.Abs(selectedGroup.AxisYDetails[i].MinValue - (agregatedValues[i].Min - threshold)) > 0.000000001)
                        {
                            selectedGroup.AxisYDetails[i].MinValue = agregatedValues[i].Min - threshold;
                        }
                    }


                }
            }


            // The plot area is the first Canvas inside the chart's content Canvas. Its origin is
            // mapped into chart coordinates so the clip rectangle covers exactly that area.
            var linePlotControl = (_source.Content as Canvas)?.Children.OfType<Canvas>().FirstOrDefault();

            var position = linePlotControl.TranslatePoint(new Point(0, 0), _source);

            // Clipping hides the parts of segments that reach past the plot edges, which the
            // margins below allow; the clip is popped after all lines are drawn.
            drawingContext.PushClip(new RectangleGeometry(new Rect(position.X, position.Y,
                    linePlotControl.ActualWidth,
                    linePlotControl.ActualHeight)));
            // Counts every item, drawn or not, so colour and thickness stay tied to the item's
            // position in the group.
            int numItem = 0;
            foreach (var line in selectedGroup.Items)
            {
                if (!line.IsVisible || !line.IsEnabled)
                {
                    numItem++;
                    continue;
                }

                try
                {
                    Point? previousPoint = default;

                    buffer.Clear();

                    buffer.AddRange(line);

                    var axisLines = new Pen(ChartColors.GetBrushByIndex(numItem), ChartColors.GetThicknessByIndex(numItem, selectedGroup.Items.Count));
                    axisLines.Freeze();


                    // Dotted pen for the extension after the last point; both pens are frozen
                    // because they are built for each line on every render.
                    var nonLiveLines = new Pen(ChartColors.GetBrushByIndex(numItem), ChartColors.GetThicknessByIndex(numItem, selectedGroup.Items.Count));
                    nonLiveLines.DashStyle = DashStyles.Dot;
                    nonLiveLines.Freeze();

                    foreach (var parameterTimePoint in buffer)
                    {
                        var value = parameterTimePoint.Value;

                        if (line.Transformer != null)
                        {
                            value = line.Transformer(parameterTimePoint.Value);
                        }

                        var pointTimeDiff = maxDateMinusThreshold - parameterTimePoint.Time;

                        var startTimeMinusDiff = pointTimeDiff.TotalSeconds;

                        // Points more than 10 s newer than the right edge, or more than 30 s older
                        // than the left edge, are not drawn. The older ones still leave their
                        // value at x = 0, so the first drawn segment enters from the left edge.
                        if (startTimeMinusDiff < model.SecondsOffset - 10)
                        {
                            continue;
                        }

                        if (startTimeMinusDiff > period.TotalSeconds + model.SecondsOffset + 30)
                        {
                            previousPoint = _source.ConvertToPixels(new Point(0, value), 0, line.AxisNumber);
                            continue;
                        }

                        // Converts age into seconds from the left edge. With a 60 s period and
                        // offset 0, age 15 maps to 45, age 60 to 0 and age 0 to 60.
                        startTimeMinusDiff = period.TotalSeconds - startTimeMinusDiff + model.SecondsOffset;

                        var firstPixel = _source.ConvertToPixels(new Point(startTimeMinusDiff,
                                                    value), 0, line.AxisNumber);

                        if (previousPoint == null)
                        {
                            previousPoint = firstPixel;
                            continue;
                        }

                        // A NaN value never becomes previousPoint, so a run of NaN samples is
                        // bridged by one segment from the last valid point to the next valid one.
                        if (!double.IsNaN(previousPoint.Value.Y))
                        {
                            // Step lines hold the previous value horizontally up to the new X,
                            // then move vertically to the new value.
                            if (line.IsStepLine)
                            {
                                drawingContext.DrawLine(axisLines, previousPoint.Value,
                                                        new Point(firstPixel.X, previousPoint.Value.Y));
                                drawingContext.DrawLine(axisLines, firstPixel,
                                                        new Point(firstPixel.X, previousPoint.Value.Y));
                            }
                            else
                            {
                                drawingContext.DrawLine(axisLines, previousPoint.Value,
                                                        firstPixel);
                            }
                        }

                        if (!double.IsNaN(firstPixel.Y))
                        {
                            previousPoint = firstPixel;
                        }
                    }

                    numItem++;

                    // Extends the last drawn value as a dotted horizontal line to the chart's
                    // right edge.
                    if (previousPoint != null)
                    {
                        var secondPixel = new Point(_source.ActualWidth, previousPoint.Value.Y);

                        drawingContext.DrawLine(nonLiveLines, previousPoint.Value,
                                                secondPixel);
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine(e);
                }


            }

            drawingContext.Pop();
        }


    }
}
