/*
 * Prepares the WPF application before any window opens. It records the UI dispatcher for later
 * cross-thread calls and applies the branding and Metro theme from the shared config. It then
 * loads the optional view configuration, resolves the locator, and shows the splash window.
 */
using System.IO;
using System.Windows;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro;

namespace CYRORIX
{
    public partial class App : Application
    {
        private const string AccentName = "CYRORIX";
        private const string ViewConfigFile = "AppViewConfig.xml";

        protected override void OnStartup(StartupEventArgs e)
        {
            DispatcherHelper.Initialize();
            WpfManager.UiDispatcher = DispatcherHelper.UIDispatcher;

            var config = Config.Singlton;
            CustomizationManagerHelper.Customize(config.MainColor, AccentName, config.AppTitle, config.Company, config.AppColors);
            // The accent is looked up by the same AccentName that was passed to Customize above.
            ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent(AccentName), ThemeManager.GetAppTheme("BaseLight"));

            // The file name is relative to the working directory, and a missing file passes null
            // instead of failing.
            AppViewConfig.Initialize(File.Exists(ViewConfigFile) ? XDocument.Load(ViewConfigFile) : null);

            // the locator registers the services the main window takes in its constructor
            FindResource("Locator");

            SplashWindow.ShowSplash();
            base.OnStartup(e);
        }
    }
}
