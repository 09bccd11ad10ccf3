/*
 * Draws one line from the DataContext's DataPoint collection and mirrors that collection in its
 * own chart values. When the DataContext changes, the chart moves its CollectionChanged handler to
 * the new collection and reloads. Each later change either appends the new points or reloads
 * everything.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using OxyPlot;
using CYRORIX.Helpers;

namespace CYRORIX.Views.Common
{
    /// <summary>
    /// Line chart of the points of a meter-care signal (its DataContext, a collection of DataPoint): the line follows
    /// the points as they are cleared and read again
    /// </summary>
    public class SignalChart : CartesianChart
    {
        private readonly ChartValues<DataPoint> _values = new ChartValues<DataPoint>();
        private INotifyCollectionChanged _points;

        public SignalChart()
        {
            // The mapper plots each OxyPlot DataPoint by its X and Y; no point markers and no
            // smoothing are drawn.
            Series = new SeriesCollection(Mappers.Xy<DataPoint>().X(p => p.X).Y(p => p.Y))
            {
                new LineSeries
                {
                    Values = _values,
                    Stroke = ChartColors.GetBrushByIndex(0),
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0,
                    PointGeometry = null
                }
            };
            DataContextChanged += (s, e) =>
            {
                if (_points != null)
                    _points.CollectionChanged -= OnPointsChanged;
                _points = DataContext as INotifyCollectionChanged;
                if (_points != null)
                    _points.CollectionChanged += OnPointsChanged;
                // Called with null arguments to force a full reload; a DataContext that is not a
                // DataPoint sequence leaves the chart empty.
                OnPointsChanged(null, null);
            };
        }

        private void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only an Add at the current end is appended: with 10 values, new points at index 10
            // are appended, but an insert at index 3, a removal or a reset reloads all points.
            if (e?.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == _values.Count)
            {
                _values.AddRange(e.NewItems.Cast<DataPoint>());
                return;
            }
            _values.Clear();
            _values.AddRange(DataContext as IEnumerable<DataPoint> ?? Enumerable.Empty<DataPoint>());
        }
    }
}
