using InstrumentManager.Core.Utilities;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.SidePanelViewModels;

namespace CYRORIX.ViewModel
{
    /// <summary>
    /// View model of the main window: the side panel with its devices, and the parameter files used last
    /// </summary>
    public class MainViewModel : BasicViewModel
    {
        public SidePanelViewModel SidePanel { get; } = new SidePanelViewModel();

        public string LastSavedParameterFile { get; set; }

        public string LastLoadedParameterFile { get; set; }

        public string LastWrittenParameterFile { get; set; }

        public SelrevoFileManager.DeviceManager GetCurrentDeviceManager()
        {
            return SidePanel.SelectedMeterInfo?.FileManager;
        }

        public void DisconnectAndClose()
        {
            SidePanel.RealTimeDeviceViewModel?.DisconnectAndClose();
        }
    }
}
