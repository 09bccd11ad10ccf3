/*
 * Extension shortcuts over IMvvmDialogService that fill in fixed arguments: an affirmative-only
 * message, a progress dialog that cannot be cancelled, and a file load that requires an existing
 * file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;

namespace InstrumentManager.UI.Mvvm
{
    /// <summary>
    /// Shorter forms of the dialog service calls
    /// </summary>
    public static class DialogServiceExtensions
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this IMvvmDialogService service, string title, string message)
        {
            return service.ShowMessageAsync(title, message, MessageDialogStyle.Affirmative);
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this IMvvmDialogService service, string title, string message = "")
        {
            return service.ShowProgressAsync(title, message, false);
        }

        public static Task<string> LoadFromFileStreamAsync(this IMvvmDialogService service, Func<Stream, Task> loadAction, string customExtensions)
        {
            // createIfNotExists is false, so the file must already exist. In DialogService,
            // customExtensions also becomes the dialog's default extension and filter.
            return service.LoadFromFileStreamAsync(loadAction, false, defaultExt: customExtensions);
        }
    }
}
