/*
 * Shows a fixed-size splash window during startup and closes it on request. The shown instance is
 * kept in a static field, so ShowSplash and HideSplash can be called from anywhere, and the
 * constructor copies the application's theme onto the window.
 */
namespace CYRORIX
{
    using System;
    using System.Reflection;
    using System.Windows;
    using CYRORIX.Extensions;
    using MahApps.Metro;
    using MahApps.Metro.Controls;

    public partial class SplashWindow : Window
    {
        static Window _splashScreen;

        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public static void ShowSplash()
        {
            _splashScreen = new SplashWindow() { Width = 530, Height = 360 };
            _splashScreen.Show();
        }

        public static void HideSplash()
        {
            // Does nothing if ShowSplash was never called.
            _splashScreen?.Close();
        }

        public SplashWindow()
        {
            this.InitializeComponent();
            Tuple<AppTheme, Accent> theme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
            ThemeManager.ChangeAppStyle(this, theme.Item2, theme.Item1);
        }
    }
}
