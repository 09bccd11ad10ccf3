/*
 * A dynamic parameter collection over string values that adds no behaviour to its base.
 */
using System.Collections.Generic;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class ProfileIndicationViewModel : DynamicParameterCollectionViewModel<string>
    {
        public ProfileIndicationViewModel(IEnumerable<string> source) 
            : base(source)
        {
        }
    }
}
