/*
 * Code-behind for a settings view that holds one Aga10CalculatorViewModel and opens it in a modal
 * calculator window on a button click. It also carries a copy of the wheel-forwarding handler from
 * TimViewHelper.
 */
using System.Windows;
using System.Windows.Input;
using InstrumentManager.UI.ViewModels.Aga10ViewModels;

namespace InstrumentManager.UI.Views.UimCare
{
    /// <summary>
    /// Interaction logic for UimCareSettingsView.xaml
    /// </summary>
    public partial class UimCareSettingsView
    {
        private Aga10CalculatorViewModel aga10Calculator;

        public UimCareSettingsView()
        {
            InitializeComponent();

            // Created once per view, with null as its second argument. Every window opened below
            // shares this one instance, so entered values persist between openings.
            aga10Calculator = new Aga10CalculatorViewModel(Mvvm.WpfManager.DialogService, null);
        }

        private void OnBubblePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            // Same forwarding as in TimViewHelper: the event is re-raised on the parent and the
            // original is marked handled.
            if (!(((System.Windows.Controls.Control)sender).Parent is UIElement parent))
            {
                return;
            }

            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = sender
            };

            parent.RaiseEvent(eventArg);
            e.Handled = true;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click builds a new window and view; ShowDialog blocks until the window closes.
            new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Padding =  new Thickness(10),
                Title = "VoS Calculator",
                DataContext = aga10Calculator,
                Content = new Aga10CalculatorView()
            }.ShowDialog();
        }
    }
}
