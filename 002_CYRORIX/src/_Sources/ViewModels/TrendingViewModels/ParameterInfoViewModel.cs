using CYRORIX.Helper;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    /// <summary>A parameter of the meter's parameter definition file, as the trending navigation lists it</summary>
    public class ParameterInfoViewModel : BasicViewModel
    {
        public ParameterInfoViewModel(ParamManager.Parameter parameterDefinition)
        {
            ParameterDefinition = parameterDefinition;
        }

        public ParamManager.Parameter ParameterDefinition { get; }
    }
}
