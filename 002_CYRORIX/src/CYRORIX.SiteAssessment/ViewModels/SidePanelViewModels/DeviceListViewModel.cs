/*
 * Wraps a device collection for display, copying it into a new list sorted by UniqueId, so later
 * changes to the source collection are not seen here. UseDeviceListView reads and writes the
 * preference when PreferencesModel is resolved, and otherwise uses a local field. Assigning null
 * stores false.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core;
using InstrumentManager.Core.Models.PreferencesModels;

namespace CYRORIX.ViewModels.SidePanelViewModels
{
    public class DeviceListViewModel
    {
        private readonly PreferencesModel _preferences;

        public ICollection<DeviceInfoViewModel> Devices { get; }
        public DeviceInfoViewModel SelectedDevice { get; set; }
        bool _useListView;
        public bool? UseDeviceListView 
        {
            get => _preferences?.General.UseDeviceListView ?? _useListView;
            set
            {
                _useListView = value.GetValueOrDefault();
                if (_preferences != null)
                    _preferences.General.UseDeviceListView = _useListView;
            }
        }
        public DeviceListViewModel(ICollection<DeviceInfoViewModel> devices)
        {

            Devices = devices.OrderBy(x => x.UniqueId).ToList();
            _preferences = SimpleIoc.Default.GetInstance<PreferencesModel>();
        }
    }
}
