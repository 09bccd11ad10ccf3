/*
 * A WPF user control that hosts the LiveCharts chart ThisChart and exposes bindable settings as
 * dependency properties. When the mouse moves over the chart, the pointer's vertical position is
 * converted into values on the first and second Y axes and shown in LeftAxisValue and
 * RightAxisValue. Leaving the chart clears those values unless the pointer is now over one of the
 * chart's adorners. A button click attaches the same mouse-move handler to the first adorner, so
 * the values keep updating while the pointer is over it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.UI;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using CYRORIX;

namespace CYRORIX.Views.Common
{
    /// <summary>
    /// Логика взаимодействия для ParameterHistoryGroupCollectionView.xaml
    /// </summary>
    public partial class ParameterHistoryGroupCollectionView : UserControl
    {
        /// <summary>
        /// Registered with a null default. The name given to Register must match the CLR wrapper's
        /// name so that XAML bindings resolve to this property.
        /// </summary>
        public static readonly DependencyProperty TooltipXProperty = DependencyProperty.Register(
            "TooltipX", typeof (string), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(default(string)));

        public string TooltipX
        {
            get { return (string) GetValue(TooltipXProperty); }
            set { SetValue(TooltipXProperty, value); }
        }

        public static readonly DependencyProperty TooltipYProperty = DependencyProperty.Register(
            "TooltipY", typeof (string), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(default(string)));

        public string TooltipY
        {
            get { return (string) GetValue(TooltipYProperty); }
            set { SetValue(TooltipYProperty, value); }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowPlayerProperty = DependencyProperty.Register(
            "ShowPlayer", typeof(bool), typeof(ParameterHistoryGroupCollectionView),
            new PropertyMetadata(false));

        public bool ShowPlayer
        {
            get { return (bool) GetValue(ShowPlayerProperty); }
            set { SetValue(ShowPlayerProperty, value); }
        }

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.Register(
            "IsDropTarget", typeof (bool), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(false));

        public bool IsDropTarget
        {
            get { return (bool) GetValue(IsDropTargetProperty); }
            set { SetValue(IsDropTargetProperty, value); }
        }

        /// <summary>
        /// The group selector starts collapsed, while the two axis-settings areas below start
        /// visible.
        /// </summary>
        public static readonly DependencyProperty GropSelectorVisibilityProperty = DependencyProperty.Register(
            "GropSelectorVisibility", typeof (Visibility), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(Visibility.Collapsed));

        public Visibility GropSelectorVisibility
        {
            get { return (Visibility) GetValue(GropSelectorVisibilityProperty); }
            set { SetValue(GropSelectorVisibilityProperty, value); }
        }

        public static readonly DependencyProperty LeftAxisSettingsVisibilityProperty = DependencyProperty.Register(
            "LeftAxisSettingsVisibility", typeof (Visibility), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility LeftAxisSettingsVisibility
        {
            get { return (Visibility) GetValue(LeftAxisSettingsVisibilityProperty); }
            set { SetValue(LeftAxisSettingsVisibilityProperty, value); }
        }

        public static readonly DependencyProperty RightAxisSettingsVisibilityProperty = DependencyProperty.Register(
            "RightAxisSettingsVisibility", typeof (Visibility), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility RightAxisSettingsVisibility
        {
            get { return (Visibility) GetValue(RightAxisSettingsVisibilityProperty); }
            set { SetValue(RightAxisSettingsVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so items have no context menu until one is supplied.
        /// </summary>
        public static readonly DependencyProperty ItemContextMenuProperty = DependencyProperty.Register(
            "ItemContextMenu", typeof (ContextMenu), typeof (ParameterHistoryGroupCollectionView),
            new PropertyMetadata(default(ContextMenu)));

        public ContextMenu ItemContextMenu
        {
            get { return (ContextMenu) GetValue(ItemContextMenuProperty); }
            set { SetValue(ItemContextMenuProperty, value); }
        }

        public ParameterHistoryGroupCollectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A context menu opens in its own popup outside the control's visual tree, so it does not
        /// inherit the control's DataContext. The control's DataContext is copied only when the
        /// menu has none, so a DataContext set on the menu explicitly is kept.
        /// </summary>
        private void MyContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu != null && menu.DataContext == null)
            {
                menu.DataContext = this.DataContext;
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {

            // Only the first adorner on ThisChart is used. It is redrawn, then subscribed to the
            // same mouse-move handler as the chart, so the axis values keep updating while the
            // pointer is over it.
            var layer = AdornerLayer.GetAdornerLayer(ThisChart);
            var adorner = layer.GetAdorners(ThisChart)?.FirstOrDefault();
            adorner?.InvalidateVisual();
            if (adorner != null)
                adorner.MouseMove += ThisChart_OnMouseMove;
        }

        private void ThisChart_OnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                
                var chart = ThisChart;
                // Coordinates cannot be mapped until the chart model and every X axis model exist,
                // so both values are cleared and the method stops.
                if (chart.Model == null || chart.AxisX == null ||
                    chart.AxisX.Any(x => x.Model == null))
                {
                    LeftAxisValue.Text = "";
                    RightAxisValue.Text = "";
                    return;
                }

                var position = e.GetPosition(chart);
                if (chart.AxisY.Count > 0)
                {
                    // When the first Y axis evaluates unit width, half a unit is subtracted before
                    // conversion. Example: with a unit width of 20 px the offset is 10, so a
                    // pointer at Y = 110 is converted as 100.
                    var toolTipYOffset = chart.AxisY[0].Model.EvaluatesUnitWidth
                        ? ChartFunctions.GetUnitWidth(AxisOrientation.Y, chart.Model, 0)/2
                        : 0;
                    var yValue = ChartFunctions.FromPlotArea(position.Y - toolTipYOffset, AxisOrientation.Y, chart.Model, 0);
                    // Six decimal places in the UI culture. For example, 1.5 becomes "1.500000",
                    // with that culture's decimal separator.
                    LeftAxisValue.Text = yValue.ToString("0.000000", Formatting.UiCulture);
                }

                // The right value is computed only when a second Y axis exists. Otherwise
                // RightAxisValue keeps whatever text it already had.
                if (chart.AxisY.Count > 1)
                {
                    var toolTipYOffset = chart.AxisY[1].Model.EvaluatesUnitWidth
                        ? ChartFunctions.GetUnitWidth(AxisOrientation.Y, chart.Model, 1)/2
                        : 0;
                    var yValue = ChartFunctions.FromPlotArea(position.Y - toolTipYOffset, AxisOrientation.Y, chart.Model, 1);
                    RightAxisValue.Text = yValue.ToString("0.000000", Formatting.UiCulture);
                }
            }
            catch (Exception ex)
            {
                // Any failure while mapping coordinates clears both values and writes the
                // exception to the console, so the error does not escape the input event handler.
                LeftAxisValue.Text = "";
                RightAxisValue.Text = "";
                Console.WriteLine(ex);
            }
        }

        private void ThisChart_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // The floating tip is closed. If the pointer has moved onto an adorner, isHover is
            // true and the values are kept, because the adorner's own MouseMove keeps updating
            // them. When there are no adorners, isHover is null and both values are cleared.
            floatingTip.IsOpen = false;
            var layer = AdornerLayer.GetAdornerLayer(ThisChart);
            var isHover = layer.GetAdorners(ThisChart)?.Any(a => a.IsMouseOver);
            if (isHover == true)
                return;
            LeftAxisValue.Text = "";
            RightAxisValue.Text = "";
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selector = sender as ComboBox;
            // When a non-empty source has lost its selection (index -1), the first item is
            // selected again. Setting SelectedIndex raises this event once more, but the index is
            // then 0, so the handler does not loop.
            if (selector?.ItemsSource != null && selector.SelectedIndex < 0 && selector.ItemsSource.Cast<object>().Any())
            {
                selector.SelectedIndex = 0;
            }
        }
    }
}
