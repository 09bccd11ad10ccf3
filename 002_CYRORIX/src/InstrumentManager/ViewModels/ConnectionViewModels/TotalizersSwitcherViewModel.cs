/*
 * Exposes a pair of totalizers for display and switches that pair between the normal
 * forward/reverse totals and their alarm counterparts, based on IsAlert. It starts with the normal
 * pair, and every IsAlert assignment reassigns both Totalizer1 and Totalizer2.
 */
namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class TotalizersSwitcherViewModel : BasicViewModel
    {
        /// <summary>
        /// Source of the four totalizers; Totalizer1 and Totalizer2 always point into this object.
        /// </summary>
        private TotalizersViewModel _totalizers;
        public TotalizersViewModel Totalizers
        {
            get { return _totalizers; }
            set { Set(ref _totalizers, value); }
        }

        private bool _isAlert;
        private IntergalFractionParameterViewModel _totalizer1;
        private IntergalFractionParameterViewModel _totalizer2;

        public TotalizersSwitcherViewModel(TotalizersViewModel totalizers)
        {
            Totalizers = totalizers;
            // Starts on the normal forward and reverse totals, which matches IsAlert's initial
            // false.
            Totalizer1 = Totalizers.TotalFwd;
            Totalizer2 = Totalizers.TotalRev;
        }

        public IntergalFractionParameterViewModel Totalizer1
        {
            get => _totalizer1;
            set => Set(ref _totalizer1, value);
        }

        public IntergalFractionParameterViewModel Totalizer2
        {
            get => _totalizer2;
            set => Set(ref _totalizer2, value);
        }

        public bool IsAlert
        {
            get { return _isAlert; }
            set
            {
                // Both totalizers are reassigned after every set, even when the value is
                // unchanged; this is harmless because Set only raises a notification when a
                // reference actually changes.
                Set(ref _isAlert, value);
                if (_isAlert)
                {
                    Totalizer1 = Totalizers.TotalFwdAlrm;
                    Totalizer2 = Totalizers.TotalRevAlrm;
                }
                else
                {
                    Totalizer1 = Totalizers.TotalFwd;
                    Totalizer2 = Totalizers.TotalRev;
                }
            }
        }
    }
}
