using System.Collections.Generic;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.UI.ViewModels.UimCare;
using UimCareModel = InstrumentManager.Core.Models.UimCare;

namespace CYRORIX.ViewModels
{
    /// <summary>
    /// The UIM Care tab of a device: the UIM Care screen over the device's meter state, with the reference cases
    /// and reports kept in the device's folder
    /// </summary>
    public class UimCareTabViewModel : BasicViewModel, IMeterTabIem
    {
        public UimCareTabViewModel(MainDeviceViewModel device)
        {
            Device = device;
            var model = new UimCareModel
            {
                SettingsCollection = new List<DiagnosticSettings> { DiagnosticSettings.CreateDefault() }
            };
            TabContent = new UimCareViewModel(device, model, device.DeviceInfo?.FileManager);
        }

        public MainDeviceViewModel Device { get; }

        public UimCareViewModel TabContent { get; }

        public string Title => "UIM Care";

        public bool IsVisible => true;

        public bool CanBeRemoved => false;

        public override void Cleanup()
        {
            TabContent.StopWatch();
            base.Cleanup();
        }
    }
}
