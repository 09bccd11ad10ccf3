/*
 * Holds the data and marker style of one OxyPlot series: an observable list of DataPoint values
 * that notifies bound views of added and removed points. It also holds marker fill, size and
 * shape, which start as steel blue, 2 and a circle and are each written through Set.
 */
using System.Windows.Media;

using OxyPlot;

using System.Collections.ObjectModel;

namespace CYRORIX.ViewModels.ChartViewModels
{
    public class OxyPlotChartSeriesViewModel : BasicViewModel
    {
        private Color _markerFill = Colors.SteelBlue;
        private int _markerSize = 2;
        private MarkerType _markerType = MarkerType.Circle;

        public ObservableCollection<DataPoint> Items { get; } = new ObservableCollection<DataPoint>();

        public Color MarkerFill
        {
            get => _markerFill;
            set => Set(ref _markerFill, value);
        }

        public int MarkerSize
        {
            get => _markerSize;
            set => Set(ref _markerSize, value);
        }

        public MarkerType MarkerType
        {
            get => _markerType;
            set => Set(ref _markerType, value);
        }
    }
}
