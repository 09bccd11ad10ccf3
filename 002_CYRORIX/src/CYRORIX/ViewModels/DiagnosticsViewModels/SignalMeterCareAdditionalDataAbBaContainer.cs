using System.Linq;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// Detection data of the A-B and B-A signals of every path
    /// </summary>
    public class SignalMeterCareAdditionalDataAbBaContainer
    {
        public SignalMeterCareAdditionalDataContainer Ab { get; } = new SignalMeterCareAdditionalDataContainer();

        public SignalMeterCareAdditionalDataContainer Ba { get; } = new SignalMeterCareAdditionalDataContainer();

        /// <summary>
        /// Both directions always select the same path.
        /// </summary>
        public void UpdateSelected(int index)
        {
            Ab.UpdateSelected(index);
            Ba.UpdateSelected(index);
        }
    }

    /// <summary>
    /// Detection data of one direction for every path, and the data of the selected path
    /// </summary>
    public class SignalMeterCareAdditionalDataContainer : BasicViewModel
    {
        private int _selectedIndex;

        /// <summary>
        /// One entry per path, indexed from 0 up to PathCount - 1.
        /// </summary>
        public SignalMeterCareAdditionalParameters[] Data { get; } = Enumerable.Range(0, SignalMeterCareContainer.PathCount)
            .Select(x => new SignalMeterCareAdditionalParameters()).ToArray();

        public SignalMeterCareAdditionalParameters this[int pathIndex] => Data[pathIndex];

        public int SelectedIndex => _selectedIndex;

        public SignalMeterCareAdditionalParameters Selected => Data[_selectedIndex];

        public void UpdateSelected(int index)
        {
            // An out-of-range index is ignored and the previous selection is kept, so Selected
            // never indexes outside Data.
            if (index < 0 || index >= Data.Length)
            {
                return;
            }

            // Selected is notified only when the index actually changes.
            if (Set(nameof(SelectedIndex), ref _selectedIndex, index))
            {
                RaisePropertyChanged(nameof(Selected));
            }
        }
    }
}
