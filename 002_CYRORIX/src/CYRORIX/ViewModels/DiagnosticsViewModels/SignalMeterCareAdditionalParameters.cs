/*
 * Holds the detection values read for one path in one direction as bindable properties, each
 * setter going through the base Set so bound views hear of the change.
 * SignalMeterCareAdditionalDataContainer creates one instance per path and exposes the one at its
 * selected index.
 */
namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// Detection data of one path and one direction (A-B or B-A) read with the meter-care signals
    /// </summary>
    public class SignalMeterCareAdditionalParameters : BasicViewModel
    {
        private string _zoomStartRd;
        private string _demodT;
        private string _snr;
        /// <summary>
        /// DetectionPoint and ZeroCross are kept as numbers rather than text, and stay null until a
        /// value is set; the other six keep the meter's text as given.
        /// </summary>
        private double? _detectionPoint;
        private double? _zeroCross;
        private string _interceptX;
        private string _envSlope;
        private string _pktSkip;

        public string ZoomStartRd
        {
            get => _zoomStartRd;
            set => Set(ref _zoomStartRd, value);
        }

        public string DemodT
        {
            get => _demodT;
            set => Set(ref _demodT, value);
        }

        public string Snr
        {
            get => _snr;
            set => Set(ref _snr, value);
        }

        public double? DetectionPoint
        {
            get => _detectionPoint;
            set => Set(ref _detectionPoint, value);
        }

        public double? ZeroCross
        {
            get => _zeroCross;
            set => Set(ref _zeroCross, value);
        }

        public string InterceptX
        {
            get => _interceptX;
            set => Set(ref _interceptX, value);
        }

        public string EnvSlope
        {
            get => _envSlope;
            set => Set(ref _envSlope, value);
        }

        public string PktSkip
        {
            get => _pktSkip;
            set => Set(ref _pktSkip, value);
        }
    }
}
