using System;
using GalaSoft.MvvmLight.Command;

namespace CYRORIX.ViewModels.Commands
{
    /// <summary>
    /// Command whose failing action is logged instead of bringing the application down
    /// </summary>
    public class SafeRelayCommand : RelayCommand
    {
        public SafeRelayCommand(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        public override void Execute(object parameter)
        {
            try
            {
                base.Execute(parameter);
            }
            catch (Exception e)
            {
                OnFailed(e);
            }
        }

        protected virtual void OnFailed(Exception e)
        {
            Console.WriteLine(e);
        }
    }
}
