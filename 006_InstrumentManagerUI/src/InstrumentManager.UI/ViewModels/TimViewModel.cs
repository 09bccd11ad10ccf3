/*
 * View model exposing the currently selected meter through ITimModel.
 */
namespace InstrumentManager.UI.ViewModels
{
    using Core.Models;
    using Core.Models.UimCareModels;

    public class TimViewModel : ITimModel
    {
        public IDeviceModel SelectedMeter { get; set; }
    }
}
