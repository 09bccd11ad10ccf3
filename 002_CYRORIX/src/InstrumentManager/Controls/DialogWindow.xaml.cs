/*
 * Shows any content in a modal, themed window with optional OK and Cancel buttons and reports
 * which button closed it. The static ShowDialog helper builds the window, maps the button captions
 * onto the dependency properties below, sizes it and blocks until it closes. The two click
 * handlers set the dialog result, which ShowDialog then turns into a plain bool. The constructor
 * copies the running application's theme onto the window so that it matches the rest of the
 * program.
 */
using System;
using System.Windows;
using CYRORIX.Extensions;
using MahApps.Metro;
using MahApps.Metro.Controls;

namespace CYRORIX
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : MetroWindow
    {
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register("DialogContent", typeof(object), typeof(DialogWindow), new PropertyMetadata(null));

        /// <summary>
        /// The default is visible, so a window created with new instead of through the static
        /// helper shows both buttons with the default captions registered below.
        /// </summary>
        public static readonly DependencyProperty OkVisibilityProperty = DependencyProperty.Register("OkVisibility", typeof(Visibility), typeof(DialogWindow), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty CancelVisibilityProperty = DependencyProperty.Register("CancelVisibility", typeof(Visibility), typeof(DialogWindow), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty OkContentProperty = DependencyProperty.Register("OkContent", typeof(object), typeof(DialogWindow), new PropertyMetadata("Ok"));

        public static readonly DependencyProperty CancelContentProperty = DependencyProperty.Register("CancelContent", typeof(object), typeof(DialogWindow), new PropertyMetadata("Cancel"));

        /// <summary>
        /// Returns true only when OK closed the dialog; Cancel, or closing the window any other
        /// way, gives false because GetValueOrDefault turns a null dialog result into false.
        /// </summary>
        public static bool ShowDialog(object content
                                      , string title = ""
                                      , string okText = "Ok"
                                      , string cancelText = "Cancel"
                                      , double width = 400
                                      , double height = 400)
        {
            var primaryScreen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // A requested size larger than the primary screen in either direction opens the window
            // maximized. For example, a width of 2000 on a 1920-wide screen maximizes it, and the
            // requested Width and Height still apply when the window is restored.
            var maximize = width > primaryScreen.Width || height > primaryScreen.Height;

            return new DialogWindow
                   {
                       DialogContent = content,
                       Title = title,
                       OkContent = okText,
                       CancelContent = cancelText,
                       OkVisibility = string.IsNullOrEmpty(okText) ? Visibility.Collapsed : Visibility.Visible,
                       CancelVisibility = string.IsNullOrEmpty(cancelText) ? Visibility.Collapsed : Visibility.Visible,
                       Width = width,
                       Height = height,
                       WindowState = maximize ? WindowState.Maximized : WindowState.Normal,
                       WindowStartupLocation = WindowStartupLocation.CenterScreen
                   }.ShowDialog().GetValueOrDefault();
        }

        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public Visibility OkVisibility
        {
            get { return (Visibility)GetValue(OkVisibilityProperty); }
            set { SetValue(OkVisibilityProperty, value); }
        }

        public Visibility CancelVisibility
        {
            get { return (Visibility)GetValue(CancelVisibilityProperty); }
            set { SetValue(CancelVisibilityProperty, value); }
        }

        public object OkContent
        {
            get { return GetValue(OkContentProperty); }
            set { SetValue(OkContentProperty, value); }
        }

        public object CancelContent
        {
            get { return GetValue(CancelContentProperty); }
            set { SetValue(CancelContentProperty, value); }
        }

        public DialogWindow()
        {
            this.InitializeComponent();
            Tuple<AppTheme, Accent> theme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
            // DetectAppStyle returns the theme first and the accent second, but ChangeAppStyle
            // takes the accent before the theme, which is why the items are passed in swapped
            // order.
            ThemeManager.ChangeAppStyle(this, theme.Item2, theme.Item1);
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.TrySetDialogResult(true);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.TrySetDialogResult(false);
        }
    }
}
