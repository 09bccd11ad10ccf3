/*
 * Follows whatever view model is set as its DataContext: on each DataContext change it
 * unsubscribes from the previous model, subscribes to the new one and rebuilds the axes. Model
 * changes flow one way into the chart: the pause state goes into Player, MaxDisplayTime into the
 * dependency property, and a new group or period triggers a full axis rebuild. Each Y axis is tied
 * to an AxisDetails by its position in the group's AxisYDetails list, so later changes to those
 * details only adjust that axis's limits. The drawing adorners are attached once the chart is
 * loaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LiveCharts.Wpf;
using CYRORIX.ViewModels.ChartViewModels;
using CYRORIX.ViewModels.TimeSeries;

namespace CYRORIX.Views.Common
{
    /// <summary>
    /// Start, end and pause of the time window a time chart shows (EndDate = DateTime.MaxValue: live)
    /// </summary>
    public class TimeChartPlayer
    {
        public DateTime StartDate { get; set; } = DateTime.MinValue;

        public DateTime EndDate { get; set; } = DateTime.MaxValue;

        /// <summary>
        /// Mirrored from the model's IsPaused in ModelOnPropertyChanged.
        /// </summary>
        public bool IsPaused { get; set; }
    }

    /// <summary>
    /// Chart of the parameter histories of a ParameterHistoryGroupCollectionViewModel (its DataContext): it keeps
    /// one X axis over the selected period and one Y axis per axis of the selected group; the lines and the
    /// position tooltip are drawn by its adorners (TimeSeriesAdorner, PositionAdorner)
    /// </summary>
    public class ParameterCollectionTimeChart : CartesianChart
    {
        /// <summary>
        /// Typed as object with a null default so it can hold either a DateTime or nothing;
        /// ModelOnPropertyChanged overwrites it whenever the model's value changes.
        /// </summary>
        public static readonly DependencyProperty MaxDisplayTimeProperty = DependencyProperty.Register(
            nameof(MaxDisplayTime), typeof(object), typeof(ParameterCollectionTimeChart), new PropertyMetadata(null));

        /// <summary>
        /// Added into the chart's own Content canvas and kept at the chart's full size by the
        /// SizeChanged handler.
        /// </summary>
        private readonly Canvas _plotArea = new Canvas();
        /// <summary>
        /// Kept so the handler can be detached from the old model; otherwise a replaced model would
        /// keep driving this chart.
        /// </summary>
        private ParameterHistoryGroupCollectionViewModel _model;

        public ParameterCollectionTimeChart()
        {
            ((Canvas)Content).Children.Add(_plotArea);
            SizeChanged += (s, e) =>
            {
                _plotArea.Width = ActualWidth;
                _plotArea.Height = ActualHeight;
            };
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
        }

        /// <summary> Latest time shown at the right edge (a DateTime; null: now) </summary>
        public object MaxDisplayTime
        {
            get => GetValue(MaxDisplayTimeProperty);
            set => SetValue(MaxDisplayTimeProperty, value);
        }

        /// <summary>
        /// Only IsPaused is written by this class; StartDate and EndDate keep their defaults here.
        /// </summary>
        public TimeChartPlayer Player { get; } = new TimeChartPlayer();

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            // The layer is null when no adorner decorator is above the chart; GetAdorners returns
            // non-null once adorners exist, so a repeated Loaded adds no duplicates.
            if (layer == null || layer.GetAdorners(this) != null)
                return;
            layer.Add(new TimeSeriesAdorner(this));
            layer.Add(new PositionAdorner(this));
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_model != null)
                _model.PropertyChanged -= ModelOnPropertyChanged;
            _model = DataContext as ParameterHistoryGroupCollectionViewModel;
            if (_model != null)
                _model.PropertyChanged += ModelOnPropertyChanged;
            // Also runs when the new DataContext is not a
            // ParameterHistoryGroupCollectionViewModel, which leaves the chart with no axes.
            UpdateAxes();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ParameterHistoryGroupCollectionViewModel.IsPaused):
                    Player.IsPaused = _model.IsPaused;
                    break;
                case nameof(ParameterHistoryGroupCollectionViewModel.MaxDisplayTime):
                    MaxDisplayTime = _model.MaxDisplayTime;
                    break;
                case nameof(ParameterHistoryGroupCollectionViewModel.SelectedGroup):
                case nameof(ParameterHistoryGroupCollectionViewModel.SelectedPeriod):
                    UpdateAxes();
                    break;
            }
        }

        private void UpdateAxes()
        {
            // Clearing before the group check means no selected group gives an empty chart rather
            // than stale axes.
            AxisX.Clear();
            AxisY.Clear();
            var group = _model?.SelectedGroup;
            if (group == null)
                return;

            var x = new Axis();
            // The X axis counts seconds across the selected period, e.g. a 10‑minute period gives
            // 600; Math.Max keeps the upper end at 1 or more, so a zero period gives 1, not 0.
            x.MaxValue = Math.Max(1, _model.SelectedPeriod.TotalSeconds);
            AxisX.Add(x);

            foreach (var details in group.AxisYDetails)
            {
                AxisY.Add(new Axis { Title = details.Title, LabelFormatter = v => v.ToString("0.###") });
                // Detaching first keeps a single subscription per details object when UpdateAxes
                // runs again for the same group.
                details.PropertyChanged -= AxisDetailsOnPropertyChanged;
                details.PropertyChanged += AxisDetailsOnPropertyChanged;
                UpdateLimits(details);
            }
        }

        private void AxisDetailsOnPropertyChanged(object sender, PropertyChangedEventArgs e) => UpdateLimits((AxisDetails)sender);

        /// <summary> The Y axis of the selected group's axis details follows their limits (current or preset) </summary>
        private void UpdateLimits(AxisDetails details)
        {
            // The axis index equals the details' index in the selected group's list, because
            // UpdateAxes adds the axes in that order; details outside the current group give -1
            // and are ignored.
            var index = _model?.SelectedGroup?.AxisYDetails.IndexOf(details) ?? -1;
            if (index < 0 || index >= AxisY.Count)
                return;
            var y = AxisY[index];
            // NaN means no limit, so the axis keeps its current value.
            if (!double.IsNaN(details.MinValue))
                y.MinValue = details.MinValue;
            // The maximum is applied only above the axis minimum: min 10 with max 5 leaves
            // MaxValue unchanged, while a NaN minimum makes the comparison false, so the maximum
            // is applied.
            if (!double.IsNaN(details.MaxValue) && !(details.MaxValue <= y.MinValue))
                y.MaxValue = details.MaxValue;
        }
    }
}
