/*
 * Commands that catch exceptions thrown by their actions, write them to the console and show the
 * message in an error dialog from the IMvvmDialogService registered in SimpleIoc. The plain form
 * uses SafeRelayCommand's OnFailed hook, and the generic form wraps Execute in try/catch. The
 * async form runs the task inside an async void method, so exceptions raised after an await are
 * still caught.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.UI.Mvvm;
using CYRORIX.ViewModels.Commands;

namespace CYRORIX.Mvvm
{
    /// <summary>
    /// Command that shows the exception of its action as a message instead of letting it through
    /// </summary>
    public class SafeRelayCommandWithMessage : SafeRelayCommand
    {
        public SafeRelayCommandWithMessage(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        protected override void OnFailed(Exception e)
        {
            ShowError(e);
        }

        internal static void ShowError(Exception e)
        {
            Console.WriteLine(e);
            // The message box shows only e.Message; the full exception with its stack trace goes
            // to the console.
            SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowMessage(e.Message, "Error");
        }
    }

    public class SafeRelayCommandWithMessage<T> : RelayCommand<T>
    {
        public SafeRelayCommandWithMessage(Action<T> execute, Func<T, bool> canExecute = null)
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
                SafeRelayCommandWithMessage.ShowError(e);
            }
        }
    }

    public class SafeRelayCommandWithMessageAsync<T> : RelayCommand<T>
    {
        public SafeRelayCommandWithMessageAsync(Func<T, Task> execute, Func<T, bool> canExecute = null)
            : base(value => Run(execute, value), canExecute)
        {
        }

        /// <summary>
        /// Execute returns at the first incomplete await. This catch is the only place where the
        /// task's exception is observed.
        /// </summary>
        private static async void Run(Func<T, Task> execute, T value)
        {
            try
            {
                await execute(value);
            }
            catch (Exception e)
            {
                SafeRelayCommandWithMessage.ShowError(e);
            }
        }
    }
}
