using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using InstrumentManager.UI.Mvvm;

namespace CYRORIX.ViewModels.CustomDialogs
{
    /// <summary>
    /// Asks what to do when the connected meter is not the one stored for the device (other type or serial numbers).
    /// </summary>
    public class MismatchedConnectionViewModel : BasicViewModel, IMvvmCustomDialog
    {
        public enum ActionType
        {
            /// <summary>Close the connection.</summary>
            Cancel,
            /// <summary>Store the meter as a new device.</summary>
            NewDevice,
            /// <summary>Keep the device and take over the meter's type and serial numbers.</summary>
            UpdateDevice
        }

        private ICommand _selectActionCommand;

        public event Action<IMvvmCustomDialog> Closed;

        public string Message => "The connected device has another meter type or other serial numbers than the selected device.";

        /// <summary>
        /// The choice; Cancel until the user chooses.
        /// </summary>
        public ActionType SelectedAction { get; private set; } = ActionType.Cancel;

        /// <summary>
        /// Chooses the action given as parameter (an ActionType or its name) and closes the dialog.
        /// </summary>
        public ICommand SelectActionCommand => _selectActionCommand ?? (_selectActionCommand = new RelayCommand<object>(SelectAction));

        private void SelectAction(object action)
        {
            SelectedAction = action is ActionType type ? type : (ActionType)Enum.Parse(typeof(ActionType), action.ToString());
            Closed?.Invoke(this);
        }
    }
}
