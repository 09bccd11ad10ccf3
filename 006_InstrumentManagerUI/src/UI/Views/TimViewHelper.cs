/*
 * Declares two attached properties, Count (default 0) and IsVisible (default false). It also
 * exposes a mouse-wheel handler as a delegate property that can be attached to controls in code.
 */
using System.Windows;
using System.Windows.Input;

namespace InstrumentManager.UI.Views
{
    public class TimViewHelper : DependencyObject
    {
        public static void SetCount(DependencyObject element, int value)
        {
            element.SetValue(CountProperty, value);
        }

        public static int GetCount(DependencyObject element)
        {
            return (int) element.GetValue(CountProperty);
        }

        public static readonly DependencyProperty CountProperty =
            DependencyProperty.RegisterAttached("Count", typeof(int), typeof(TimViewHelper), new PropertyMetadata(0));


        public static void SetIsVisible(DependencyObject element, bool value)
        {
            element.SetValue(IsVisibleProperty, value);
        }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool) element.GetValue(IsVisibleProperty);
        }

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(TimViewHelper),
                new PropertyMetadata(false));

        /// <summary>
        /// Each read returns a delegate for the same static handler.
        /// </summary>
        public static MouseWheelEventHandler BubblePreviewMouseWheel => OnBubblePreviewMouseWheel;
        /// <summary>
        /// Re-raises an unhandled wheel event as MouseWheel on the sender's logical parent and
        /// marks the original handled, so the wheel input goes to the parent instead of the sender.
        /// </summary>
        private static void OnBubblePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            // The sender must be a Control. Without a UIElement parent, the event is left
            // unhandled and proceeds normally.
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
    }
}
