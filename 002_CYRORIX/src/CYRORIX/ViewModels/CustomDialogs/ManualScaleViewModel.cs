using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.CustomDialogs
{
    /// <summary>
    /// Dialog content to enter the manual minimum and maximum of a chart's scale
    /// </summary>
    public class ManualScaleViewModel : BasicViewModel
    {
        public ManualScaleViewModel(DynamicParameterCollectionViewModel<string> chart)
        {
            Chart = chart;
        }

        /// <summary> Holds the edited ManualMaxValue and ManualMinValue </summary>
        public DynamicParameterCollectionViewModel<string> Chart { get; }
    }
}
