/*
 * Draws a status timeline. A left column lists one row per overall meter status and one per
 * path/transducer status, and the area to its right shows a bar wherever that status was set
 * during the last Interval of the Source history. MeasureOverride runs UpdateFilters to choose the
 * rows, give each a fresh StatusContext and measure the widest and tallest title. A loop started
 * by CheckChanges wakes every RefreshTime and calls GetRects, which turns the history into bar
 * rectangles using the width, interval and source that OnRender last copied into plain fields.
 * When those bars differ from the ones on screen, the two rectangle lists swap and a repaint is
 * posted to the dispatcher captured at construction, after which DrawCharts paints titles, row
 * shading, a divider and the bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Logging;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.UI.Controls
{
    public class MeterStatusChart: FrameworkElement
    {
        #region Fields

        /// <summary>
        /// Space around each title. A row is the tallest title plus twice this, and the title
        /// column is the widest title plus twice this.
        /// </summary>
        private readonly double _padding = 10;
        /// <summary>
        /// Row definitions for overall meter statuses, built once in the static constructor.
        /// UpdateFilters picks the LPM list when the current source state reports IsLpm, and the
        /// other list otherwise.
        /// </summary>
        private static readonly List<MeterStatusMap> _lpmMeterStatusMap;
        private static readonly List<MeterStatusMap> _uimMeterStatusMap;
        /// <summary>
        /// Lowercase name of every path/transducer status, so TypeFilter can match path row names
        /// without regard to case.
        /// </summary>
        private static readonly Dictionary<PathTransducerStatus, string> _pathTransducerStatusMap = new Dictionary<PathTransducerStatus, string>();
        /// <summary>
        /// GetRects fills _buffer while DrawCharts paints _calculatedRects. When a new pass
        /// differs, the two lists trade places, so the list being painted is not the one being
        /// cleared and refilled.
        /// </summary>
        private List<Rect> _buffer = new List<Rect>();
        private List<Rect> _calculatedRects = new List<Rect>();
        /// <summary>
        /// Guards the isCalculated flag, so that only one redraw pass at a time gets to run
        /// GetRects.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Rows of the current layout, rebuilt on each UpdateFilters call. Overall rows are drawn
        /// first and path rows follow, and GetRects walks them in the same order so each bar lands
        /// in its title's row.
        /// </summary>
        private List<Pair<MeterStatusMap, StatusContext>> _overallFilter;
        private List<Pair<PathStatus, StatusContext>> _pathStatusFilter;
        /// <summary>
        /// Widest and tallest measured title. Both are NaN until the first UpdateFilters call sets
        /// them.
        /// </summary>
        private double _tileColumnWidth = double.NaN;
        private double _titleColumnHeight = double.NaN;
        /// <summary>
        /// Dispatcher of the creating thread; GetRects posts InvalidateVisual back through it.
        /// </summary>
        private readonly Dispatcher _uidispatcher;

        #endregion

        /// <summary>
        /// Starts the refresh loop at once and again on Loaded, because Unloaded cancels it. A
        /// control taken out of the tree and put back therefore resumes refreshing.
        /// </summary>
        public MeterStatusChart()
        {
            _uidispatcher = Dispatcher.CurrentDispatcher;
            CheckChanges();
            Loaded += (sender, args) => CheckChanges();
            Unloaded += (sender, args) => _token?.Cancel();
        }

        #region DependencyProperties

        /// <summary>
        /// Builds the row maps from every enum value. OverallStatusGood and StatusBad are left out
        /// of both overall maps, so they never become rows.
        /// </summary>
        static MeterStatusChart()
        {
            #region Map Initialization

            MeterStatus[] uimMeterStatusCodes =
                (MeterStatus[])Enum.GetValues(typeof(MeterStatus));

            _uimMeterStatusMap = new List<MeterStatusMap>(uimMeterStatusCodes.Length);

            foreach (MeterStatus code in uimMeterStatusCodes)
            {
                if ((code != MeterStatus.OverallStatusGood) &&
                    (code != MeterStatus.StatusBad))
                {
                    // Code keeps the enum's numeric value so GetRects can test it as a mask
                    // against each sample's MeterStatusCode. The "G" format supplies the name used
                    // as the row title.
                    var item = new MeterStatusChart.MeterStatusMap(
                        (uint)code, code.ToString("G"));
                    _uimMeterStatusMap.Add(item);
                }
            }

            LpmMeterStatus[] lpmMeterStatusCodes =
                (LpmMeterStatus[])Enum.GetValues(typeof(LpmMeterStatus));

            // The capacity is only a size hint; the list grows to hold every LPM value that passes
            // the check below.
            _lpmMeterStatusMap = new List<MeterStatusMap>(uimMeterStatusCodes.Length);

            foreach (LpmMeterStatus code in lpmMeterStatusCodes)
            {
                if ((code != LpmMeterStatus.OverallStatusGood) &&
                    (code != LpmMeterStatus.StatusBad))
                {
                    var item = new MeterStatusChart.MeterStatusMap(
                        (uint)code, code.ToString("G"));
                    _lpmMeterStatusMap.Add(item);
                }
            }

            // Every path/transducer status is named here, including StatusOk and StatusBad;
            // UpdateFilters removes those two before building rows.
            foreach (PathTransducerStatus code in (PathTransducerStatus[])Enum.GetValues(typeof(PathTransducerStatus)))
            {
                _pathTransducerStatusMap.Add(code, code.ToString().ToLowerInvariant());
            }

            #endregion
        }

        #region TypeFilterProperty

        /// <summary>
        /// Case-insensitive substring that narrows the overall rows, and the path rows generated
        /// when PathStatusFilter is null, by their names. Null or empty keeps every row.
        /// </summary>
        public string TypeFilter
        {
            get { return (string)GetValue(TypeFilterProperty); }
            set { SetValue(TypeFilterProperty, value); }
        }

        public static readonly DependencyProperty TypeFilterProperty =
            DependencyProperty.Register(
                "TypeFilter",
                typeof(string),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    null,
                    TypeFilterCoerceValueCallback));

        #endregion TypeFilterProperty

        #region PathFilterProperty

        /// <summary>
        /// Predicate on a row's path; null accepts every path. FilterPathStatus applies it both to
        /// generated rows and to PathStatusFilter entries.
        /// </summary>
        public Func<PathType, bool> PathFilter
        {
            get { return (Func<PathType, bool>)GetValue(PathFilterProperty); }
            set { SetValue(PathFilterProperty, value); }
        }

        public static readonly DependencyProperty PathFilterProperty =
            DependencyProperty.Register(
                "PathFilter",
                typeof(Func<PathType, bool>),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    null,
                    PathFilterCoerceValueCallback));

        #endregion PathFilterProperty

        #region DirectionFilterProperty

        /// <summary>
        /// Predicate on a row's transducer; null accepts every transducer. FilterPathStatus applies
        /// it together with PathFilter.
        /// </summary>
        public Func<TransducerType, bool> DirectionFilter
        {
            get { return (Func<TransducerType, bool>)GetValue(DirectionFilterProperty); }
            set { SetValue(DirectionFilterProperty, value); }
        }

        public static readonly DependencyProperty DirectionFilterProperty =
            DependencyProperty.Register(
                "DirectionFilter",
                typeof(Func<TransducerType, bool>),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    null,
                    DirectionFilterCoerceValueCallback));

        #endregion DirectionFilterProperty

        #region SourceProperty

        /// <summary>
        /// Meter state whose History feeds the bars and whose Current state sets the path count and
        /// the LPM choice. Its change callback does nothing; the metadata flags alone schedule a
        /// new measure and render, and OnRender then copies the value for GetRects.
        /// </summary>
        public MeterStateContainer Source
        {
            get { return (MeterStateContainer)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
            nameof(Source),
            typeof(MeterStateContainer),
            typeof(MeterStatusChart),
             new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    PropertyChangedCallback));
        #endregion SourceProperty

        #region RefreshTimeProperty

        /// <summary>
        /// Delay between redraw passes, one second by default. Changing it restarts the loop
        /// through RefreshTimeChangedCallback.
        /// </summary>
        public TimeSpan RefreshTime
        {
            get { return (TimeSpan)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        public static readonly DependencyProperty RefreshTimeProperty =
            DependencyProperty.Register(
                nameof(RefreshTime),
                typeof(TimeSpan),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    TimeSpan.FromSeconds(1),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    RefreshTimeChangedCallback));
        #endregion RefreshTimeProperty

        #region IntervalProperty

        /// <summary>
        /// Length of the time window shown, one minute by default; the window ends at the newest
        /// history entry's time. GetRects sees a new value only after OnRender has copied it into
        /// _interval.
        /// </summary>
        public TimeSpan Interval
        {
            get { return (TimeSpan)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(
                nameof(Interval),
                typeof(TimeSpan),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    TimeSpan.FromMinutes(1),
                    FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion IntervalProperty

        #region MeterStatusFilterProperty

        /// <summary>
        /// If the collection raises CollectionChanged, every change to it makes the chart
        /// re-measure and repaint.
        /// </summary>
        public ICollection<MeterStatus> MeterStatusFilter
        {
            get { return (ICollection<MeterStatus>)GetValue(MeterStatusFilterProperty); }
            set { SetValue(MeterStatusFilterProperty, value); }
        }

        public static readonly DependencyProperty MeterStatusFilterProperty =
            DependencyProperty.Register(
                nameof(MeterStatusFilter),
                typeof(ICollection<MeterStatus>),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    StatusCollectionChangedCallback));
        #endregion MeterStatusFilterProperty

        #region PathStatusFilterProperty

        /// <summary>
        /// When not null, its entries replace the generated path rows. They are still subject to
        /// PathFilter and DirectionFilter, but not to TypeFilter or to the flowcell path count.
        /// </summary>
        public ICollection<PathStatus> PathStatusFilter
        {
            get { return (ICollection<PathStatus>)GetValue(PathStatusFilterProperty); }
            set { SetValue(PathStatusFilterProperty, value); }
        }

        public static readonly DependencyProperty PathStatusFilterProperty =
            DependencyProperty.Register(
                nameof(PathStatusFilter),
                typeof(ICollection<PathStatus>),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    StatusCollectionChangedCallback));
        #endregion PathStatusFilterProperty

        #region IsLpmProperty

        public bool IsLpm
        {
            get { return (bool)GetValue(IsLpmProperty); }
            set { SetValue(IsLpmProperty, value); }
        }

        public static readonly DependencyProperty IsLpmProperty =
            DependencyProperty.Register(
                nameof(IsLpm),
                typeof(bool),
                typeof(MeterStatusChart),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    PropertyChangedCallback));
        #endregion IsLpmProperty

        #region Common logic

        /// <summary>
        /// Left empty: the AffectsMeasure and AffectsRender flags on Source and IsLpm already
        /// schedule layout and rendering.
        /// </summary>
        private static void PropertyChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Restarts the redraw loop so the new delay counts from now rather than after the wait
        /// already pending.
        /// </summary>
        private static void RefreshTimeChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var chart = (MeterStatusChart)dependencyObject;
            chart.CheckChanges();
        }

        /// <summary>
        /// The coerce callbacks on the three filter properties return the value unchanged. They
        /// only request a new measure pass, which reruns UpdateFilters with the new filter.
        /// </summary>
        private static object DirectionFilterCoerceValueCallback(
            DependencyObject source,
            object basevalue)
        {
            var chart = (MeterStatusChart)source;
            chart.InvalidateMeasure();
            return basevalue;
        }

        private static object TypeFilterCoerceValueCallback(
            DependencyObject source,
            object basevalue)
        {
            var chart = (MeterStatusChart)source;
            chart.InvalidateMeasure();
            return basevalue;
        }

        private static object PathFilterCoerceValueCallback(
            DependencyObject source,
            object basevalue)
        {
            var chart = (MeterStatusChart)source;
            chart.InvalidateMeasure();
            return basevalue;
        }

        private static void RenderPropertyChangedCallback(
            DependencyObject source,
            DependencyPropertyChangedEventArgs args)
        {
            var meters = (MeterStatusChart)source;
            meters.InvalidateMeasure();
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so a
        /// replaced collection no longer triggers redraws. A collection without change notification
        /// is simply not watched.
        /// </summary>
        private static void StatusCollectionChangedCallback(
            DependencyObject source,
            DependencyPropertyChangedEventArgs args)
        {
            var chart = (MeterStatusChart)source;
            if (args.OldValue is INotifyCollectionChanged changed)
            {
                changed.CollectionChanged -= chart.OnStatusCollectionChanged;
            }

            changed = args.NewValue as INotifyCollectionChanged;
            if (changed != null)
            {
                changed.CollectionChanged += chart.OnStatusCollectionChanged;
            }
        }

        /// <summary>
        /// Measure rebuilds the rows from the changed collection, and the repaint follows.
        /// </summary>
        private void OnStatusCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            InvalidateMeasure();
            InvalidateVisual();
        }

        #endregion Common logic
        #endregion DependencyProperties

        #region Drawning

        #region Tasks

        /// <summary>
        /// Cancels any running loop before starting another, so the previous loop ends at its next
        /// delay or loop check. The delay is read once here, so a later RefreshTime change needs
        /// another call.
        /// </summary>
        private void CheckChanges()
        {
            _token?.Cancel();
            _token = new CancellationTokenSource();

            TimeSpan delay = RefreshTime;
            CancellationToken token = _token.Token;
            _redrawTask = RedrawAsync(token, delay);
        }

        /// <summary>
        /// Each turn waits the delay and then runs GetRects, unless another pass holds the
        /// isCalculated flag, in which case this loop ends. Cancellation during the wait ends the
        /// task through Task.Delay's cancellation exception, which lies outside the try. Failures
        /// inside GetRects are swallowed, so one bad pass does not stop the loop.
        /// </summary>
        private async Task RedrawAsync(CancellationToken token, TimeSpan delay)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(delay, token);
                try
                {
                    // The check and the set happen under one lock, so two loops cannot both see
                    // the flag clear and proceed.
                    lock (_locker)
                    {
                        if (isCalculated) break;
                        isCalculated = true;
                    }

                    GetRects();
                }
                catch
                {
                    // nothing
                }
                finally
                {
                    // Cleared in finally, so a GetRects call that throws does not block later
                    // passes.
                    isCalculated = false;
                }
            }
        }

        #endregion Tasks

        /// <summary>
        /// Rows are rebuilt and measured first, so the requested size reflects the current filters
        /// and source. Height is one row for every overall and path row: with a 14-unit title
        /// height and padding 10 a row is 34, so five rows ask for 170. Width is the widest title
        /// plus 100 for the chart area.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            UpdateFilters();

            var height = (_titleColumnHeight + _padding * 2) * (
                _overallFilter
                    .Select(x => x.Value)
                    .Concat(
                        _pathStatusFilter
                            .Select(x => x.Value)
                        )
                    .Count()
                );

            return new Size(_tileColumnWidth + 100, height);
        }

        /// <summary>
        /// A null PathFilter or DirectionFilter accepts every value, so with neither set every row
        /// passes.
        /// </summary>
        private bool FilterPathStatus(Pair<PathStatus, StatusContext> kvp)
        {
            var pathFilter = PathFilter;
            var transducerFilter = DirectionFilter;

            return
                (pathFilter == null || pathFilter(kvp.Key.Path)) &&
                (transducerFilter == null || transducerFilter(kvp.Key.Transducer))
                ;
        }

        /// <summary>
        /// Copies Interval, ActualWidth and Source into plain fields so GetRects can work from them
        /// without reading dependency properties. The bars therefore use the values from the last
        /// render.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            _interval = Interval;
            _actualWidth = ActualWidth;
            _source = Source;
            try
            {
                // Clips to the control's bounds so shading and bars stay inside it; the matching
                // Pop is in finally. An exception while drawing is logged, and the frame stays
                // partly drawn.
                drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight)));
                DrawCharts(drawingContext);
            }
            catch (Exception ex)
            {
                MeterLoggerManager.Factory.Create(GetType()).Dubug(ex.Message);
            }
            finally
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Rebuilds both row lists with new StatusContext objects, then measures every title to
        /// size the title column and the row height. Because the contexts are new, per-row state
        /// from earlier passes is dropped and the titles must be measured again.
        /// </summary>
        private void UpdateFilters()
        {
            string typeFilter = TypeFilter?.ToLowerInvariant();

            // With no Source the path count is 0, so no path rows are generated; PathStatusFilter
            // entries still appear.
            int pathCount = Source?.Current.Flowcell.ToPathCount() ?? 0;

            List<MeterStatusMap> overallStatusMap = Source?.Current.IsLpm() == true ? _lpmMeterStatusMap : _uimMeterStatusMap;

            // A null or empty TypeFilter keeps every overall row. Otherwise only rows whose
            // lowercase name contains the lowercased filter remain.
            _overallFilter = (
                    !string.IsNullOrEmpty(typeFilter) ?
                        overallStatusMap
                            .Where(x => x.LowerName.Contains(typeFilter)) :
                        overallStatusMap
                    )
                .Select(x => new Pair<MeterStatusMap, StatusContext>(x, new StatusContext()))
                .ToList();

            // StatusOk and StatusBad never become generated path rows.
            PathTransducerStatus[] pathTransducerStatuses = (from code in (PathTransducerStatus[])Enum.GetValues(typeof(PathTransducerStatus))
                                                             where code != PathTransducerStatus.StatusOk && code != PathTransducerStatus.StatusBad
                                                             select code
                                                  ).ToArray();
            if (!string.IsNullOrEmpty(typeFilter))
            {
                pathTransducerStatuses =
                    (from code in pathTransducerStatuses
                     where _pathTransducerStatusMap.TryGetValue(code, out string name) && name.Contains(typeFilter)
                     select code
                    ).ToArray();
            }

            _pathStatusFilter = new List<Pair<PathStatus, StatusContext>>();

            if (PathStatusFilter != null)
            {
                _pathStatusFilter =
                    (from status in PathStatusFilter
                     select new Pair<PathStatus, StatusContext>(status, new StatusContext())
                     into kvp where FilterPathStatus(kvp)
                     select kvp).ToList();
            }
            else
            {
                // Without an explicit list, the candidate rows are every path below the path
                // count, times every transducer, times every remaining status. With two paths in
                // range, two transducer values and three statuses, that is 2 × 2 × 3 = 12
                // candidates before FilterPathStatus.
                foreach (PathType path in (PathType[])Enum.GetValues(typeof(PathType)))
                {
                    // Paths whose index is at or beyond the path count are skipped, so a flowcell
                    // with 2 paths keeps only indices 0 and 1.
                    if (path.ToIndex() >= pathCount) continue;

                    foreach (TransducerType transducer in (TransducerType[])Enum.GetValues(typeof(TransducerType)))
                    {
                        foreach (PathTransducerStatus status in pathTransducerStatuses)
                        {
                            Pair<PathStatus, StatusContext>
                                kvp = new Pair<PathStatus, StatusContext>(new PathStatus
                                { Path = path,
                                Transducer = transducer,
                                Status = status
                                }, new StatusContext());

                            if (FilterPathStatus(kvp))
                                _pathStatusFilter.Add(kvp);
                        }
                    }
                }
            }

            // Uses TextBlock's default font family, with Arial as the fallback family.
            var typeface = new Typeface(
                (FontFamily)TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue,
                FontStyles.Normal,
                FontWeights.Normal,
                FontStretches.Normal,
                new FontFamily("Arial")
                );

            var foreground = Brushes.Black;
            const int fontSize = _fontSize;
            FlowDirection flowDirection = FlowDirection.LeftToRight;
            var culture = Formatting.UiCulture;

            // Reset to zero so the maxima below are taken over the current rows only. With no rows
            // both stay zero, and the rows and title column shrink to their padding.
            _tileColumnWidth = 0;
            _titleColumnHeight = 0;
            foreach (Pair<MeterStatusMap, StatusContext> context in _overallFilter)
            {
                var text = new FormattedText(context.Key.Name, culture, flowDirection, typeface, fontSize, foreground);
                if (_tileColumnWidth < text.Width)
                {
                    _tileColumnWidth = text.Width;
                }

                if (_titleColumnHeight < text.Height)
                {
                    _titleColumnHeight = text.Height;
                }

                context.Value.Text = text;
                // Drops the bars on screen whenever there is at least one overall row, because
                // those rectangles were computed for the previous rows. GetRects fills them in
                // again on its next pass.
                _calculatedRects.Clear();
            }

            foreach (Pair<PathStatus, StatusContext> context in _pathStatusFilter)
            {
                PathStatus status = context.Key;
                // PathStatus.ToString supplies the title, with a 1-based path number.
                var text = new FormattedText(status.ToString(), culture, flowDirection, typeface, fontSize, foreground);
                if (_tileColumnWidth < text.Width)
                {
                    _tileColumnWidth = text.Width;
                }

                if (_titleColumnHeight < text.Height)
                {
                    _titleColumnHeight = text.Height;
                }

                context.Value.Text = text;
            }
        }

        /// <summary>
        /// Also sets the divider line width in DrawCharts.
        /// </summary>
        private const int _fontSize = 12;

        private double _actualWidth;
        private TimeSpan _interval;
        /// <summary>
        /// Set while a GetRects pass runs; read and set under _locker in RedrawAsync.
        /// </summary>
        private bool isCalculated;
        private Task _redrawTask;
        private MeterStateContainer _source;
        private CancellationTokenSource _token;

        /// <summary>
        /// Paints the title column with alternating shading, a vertical divider at the column edge,
        /// and then the last published bars, clipped to the area right of the divider.
        /// </summary>
        private void DrawCharts(DrawingContext drawingContext)
        {
            var width = ActualWidth;
            var height = ActualHeight;

            var oddBrush = new SolidColorBrush(Color.FromArgb(255, 0xee, 0xee, 0xee));
            oddBrush.Freeze();
            Brush positiveRectBrush =
                TryFindResource("AccentBaseColorBrush") as Brush ??
                Brushes.SteelBlue;

            var columnWidth = _tileColumnWidth + _padding * 2;
            var rowHeight = _titleColumnHeight + _padding * 2;
            var top = 0.0;
            var rowId = 0;

            foreach (StatusContext context in _overallFilter.Select(x => x.Value)
                .Concat(
                    _pathStatusFilter.Select(x => x.Value)))
            {
                // Resets the row's running state; GetRects also resets it before each row it
                // processes.
                context.LastDate = null;
                FormattedText text = context.Text;
                // Centers the title in its row. For a title exactly as tall as the tallest one,
                // textTop is top + padding, so the band starting at textTop - padding begins at
                // the row's top edge.
                var textTop = top + (rowHeight - text.Height) / 2;
                // Every second row, starting with the second, gets a light gray band across the
                // full width.
                if (rowId % 2 == 1)
                {
                    drawingContext.DrawRectangle(oddBrush, null,
                        new Rect(0, textTop - _padding, width, rowHeight));
                }

                drawingContext.DrawText(text, new Point(_padding, textTop));
                top += rowHeight;
                rowId++;
            }

            // _fontSize / 12 is integer division, which gives a 1-unit line at size 12.
            var borderPen = new Pen(Brushes.Gray, _fontSize / 12);
            drawingContext.DrawLine(borderPen, new Point(columnWidth, 0), new Point(columnWidth, height));

            // The second clip keeps bars right of the divider. A bar that starts before the
            // window, such as the one from the state preceding it, is cut at the divider.
            drawingContext.PushClip(new RectangleGeometry(new Rect(columnWidth, 0, width, ActualHeight)));
            foreach (Rect rect in _calculatedRects)
            {
                drawingContext.DrawRectangle(positiveRectBrush, null, rect);
            }

            drawingContext.Pop();
        }

        /// <summary>
        /// Called once per sample for one row, in history order. A bar covers the span from the
        /// previous sample to this one only when the status was set at the previous sample, so each
        /// state holds until the next sample. x is titleWidth plus the seconds since minDate times
        /// pixelsPerSecond: at 10 per second with titleWidth 150, samples 10 and 25 seconds after
        /// minDate give x 250 and 400, a bar 150 wide. y is the bar's bottom edge.
        /// </summary>
        private void ProcessRects(
            MeterState item, 
            StatusContext context, 
            List<Rect> rects,
            bool newStatus,
            double y,
            double titleWidth,
            double signalHeight,
            DateTime minDate,
            double pixelsPerSecond)
        {
            var date = item.StateTime.Value;

            if (context.LastDate != null)
            {
                double localTop = y;
                double localLastDist = (context.LastDate.Value - minDate).TotalSeconds * pixelsPerSecond;
                localLastDist += titleWidth;
                double localDist = (date - minDate).TotalSeconds * pixelsPerSecond;
                localDist += titleWidth;

                if (context.LastStatus)
                {
                    var localLeft = Math.Min(localLastDist, localDist);
                    var localWidth = Math.Abs(localLastDist - localDist);
                    var rect = new Rect(
                        new Point(localLeft, localTop - signalHeight),
                        new Size(localWidth, signalHeight));
                    Rect lastRect = rects.Count == 0 ?
                        Rect.Empty : rects[rects.Count - 1];
                    // A bar that starts where the previous one ends (within 0.01) on the same row
                    // is merged into it, so a run of set samples becomes one rectangle.
                    if (rects.Count == 0)
                    {
                        rects.Add(rect);
                    }
                    else if (Math.Abs(lastRect.Right - rect.Left) < 0.01 &&
                            Math.Abs(lastRect.Top - rect.Top) < 0.01)
                    {
                        rects[rects.Count - 1] = Rect.Union(lastRect, rect);
                    }
                    else
                    {
                        rects.Add(rect);
                    }
                }
            }

            // Recorded even when no bar is drawn, so a row's first sample only seeds the state.
            context.LastDate = item.StateTime;
            context.LastStatus = newStatus;
        }

        /// <summary>
        /// Builds the full bar list for the current rows into _buffer from the last rendered width,
        /// interval and source, and publishes it only if it differs from what is on screen. With no
        /// Source the buffer is cleared, nothing is published and the bars on screen stay as they
        /// are.
        /// </summary>
        private void GetRects()
        {
            var buffer = _buffer;
            buffer.Clear();

            var columnWidth = _tileColumnWidth + _padding * 2;
            var rowHeight = _titleColumnHeight + _padding * 2;

            var interval = _interval;
            var actualWidth = _actualWidth;
            if (_source == null)
            {
                return;
            }

            // The window ends at the newest history entry, or at midnight today when history is
            // empty or its last entry has no time.
            DateTime requestedTime =
                _source.History.LastOrDefault()?.StateTime ?? DateTime.Now.Date;

            MeterState before = null;
            DateTime minDate = requestedTime - interval;
            var forCompare =
                new List<MeterState>();
            // Collects the samples inside the window, in history order. Entries older than minDate
            // only update before, so the latest one preceding the window is prepended once and the
            // first bar starts from the state in effect when the window opens. An entry exactly at
            // minDate falls into neither branch, and the scan stops at the first entry later than
            // requestedTime.
            foreach (MeterState st in _source.History)
            {
                if (st.StateTime != null)
                {
                    if (st.StateTime.Value < minDate)
                    {
                        before = st;
                    }
                    else if (st.StateTime.Value > minDate)
                    {
                        if (forCompare.Count == 0 && before != null)
                        {
                            forCompare.Add(before);
                        }
                        forCompare.Add(st);
                    }

                    if (st.StateTime.Value > requestedTime)
                    {
                        break;
                    }
                }
            }

            // Horizontal scale: with a width of 750, a 150-unit title column and a 60 s interval,
            // 600 units cover 60 s, or 10 per second.
            var pixelsPerSecond = (actualWidth - columnWidth) / interval.TotalSeconds;
            // Bars take the middle third of each row: top is the bar's bottom edge, two thirds of
            // the way down the first row. With a 34-unit row, bars run from about 11.3 to 22.7.
            var signalHeight = rowHeight / 3;
            var top = rowHeight - rowHeight / 3;
            // Rows are walked in the order DrawCharts draws them, with top moving down one row
            // each time.
            foreach (Pair<MeterStatusMap, StatusContext> context in _overallFilter)
            {
                StatusContext localContext = context.Value;
                localContext.LastDate = null;

                foreach (MeterState item in forCompare)
                {
                    // The row's status counts as set when its code shares any bit with the
                    // sample's MeterStatusCode.
                    ProcessRects(item,
                        context.Value, buffer,
                        (item.MeterStatusCode & context.Key.Code) != 0,
                        top,
                        columnWidth,
                        signalHeight,
                        minDate,
                        pixelsPerSecond);
                }

                top += rowHeight;
            }

            foreach(Pair<PathStatus, StatusContext> context in  _pathStatusFilter)
            {
                StatusContext localContext = context.Value;
                localContext.LastDate = null;

                foreach (MeterState item in forCompare)
                {
                    // Each path row reads the status of its own path and transducer from the
                    // sample and tests it against the row's status bits.
                    PathTransducerStatus value = item.GetPathStatus(context.Key.Path, context.Key.Transducer);

                    ProcessRects(item,
                        context.Value, buffer,
                        ((int)value & (int)context.Key.Status) != 0,
                        top,
                        columnWidth,
                        signalHeight,
                        minDate,
                        pixelsPerSecond);
                }

                top += rowHeight;
            }

            // _buffer and buffer are the same list here. When the new bars differ, the lists swap
            // and a repaint is posted at Render priority to the creating thread; identical results
            // cause no repaint.
            if (!_buffer.SequenceEqual(_calculatedRects))
            {
                List<Rect> temp = _calculatedRects;
                _calculatedRects = buffer;
                _buffer = temp;
                _uidispatcher.BeginInvoke(
                    DispatcherPriority.Render, 
                    new Action(InvalidateVisual));
            }
        }

        #endregion

        /// <summary>
        /// One overall status row: the numeric code used as a bit mask, the display name, and a
        /// lowercase copy for TypeFilter matching.
        /// </summary>
        private class MeterStatusMap
        {
            public MeterStatusMap(uint code, string name)
            {
                Code = code;
                Name = name;
                LowerName = name.ToLowerInvariant();
            }
            public uint Code { get; }

            public string Name { get; }

            public string LowerName { get; }
        }

        /// <summary>
        /// Identifies a path row by path, transducer and status. ToString builds the title with the
        /// path index shown 1-based, so index 0 prints as P1.
        /// </summary>
        public struct PathStatus
        {
            public PathType Path { get; set; }
            public TransducerType Transducer { get; set; }
            public PathTransducerStatus Status { get; set; }

            public override string ToString()
            {
                return string.Format("P{0} {1} {2}",
                    Path.ToIndex() + 1,
                    Transducer,
                    Status);
            }
        }

        /// <summary>
        /// Immutable key/value holder; the key names a row and the value is that row's mutable
        /// StatusContext.
        /// </summary>
        private class Pair<TKey, TValue>
        {
            public Pair(TKey key, TValue value) =>
                (Key, Value) = (key, value);

            public TKey Key { get; }
            public TValue Value { get; }
        }

        /// <summary>
        /// Per-row state: the measured title, plus the time and status of the previous sample,
        /// which ProcessRects reads to decide whether to draw a bar up to the current sample.
        /// </summary>
        private class StatusContext
        {
            public FormattedText Text { get; set; }
            public DateTime? LastDate { get; set; }
            public bool LastStatus { get; set; }
        }
    }
}
