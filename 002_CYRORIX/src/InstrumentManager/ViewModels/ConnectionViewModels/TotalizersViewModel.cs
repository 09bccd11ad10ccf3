/*
 * Groups four totalizer view models — forward, reverse, and the alarm versions of each — and
 * places them in Series in that order. Each totalizer is created without a source and named by its
 * CollectionName.
 */
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class TotalizersViewModel : ParameterCollectionSeriesViewModel
    {
        public IntergalFractionParameterViewModel TotalFwd { get; } = new IntergalFractionParameterViewModel(null) {CollectionName = "TotalFwd"};
        public IntergalFractionParameterViewModel TotalRev { get; } = new IntergalFractionParameterViewModel(null) {CollectionName = "TotalRev"};
        public IntergalFractionParameterViewModel TotalFwdAlrm { get; } = new IntergalFractionParameterViewModel(null) {CollectionName = "TotalFwdAlrm"};
        public IntergalFractionParameterViewModel TotalRevAlrm { get; } = new IntergalFractionParameterViewModel(null) {CollectionName = "TotalRevAlrm"};

        public TotalizersViewModel()
        {
            // Clears any series set up by the base class, so Series holds exactly these four
            // totalizers in this order.
            Series.Clear();
            Series.Add(TotalFwd);
            Series.Add(TotalRev);
            Series.Add(TotalFwdAlrm);
            Series.Add(TotalRevAlrm);
        }

    }
}
