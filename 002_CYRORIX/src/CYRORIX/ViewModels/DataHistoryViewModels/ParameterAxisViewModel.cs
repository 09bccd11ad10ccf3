/*
 * Declares an empty axis view model that has only a parameterless constructor and holds no state
 * or behavior.
 */
using InstrumentManager.Core.Models.ManagerModels.DataModes;
using InstrumentManager.Core.Models.ManagerModels.ProfileModels;
using InstrumentManager.Localization;
using CYRORIX.ViewModels.ChartViewModels;

namespace CYRORIX.ViewModels.DataHistoryViewModels
{
    public class ParameterAxisViewModel 
    {
        public ParameterAxisViewModel()
        {
        }
    }
}
