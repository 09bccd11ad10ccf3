/*
 * Code-behind for the UimCare view. It reloads reference-case settings through the view model's
 * LoadSettingsCommand whenever IsSettingsSelected changes or the reference-cases tab gets a new
 * data context, and redraws on flow cell type change messages. It forwards mouse-wheel scrolling
 * from nested elements to an enclosing ScrollViewer and sets the view model's selected item from
 * clicked elements.
 */
namespace InstrumentManager.UI.Views.UimCare
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using ViewModels.UimCare;
    using Core.Contracts.Meters;
    using Core.Messages;
    using GalaSoft.MvvmLight.Messaging;
    using Mvvm;

    public partial class UimCareView : UserControl
    {
        public static readonly DependencyProperty IsSettingsSelectedProperty
            = DependencyProperty.Register(nameof(IsSettingsSelected),
                typeof(bool),
                typeof(UimCareView),
                new PropertyMetadata(
                    false,
                    IsSettingsSelectedPropertyChangedCallback));

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so both selecting and
        /// deselecting settings trigger a reload.
        /// </summary>
        private static void IsSettingsSelectedPropertyChangedCallback(DependencyObject src,
            DependencyPropertyChangedEventArgs e)
        {
            (src as UimCareView)?.ResetReferenceCases();
        }

        public bool IsSettingsSelected
        {
            get => (bool) GetValue(IsSettingsSelectedProperty);
            set => SetValue(IsSettingsSelectedProperty, value);
        }

        public UimCareView()
        {
            InitializeComponent();

            // The token limits delivery to messages sent for the flow cell type parameter.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this,
                ModbusGroups.FlowCell.Type,
                OnFlowCellTypeChanged);

            ReferenceCasesTab.DataContextChanged += (o, args) => ResetReferenceCases();
        }

        private void ResetReferenceCases()
        {
            (DataContext as UimCareViewModel)?.LoadSettingsCommand.Execute(null);
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage obj)
        {
            InvalidateVisual();
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled == false)
            {
                // Marking the original event handled stops the inner control from consuming the
                // wheel; a fresh bubbling MouseWheelEvent with the same delta is raised on the
                // direct parent so outer scrollers receive it.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent, Source = sender
                };
                (VisualTreeHelper.GetParent((DependencyObject) sender) as UIElement)?.RaiseEvent(eventArg);
            }
        }

        private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            object guard = sender;
            // Walks up the visual tree and forwards only when some ancestor is a ScrollViewer;
            // otherwise the event is left alone.
            while (guard != null)
            {
                guard = VisualTreeHelper.GetParent((DependencyObject) guard) as UIElement;
                if (guard is ScrollViewer)
                {
                    OnPreviewMouseWheel(sender, e);
                    break;
                }
            }
        }

        private void OnItemSelected(object sender, MouseButtonEventArgs e)
        {
            (DataContext as UimCareViewModel).SelectedItem = (sender as FrameworkElement)?.DataContext as UimCareItemViewModel;
        }

    }
}
