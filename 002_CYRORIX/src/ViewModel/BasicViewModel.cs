/*
 * Shared base derived from MvvmLight's ViewModelBase; it adds only a public constructor.
 */
using GalaSoft.MvvmLight;

namespace CYRORIX.ViewModels;

public class BasicViewModel : ViewModelBase
{
    #region Construction

    public BasicViewModel() { }

    #endregion
}
