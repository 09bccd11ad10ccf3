namespace CYRORIX.ViewModels.ChartViewModels
{
    /// <summary>
    /// A Y axis of a history chart: its title, its side and its current and preset limits
    /// </summary>
    public class AxisDetails : BasicViewModel
    {
        private double _minValue;
        private double _maxValue;

        public AxisDetails(string title, bool isRightAxis, double minValue, double maxValue)
        {
            Title = title;
            IsRightAxis = isRightAxis;
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public string Title { get; set; }

        public bool IsRightAxis { get; set; }

        public double MinValue
        {
            get => IsMinMaxFixed ? PresetMinValue : _minValue;
            set => Set(ref _minValue, value);
        }

        public double MaxValue
        {
            get => IsMinMaxFixed ? PresetMaxValue : _maxValue;
            set => Set(ref _maxValue, value);
        }

        public double PresetMinValue { get; set; } = double.NaN;

        public double PresetMaxValue { get; set; } = double.NaN;

        /// <summary> The axis keeps its preset limits instead of following the values </summary>
        public bool IsMinMaxFixed { get; set; }
    }
}
