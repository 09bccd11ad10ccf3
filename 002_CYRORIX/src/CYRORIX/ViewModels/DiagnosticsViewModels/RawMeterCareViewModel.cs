using System.Collections.ObjectModel;
using OxyPlot;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// Raw A-B and B-A meter-care signals of every path (Ab.Selected / Ba.Selected: those of the selected path)
    /// </summary>
    public class RawMeterCareViewModel : BasicViewModel
    {
        public SignalMeterCareChannel Ab { get; } = new SignalMeterCareChannel();

        public SignalMeterCareChannel Ba { get; } = new SignalMeterCareChannel();

        /// <summary>
        /// These read through to Ab and Ba on every access, for bindings that expect the points on
        /// this view model.
        /// </summary>
        public ObservableCollection<DataPoint>[] PointsAb => Ab.Points;

        public ObservableCollection<DataPoint>[] PointsBa => Ba.Points;
    }
}
