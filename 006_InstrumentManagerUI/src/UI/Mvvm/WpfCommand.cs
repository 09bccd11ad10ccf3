/*
 * Wraps a typed action and an optional predicate as a WPF ICommand. The explicit ICommand members
 * convert the untyped parameter to T and forward it to the public typed Execute and CanExecute,
 * which callers can also use directly. Bindings only re-query enablement when
 * RaseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace InstrumentManager.UI.Mvvm
{
    public class WpfCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public string CommandName { get; set; }

        private readonly Func<T, bool> _canExecute;
        public event EventHandler CanExecuteChanged;

        public bool ThrowExceptionIfExecutionFailed { get; set; }

        public WpfCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Conversion or action failures are written to the console and swallowed, unless
        /// ThrowExceptionIfExecutionFailed is set, in which case they are rethrown wrapped together
        /// with CommandName.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            try
            {
                // A parameter already of type T is cast directly; otherwise Convert.ChangeType
                // converts it, e.g. the string "5" becomes 5 when T is int.
                Execute(parameter is T ? (T)parameter : (T)Convert.ChangeType(parameter, typeof(T)));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                if (ThrowExceptionIfExecutionFailed)
                {
                    throw new Core.Exceptions.MeterCommandException("Failed to execute " + (CommandName ?? "command"),
                        e);
                }
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            try
            {
                // A parameter that cannot be converted to T makes the command report itself as
                // disabled instead of throwing.
                return CanExecute(parameter is T ? (T)parameter : (T)Convert.ChangeType(parameter, typeof(T)));
            }
            catch
            {
                return false;
            }
        }

        public void Execute(T value)
        {
            _execute(value);
        }

        public bool CanExecute(T value)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute(value);
        }

        public void RaseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
