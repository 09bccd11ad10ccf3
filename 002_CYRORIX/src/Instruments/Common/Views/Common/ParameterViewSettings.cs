using CYRORIX.ViewModels;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.Views.Common
{
    /// <summary>
    /// A value shown beside a bar of a bar chart, placed at the bar's top and height
    /// </summary>
    public class ParameterViewSettings : BasicViewModel
    {
        private double _top;
        private double _height;

        public ParameterViewModel Source { get; set; }

        public double Top
        {
            get => _top;
            set => Set(ref _top, value);
        }

        public double Height
        {
            get => _height;
            set => Set(ref _height, value);
        }
    }
}
