using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Contracts;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CYRORIX.Mvvm;
using static InstrumentManager.UI.Mvvm.IMvvmDialogService;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class MeterInformationButton : MeterInformationValue
    {
        private ICommand _setterCommand;

        /// <summary>
        /// Created once on first use and always executable.
        /// </summary>
        public ICommand SetterCommand => _setterCommand ?? (_setterCommand = new SafeRelayCommandWithMessage(SetValue, () => true));

        public Func<Action, string, Task> SetValueAsync { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string ConfirmationMessage { get; set; }

        public int CommandValue { get; set; }

        public int DefaultValue { get; set; } 

        protected virtual void SetValue()
        {
            // Needs a bound source with an item at ValueIndex. Otherwise the user is notified and
            // nothing is written.
            if (Source == null || Source.Count <= ValueIndex)
            {
                var service = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
                service?.ShowNotification("Command failed. Please check connection");;
                return;
            }

            if (SetValueAsync != null)
            {
                // SetValueAsync receives Update and the confirmation text, and decides whether and
                // when Update runs.
                SetValueAsync(Update, ConfirmationMessage);
            }
            else
            {
                Update();
            }
        }

        private void Update()
        {
            // If Value already equals CommandValue, the Value setter writes nothing.
            Value = CommandValue;
        }

        

        protected async Task<bool> ShowMessage(string title, string message, string okText = null, string cancelText = null)
        {
            var dialogSettings = new MetroDialogSettings
            {
                AnimateShow = false,
                AnimateHide = false
            };
            if (okText != null)
            {
                dialogSettings.AffirmativeButtonText = okText;
            }
            if (cancelText != null)
            {
                dialogSettings.NegativeButtonText = cancelText;
            }

            // Any result other than Negative counts as confirmed.
            return await SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowMessageAsync(title, message, MessageDialogStyle.AffirmativeAndNegative, dialogSettings) != MessageDialogResult.Negative;
        }

        protected async Task<ProgressDialogController> GetProgress(string title, string message)
        {
            var dialogSettings = new MetroDialogSettings
            {
                AnimateShow = false,
                AnimateHide = false
            };

            return await SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowProgressAsync(title, message, false, dialogSettings);
        }

        /// <summary>
        /// Advances in steps of step milliseconds and returns the final count. With start 0, time
        /// 1000 and step 250, progress goes 250, 500, 750, 1000 and it returns 1000. A time of 1100
        /// ends at 1250. A time of zero or less returns startValue at once.
        /// </summary>
        protected async Task<int> Wait(ProgressDialogController progress, Action<int> onProgress, int startValue, int time, int step = 250)
        {
            var maxValue = startValue + time;
            while (startValue < maxValue)
            {
                await Task.Delay(step);
                startValue += step;

                progress.SetProgress(startValue);
                onProgress?.Invoke(startValue);
            }

            return startValue;
        }
    }
}
