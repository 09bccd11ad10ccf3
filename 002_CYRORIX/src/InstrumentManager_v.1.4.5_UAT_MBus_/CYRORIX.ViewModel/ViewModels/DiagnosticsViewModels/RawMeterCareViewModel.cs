using System.Collections.ObjectModel;
using System.Linq;
using OxyPlot;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// Raw A-B and B-A meter-care signals of every path
    /// </summary>
    public class RawMeterCareViewModel : BasicViewModel
    {
        public ObservableCollection<DataPoint>[] PointsAb { get; } = Enumerable.Range(0, SignalMeterCareContainer.PathCount)
            .Select(x => new ObservableCollection<DataPoint>()).ToArray();

        public ObservableCollection<DataPoint>[] PointsBa { get; } = Enumerable.Range(0, SignalMeterCareContainer.PathCount)
            .Select(x => new ObservableCollection<DataPoint>()).ToArray();
    }
}
