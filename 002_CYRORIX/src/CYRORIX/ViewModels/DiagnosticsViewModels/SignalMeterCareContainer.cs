using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using OxyPlot;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// One meter-care signal type (Zoom, D, DD): its A-B and B-A points for every path
    /// </summary>
    public class SignalMeterCareContainer
    {
        /// <summary>
        /// Paths the meter-care signals are kept for
        /// </summary>
        public const int PathCount = 8;

        public string SignalName { get; set; }

        public SignalMeterCareChannel Ab { get; } = new SignalMeterCareChannel();

        public SignalMeterCareChannel Ba { get; } = new SignalMeterCareChannel();

        /// <summary>
        /// Returns the name so that a list showing the container directly displays the signal type.
        /// </summary>
        public override string ToString() => SignalName;
    }

    /// <summary>
    /// Points of one direction of a signal for every path; the points of the selected path follow the path selected
    /// in its detection data
    /// </summary>
    public class SignalMeterCareChannel : BasicViewModel
    {
        private SignalMeterCareAdditionalDataContainer _additional;
        private bool _isDetectionPointVisible;
        private bool _isZeroCrossVisible;

        /// <summary>
        /// Fixed at PathCount collections, one per path index 0 to 7. The property has no setter,
        /// so a binding to one path keeps the same collection.
        /// </summary>
        public ObservableCollection<DataPoint>[] Points { get; } = Enumerable.Range(0, SignalMeterCareContainer.PathCount)
            .Select(x => new ObservableCollection<DataPoint>()).ToArray();

        /// <summary>
        /// Falls back to path 0 while no detection data is attached. A SelectedIndex outside 0 to 7
        /// throws IndexOutOfRangeException.
        /// </summary>
        public ObservableCollection<DataPoint> Selected => Points[_additional?.SelectedIndex ?? 0];

        public SignalMeterCareAdditionalDataContainer Additional
        {
            get => _additional;
            set
            {
                // The handler moves from the old container to the new one, so a replaced container
                // no longer drives Selected.
                if (_additional != null)
                {
                    _additional.PropertyChanged -= OnAdditionalPropertyChanged;
                }

                Set(ref _additional, value);

                if (_additional != null)
                {
                    _additional.PropertyChanged += OnAdditionalPropertyChanged;
                }

                // Raised on every set, even when the same container is set again.
                RaisePropertyChanged(nameof(Selected));
            }
        }

        public bool IsDetectionPointVisible
        {
            get => _isDetectionPointVisible;
            set => Set(ref _isDetectionPointVisible, value);
        }

        public bool IsZeroCrossVisible
        {
            get => _isZeroCrossVisible;
            set => Set(ref _isZeroCrossVisible, value);
        }

        private void OnAdditionalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of SelectedIndex re-points Selected. Other detection data changes are
            // ignored here.
            if (e.PropertyName == nameof(SignalMeterCareAdditionalDataContainer.SelectedIndex))
            {
                RaisePropertyChanged(nameof(Selected));
            }
        }
    }
}
