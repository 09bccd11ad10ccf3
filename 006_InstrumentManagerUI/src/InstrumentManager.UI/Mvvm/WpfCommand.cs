/*
 * Parameterless ICommand over a synchronous or asynchronous action. Both forms run as a
 * Func<Task>; errors are written to the console and shown through the dialog service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace InstrumentManager.UI.Mvvm
{
    /// <summary>
    /// Команда без параметра над синхронным или асинхронным действием; ошибка выполнения показывается пользователю.
    /// </summary>
    public class WpfCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to RequerySuggested, so CanExecute is re-queried when WPF
            // suggests it, not when the predicate's inputs change.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public WpfCommand(Action execute, Func<bool> canExecute = null)
            : this(() =>
            {
                execute();
                return Task.CompletedTask;
            }, canExecute)
        {
        }

        public WpfCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// async void lets no exception reach a caller, so all are caught here; with no dialog
        /// service set, the error goes only to the console.
        /// </summary>
        public async void Execute(object parameter)
        {
            try
            {
                await _execute();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                WpfManager.DialogService?.ShowMessage(e.Message, "Error");
            }
        }
    }
}
