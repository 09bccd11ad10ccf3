/*
 * Holds a visibility flag for a welcome view, which starts true. It drops to false whenever a
 * meter connection is toggled or parameters are loaded, and two bindable commands hide or show it
 * on demand.
 */
using System.Windows.Input;
using InstrumentManager.Core.Messages;
using CYRORIX.ViewModels.Commands;
using CYRORIX.ViewModels;

namespace CYRORIX.ViewModel
{
    public class WelcomeViewModel : BasicViewModel
    {
        private ICommand _hideCommand;
        private ICommand _showCommand;

        public ICommand HideComand
        {
            // The command is built on first access and cached, so bindings reuse the same
            // instance.
            get { return _hideCommand ?? (_hideCommand = new SafeRelayCommand(Hide)); }
        }

        public ICommand ShowComand { 
            get { return _showCommand ?? (_showCommand = new SafeRelayCommand(Show)); } 
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set { Set(ref _isVisible, value); }
        }

        private bool _isVisible = true;

        public WelcomeViewModel()
        {
            // Message content is ignored, and any such message hides the view; only ShowComand
            // makes it visible again.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MeterConnectionToggledMessage>(this, msg => Hide());
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoadParametersMessage>(this, msg => Hide());            
        }

        private void Hide()
        {
            IsVisible = false;
        }
        private void Show()
        {
            IsVisible = true;
        }
    }
}
