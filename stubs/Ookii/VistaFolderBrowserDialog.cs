// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog, which no registry serves: the folder dialog of WPF
// (Microsoft.Win32.OpenFolderDialog) under the Ookii name. Only the members the project calls.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; } = true;

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog { InitialDirectory = SelectedPath ?? "" };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }

            return result;
        }
    }
}
