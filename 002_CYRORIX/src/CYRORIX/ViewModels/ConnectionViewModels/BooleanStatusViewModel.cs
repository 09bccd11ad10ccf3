/*
 * These are small status holders for a connection view: a named on/off flag, a named wrapper
 * around a StatusDetailsViewModel whose Name defaults to "Device status", and a receive/transmit
 * pair of flags.
 */
using CYRORIX.ViewModels.StatusDetailsViewModels;


namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class BooleanStatusViewModel : BasicViewModel
    {
        private bool _status;
        private string _name;

        public bool Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        /// <summary>
        /// Unlike Status, this setter assigns the field directly and does not go through Set.
        /// </summary>
        public string Name { get => _name; set => _name = value; }
    }

    public class MeterStatusViewModel : BasicViewModel
    {
        private StatusDetailsViewModel _status;
        public StatusDetailsViewModel Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public string Name { get => _name; set => Set(ref _name, value); }
        private string _name = "Device status";
        public MeterStatusViewModel(StatusDetailsViewModel status)
        {
            Status = status;
        }
    }

    public class RxTxStatusViewModel: BasicViewModel
    {
        /// <summary>
        /// Both flags are created once and are get-only, so callers update RxStatus.Status and
        /// TxStatus.Status in place.
        /// </summary>
        public BooleanStatusViewModel RxStatus { get; } = new BooleanStatusViewModel();
        public BooleanStatusViewModel TxStatus { get; } = new BooleanStatusViewModel();
    }
}
