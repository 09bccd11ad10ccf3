using System.Collections.ObjectModel;

namespace CYRORIX.ViewModels.Common
{
    /// <summary>
    /// A view model that shows the values of one parameter (the ValueList of its record).
    /// </summary>
    public interface IViewModelSource
    {
        ObservableCollection<string> Source { get; set; }
    }
}
