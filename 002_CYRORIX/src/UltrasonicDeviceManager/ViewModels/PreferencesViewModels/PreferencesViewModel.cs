/*
 * Exposes the preferences menu commands and runs each dialog. The edit dialogs work on a clone of
 * the shared PreferencesModel from the IoC container. Only when the user confirms is the edited
 * section copied back into the live model and saved, so Cancel leaves the live model untouched.
 * The folder command saves the new device location at once and then offers to close the
 * application, because, as its message says, a restart is needed to apply it.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.PreferencesModels;
using MahApps.Metro.Controls.Dialogs;
using CYRORIX.ViewModels.Commands;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using Ookii.Dialogs.Wpf;
using FileManager = InstrumentManager.Core.Utilities.SelrevoFileManager;

namespace CYRORIX.ViewModels.PreferencesViewModels
{
    public class PreferencesViewModel
    {
        /// <summary>
        /// Both resolve from SimpleIoc on every access, so they return whatever instance is
        /// registered at that moment.
        /// </summary>
        private IMvvmDialogService DialogService => SimpleIoc.Default.GetInstance<IMvvmDialogService>();
        private PreferencesModel Preferences => SimpleIoc.Default.GetInstance<PreferencesModel>();
        private ICommand _showAboutDialogCommand;
        private ICommand _showEmailPreferencesDialogCommand;
        private ICommand _showGeneralPreferencesDialogCommand;
        private ICommand _selectFilesLocationDialogCommand;

        /// <summary>
        /// Each command is created on first read and then cached, so bindings keep getting the same
        /// instance.
        /// </summary>
        public ICommand ShowAboutDialogCommand => _showAboutDialogCommand ?? (_showAboutDialogCommand = new SafeRelayCommand(ShowAboutdDialog));

        public ICommand ShowEmailPreferencesDialogCommand
            => _showEmailPreferencesDialogCommand ?? (_showEmailPreferencesDialogCommand = new SafeRelayCommand(ShowUserPreferences));
        public ICommand ShowGeneralPreferencesDialogCommand
            => _showGeneralPreferencesDialogCommand ?? (_showGeneralPreferencesDialogCommand = new SafeRelayCommand(ShowGeneralPreferences));

        public ICommand SelectFilesLocationDialogCommand
            => _selectFilesLocationDialogCommand ?? (_selectFilesLocationDialogCommand = new SafeRelayCommand(SelectFilesLocation));

        private void ShowUserPreferences()
        {
            // Edits go to the clone, and replacing only User on the live model keeps its other
            // sections as they were.
            var preferences = CloningService.Clone(Preferences);
            var setting = new UserPreferencesViewModel
            {
                Model = preferences.User
            };
            var ok = DialogService.ShowCustomDialog(setting, 500, 500, "User preferences", "Save", "Cancel");
            if (!ok)
                return;
            Preferences.User = preferences.User;
            Preferences.Save();
        }

        private void ShowGeneralPreferences()
        {
            var preferences = CloningService.Clone(Preferences);
            var setting = new GeneralPreferencesViewModel() { Model = preferences.General };

            var ok = DialogService.ShowCustomDialog(setting, 620, 500, "General preferences", "Save", "Cancel");
            if (!ok)
                return;
            Preferences.General = preferences.General;
            Preferences.Save();
            // Runs after Save and copies the static MaxPeriod into the history view-model's static
            // limit.
            TimeSeries.ParameterHistoryViewModel.MaxHistoryPeriod = GeneralPreferencesModel.MaxPeriod;
        }

        private void ShowAboutdDialog()
        {
            DialogService.ShowCustomDialog(new AboutViewModel(), 400, 500, "About", "OK", "");
        }

        private void SelectFilesLocation()
        {
            var currentFolder = Preferences.DeviceLocations ?? FileManager.DefaultRoot;
            var dlg = new VistaFolderBrowserDialog
            {
                SelectedPath = currentFolder.TrimEnd('\\') + @"\",
                ShowNewFolderButton = true

            };

            if (dlg.ShowDialog() == true)
            {
                // Choosing the folder that is already in use saves nothing and skips the restart
                // prompt.
                if (dlg.SelectedPath == currentFolder)
                    return;
                Preferences.DeviceLocations = dlg.SelectedPath;
                Preferences.Save();

                var result = DialogService.ShowMessageAsync("Application restart is needed to apply this setting", "", MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings { AffirmativeButtonText = "Close application", NegativeButtonText = "Restart later" });

                // Only Affirmative ends the process, with exit code 0. "Restart later" just
                // dismisses the prompt, and the saved path takes effect at the next start.
                result.ContinueWith(t =>
                {
                    switch (t.Result)
                    {
                        case MessageDialogResult.Affirmative:
                            System.Environment.Exit(0);
                            break;
                    }

                });

            }
        }
    }
}
