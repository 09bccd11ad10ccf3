/*
 * Wraps a UserPreferencesModel as the data context of the user preferences dialog.
 */
using InstrumentManager.Core.Models.PreferencesModels;

namespace CYRORIX.ViewModels.PreferencesViewModels
{
    public class UserPreferencesViewModel : BasicViewModel
    {
        public UserPreferencesModel Model { get; set; }
    }
}
