/*
 * Implements IMvvmDialogService for WPF. Plain messages use a MessageBox owned by Window when it
 * is set, while the async message and progress dialogs are MahApps dialogs shown on Window. Custom
 * content goes into a DialogWindow, either modal through its static ShowDialog or modeless through
 * Show. For files, a Win32 open or save dialog picks a path, this class opens or creates the file,
 * and it passes the stream to the caller's action, closing it afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;

namespace CYRORIX.Services
{
    /// <summary>
    /// Dialogs of the application: messages and progress over the main window, custom dialogs in a DialogWindow,
    /// files through the standard file dialogs
    /// </summary>
    public class DialogService : IMvvmDialogService
    {
        public MetroWindow Window { get; set; }

        public void ShowNotification(string message, string caption = "")
        {
            ShowMessage(message, caption);
        }

        public bool ShowMessage(string message, string caption = "")
        {
            // Returns whether the message box result was OK.
            return (Window == null
                       ? MessageBox.Show(message, caption)
                       : MessageBox.Show(Window, message, caption)) == MessageBoxResult.OK;
        }

        public string EnterTextDialog(string title = "", string message = "")
        {
            var text = new TextBox { Margin = new Thickness(10) };
            var content = new StackPanel();
            content.Children.Add(new TextBlock { Text = message, Margin = new Thickness(10, 10, 10, 0) });
            content.Children.Add(text);
            // Cancelling gives null, while confirming an empty box gives an empty string, so
            // callers can tell the two apart.
            return DialogWindow.ShowDialog(content, title, height: 180) ? text.Text : null;
        }

        public bool ShowCustomDialog(object model, double height = double.NaN, double width = double.NaN,
            string title = "", string okText = "Ok", string cancelText = "Cancel")
        {
            // DialogWindow.ShowDialog takes width before height, the reverse of this method's
            // parameter order.
            return DialogWindow.ShowDialog(model, title, okText, cancelText, width, height);
        }

        public Task<MessageDialogResult> ShowMessageAsync(string title, string message,
            MessageDialogStyle dialogStyle, MetroDialogSettings settings = null)
        {
            return Window.ShowMessageAsync(title, message, dialogStyle, settings);
        }

        public Task<ProgressDialogController> ShowProgressAsync(string title, string message,
            bool isCancellable, MetroDialogSettings settings = null)
        {
            return Window.ShowProgressAsync(title, message, isCancellable, settings);
        }

        public string SaveToFileStream(Action<Stream> saveAction, string fileName = null, string initialDirectory = null, string defaultExt = null)
        {
            // Passing true turns on OverwritePrompt, so choosing an existing file asks for
            // confirmation before File.Create truncates it.
            var path = ShowSaveToFileStreamDialog(fileName, initialDirectory, defaultExt, true);
            if (path == null)
            {
                return null;
            }

            // The using block closes the file even when saveAction throws. The exception still
            // reaches the caller, and the partly written file stays on disk.
            using (var stream = File.Create(path))
            {
                saveAction(stream);
            }

            return path;
        }

        public Stream CreateFileStream(string fileName = null, string initialDirectory = null, string defaultExt = null)
        {
            var path = ShowSaveToFileStreamDialog(fileName, initialDirectory, defaultExt, true);
            // The caller owns the returned stream and must dispose of it; null means the dialog
            // was cancelled.
            return path == null ? null : File.Create(path);
        }

        public string ShowSaveToFileStreamDialog(string fileName = null, string initialDirectory = null,
            string defaultExt = null, bool checkFileExists = false)
        {
            var dialog = new SaveFileDialog
            {
                FileName = fileName ?? "",
                InitialDirectory = initialDirectory ?? "",
                DefaultExt = defaultExt ?? "",
                Filter = Filter(defaultExt),
                OverwritePrompt = checkFileExists
            };
            return dialog.ShowDialog(Window) == true ? dialog.FileName : null;
        }

        public string LoadFromFileStream(Action<Stream, string> loadAction, bool createIfNotExists = true,
            string fileName = null, string initialDirectory = null, string defaultExt = null)
        {
            var path = ShowOpenFileDialog(createIfNotExists, fileName, initialDirectory, defaultExt);
            if (path == null)
            {
                return null;
            }

            // With createIfNotExists the dialog accepts names that do not exist, and OpenOrCreate
            // then makes an empty file, so loadAction can receive a zero-length stream.
            using (var stream = File.Open(path, createIfNotExists ? FileMode.OpenOrCreate : FileMode.Open))
            {
                loadAction(stream, path);
            }

            return path;
        }

        public async Task<string> LoadFromFileStreamAsync(Func<Stream, Task> loadAction, bool createIfNotExists = true,
            string fileName = null, string initialDirectory = null, string defaultExt = null)
        {
            var path = ShowOpenFileDialog(createIfNotExists, fileName, initialDirectory, defaultExt);
            if (path == null)
            {
                return null;
            }

            using (var stream = File.Open(path, createIfNotExists ? FileMode.OpenOrCreate : FileMode.Open))
            {
                // The stream stays open until the awaited load has finished, and the path is
                // returned only if it succeeded.
                await loadAction(stream);
            }

            return path;
        }

        public Stream OpenFile(bool createIfNotExists = true, string fileName = null,
            string initialDirectory = null, string defaultExt = null)
        {
            var path = ShowOpenFileDialog(createIfNotExists, fileName, initialDirectory, defaultExt);
            // As with CreateFileStream, the caller disposes of the stream, and null means the
            // dialog was cancelled.
            return path == null ? null : File.Open(path, createIfNotExists ? FileMode.OpenOrCreate : FileMode.Open);
        }

        public Task ShowCustomDialogAsync(object viewModel, string title)
        {
            // The window is modeless and this returns at once, so the task is complete before the
            // user closes the window.
            Show(viewModel, title, "Close");
            return Task.CompletedTask;
        }

        public Task<object> ShowCustomDialogAsync(IMvvmCustomDialog model, string title)
        {
            // An empty okText hides the OK button, so the window closes through the model's Closed
            // event or when the user closes it.
            var window = Show(model, title, "");
            // Dispatcher.Invoke lets Closed be raised from any thread. IsLoaded skips a window
            // that has already closed.
            model.Closed += dialog => window.Dispatcher.Invoke(() =>
            {
                if (window.IsLoaded)
                {
                    window.Close();
                }
            });
            // The task carries the model itself rather than a result, and it is already complete
            // when returned.
            return Task.FromResult<object>(model);
        }

        private DialogWindow Show(object content, string title, string okText)
        {
            // Cancel is always hidden; the window sizes to its content and opens centred on
            // Window.
            var window = new DialogWindow
            {
                DialogContent = content,
                Title = title,
                Owner = Window,
                OkContent = okText,
                OkVisibility = string.IsNullOrEmpty(okText) ? Visibility.Collapsed : Visibility.Visible,
                CancelVisibility = Visibility.Collapsed,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.Show();
            return window;
        }

        private string ShowOpenFileDialog(bool createIfNotExists, string fileName, string initialDirectory, string defaultExt)
        {
            var dialog = new OpenFileDialog
            {
                FileName = fileName ?? "",
                InitialDirectory = initialDirectory ?? "",
                DefaultExt = defaultExt ?? "",
                Filter = Filter(defaultExt),
                CheckFileExists = !createIfNotExists
            };
            return dialog.ShowDialog(Window) == true ? dialog.FileName : null;
        }

        private static string Filter(string defaultExt)
        {
            // For ".csv" this gives "*.csv|*.csv|All files|*.*", where the pattern also serves as
            // its display name. An extension without the dot, "csv", gives "*csv".
            return string.IsNullOrEmpty(defaultExt)
                ? "All files|*.*"
                : $"*{defaultExt}|*{defaultExt}|All files|*.*";
        }
    }
}
