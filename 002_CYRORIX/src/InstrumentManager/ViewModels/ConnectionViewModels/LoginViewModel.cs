using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Messages;
using CYRORIX.AppSettings;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    /// <summary>
    /// Status bar item showing the current user access level
    /// </summary>
    public class LoginViewModel : BasicViewModel
    {
        public LoginViewModel()
        {
            Messenger.Default.Register<UserAccessLevelChangedMessage>(this, m => RaisePropertyChanged(nameof(UserName)));
        }

        public string UserName => AppConfig.Default.AccessSettings.Current?.Name;
    }
}
