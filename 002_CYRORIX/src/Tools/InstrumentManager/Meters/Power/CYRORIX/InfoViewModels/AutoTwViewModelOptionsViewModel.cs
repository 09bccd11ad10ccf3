/*
 * Options view model for the AutoTw test; it adds nothing to its base class.
 */
using InstrumentManager.UI.ViewModels.UimCare;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class AutoTwViewModelOptionsViewModel : UimCareTestOptionsViewModel
    {
        public AutoTwViewModelOptionsViewModel()
        {
        }
    }
}
