/*
 * Draws a readout box next to the mouse over a time chart, listing the X value and one line per Y
 * axis. Each mouse move triggers a redraw. The render converts the pointer position to chart
 * values and paints the text on a translucent yellow box. Mouse enter and leave show and hide the
 * adorner, and the chart's IsVisible changes show or collapse it. The X label depends on the view
 * model's MaxVisibleDate, which the time-series rendering writes, so nothing is drawn until that
 * date has a value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using InstrumentManager.Contracts;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using CYRORIX.ViewModels.TimeSeries;


namespace CYRORIX.Views.Common
{
    public class PositionAdorner : Adorner 
    {
        private readonly ParameterCollectionTimeChart _source;

        public PositionAdorner(ParameterCollectionTimeChart adornedElement) : base(adornedElement)
        {
            _source = adornedElement;

            _source.IsVisibleChanged += SourceOnIsVisibleChanged;
            _source.MouseMove += SourceOnMouseMove;
            _source.MouseLeave += SourceOnMouseLeave;
            _source.MouseEnter += SourceOnMouseEnter;

            // Starts the adorner with the chart's own Visibility, so it is hidden whenever the
            // chart is hidden.
            SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(Visibility))
            { 
                Source = _source
            });
        }
        private void SourceOnMouseEnter(object sender, MouseEventArgs e)
        {
            Visibility = Visibility.Visible;
        }

        private void SourceOnMouseLeave(object sender, MouseEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void SourceOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // Makes OnRender run again so the readout follows the pointer.
            InvalidateVisual();
        }

        private void SourceOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var model = _source.DataContext as ParameterHistoryGroupCollectionViewModel;

            // Without a view model and at least one X and one Y axis, the pointer cannot be mapped
            // to chart values.
            if (model == null || _source?.AxisX == null || _source.AxisX.Count == 0 || _source.AxisY.Count == 0)
            {
                return;
            }
             
            var mousePositionPixels = Mouse.GetPosition(_source);
            // The pixel position relative to the chart is converted against the first X and first
            // Y axis.
            var point = _source.ConvertToChartValues(mousePositionPixels);

            var firstXAxis = _source.AxisX[0];
            var firstYAxis = _source.AxisY[0];

            // A pointer outside the first axes' visible range, for example over the axis labels,
            // draws nothing, and the X label cannot be built before MaxVisibleDate is set.
            if (!model.MaxVisibleDate.HasValue ||
                firstXAxis.Model == null || 
                firstYAxis.Model == null ||
                point.X < firstXAxis.ActualMinValue || point.Y < firstYAxis.ActualMinValue ||
                point.X > firstXAxis.ActualMaxValue || point.Y > firstYAxis.ActualMaxValue)
            {
                return;
            }

            // Formats the chart X coordinate using the visible end date, the seconds offset and
            // the period length in seconds.
            var xValue = ValueConverters.ReverseShiftedLabelFormatterValueConverter.GetLabel(point.X, model.MaxVisibleDate, model.SecondsOffset, model.SelectedPeriod.TotalSeconds);

            var yDescriptions = new List<string>();

            for (int numAxis = 0; numAxis < _source.AxisY.Count; numAxis++)
            {
                var yAxis = _source.AxisY[numAxis];

                var title = yAxis.Title;

                if (string.IsNullOrEmpty(yAxis.Title))
                {
                    // Untitled axes are named by their 1-based position when there are several, so
                    // the second of three is "Y2"; a single axis is just "Y".
                    title = _source.AxisY.Count > 1 ? $"Y{numAxis + 1}" : "Y";
                }

                // Converts the pointer again against this Y axis, with X axis 0, because each Y
                // axis has its own scale.
                var pointOnNumAxis = _source.ConvertToChartValues(mousePositionPixels, 0, numAxis);

                // If the formatter returns null, the value falls back to at most three decimals,
                // so 12.34567 becomes "12.346".
                var valueString = yAxis.LabelFormatter(pointOnNumAxis.Y) ?? pointOnNumAxis.Y.ToString("0.###");
                yDescriptions.Add(title + ":  " + valueString);
            }

            Typeface testTypeface = new Typeface(
                    System.Windows.Controls.TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue as System.Windows.Media.FontFamily,
                    FontStyles.Normal,
                    FontWeights.Normal,
                    FontStretches.Normal,
                    new System.Windows.Media.FontFamily("Arial"));

            var foreground = Brushes.Black;
            // Yellow at alpha 64 of 255, roughly a quarter opaque, frozen because a new brush is
            // created on every render.
            var background = new SolidColorBrush(Color.FromArgb(64,Colors.Yellow.R, Colors.Yellow.G, Colors.Yellow.B));
            background.Freeze();
            var fontSize = 12;
            var flowDirection = FlowDirection.LeftToRight;
            var cultureInfo = InstrumentManager.Contracts.Conventions.Formatting.UiCulture;

            var text = new System.Text.StringBuilder($"X:  {xValue}");
            foreach (var desc in yDescriptions)
            {
                text.AppendFormat("\n" + desc);
            }

            var formattedText = new FormattedText(text.ToString(),
                                            cultureInfo,
                                            flowDirection,
                                            testTypeface,
                                            fontSize, foreground)
            {
                
            };

            // The box is the text size plus 2 px of padding per side, placed 15 px right of and 15
            // px above the pointer. For example, 80x30 text at pointer (100,200) gives an 84x34
            // box at (115,185), with the text at (117,187).
            var whitespace = 2;
            var width = formattedText.Width + 2 * whitespace;
            var height = formattedText.Height + 2 * whitespace;

            var distanceFromMouse = 15;
            drawingContext.DrawRectangle(background,
                                            null,
                                            new Rect(new Point(mousePositionPixels.X + distanceFromMouse, mousePositionPixels.Y - distanceFromMouse), new Size(width, height)));
            drawingContext.DrawText(formattedText, new Point(mousePositionPixels.X + whitespace + distanceFromMouse, mousePositionPixels.Y + whitespace - distanceFromMouse));
        }
    }
}
