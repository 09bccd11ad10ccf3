using System;
using System.Collections.ObjectModel;
using System.Linq;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    /// <summary>
    /// The trends of one device (a connected meter or a loaded log): its parameters, by group, as navigation items
    /// whose histories are dropped onto the trending charts
    /// </summary>
    public class TrendingViewModel : BasicViewModel
    {
        private string _name;
        private DateTime? _maxDate;
        private bool _canBeRemoved;
        private TrendingNavigationViewModel _navigation;

        public TrendingViewModel(MainDeviceViewModel device)
        {
            Device = device;
        }

        public MainDeviceViewModel Device { get; }

        /// <summary>Built on first use, from the parameter definitions and values the device holds then</summary>
        public TrendingNavigationViewModel Navigation => _navigation ?? (_navigation = new TrendingNavigationViewModel(Device));

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        /// <summary>Time of the last logged row (null for a live device)</summary>
        public DateTime? MaxDate
        {
            get { return _maxDate; }
            set { Set(ref _maxDate, value); }
        }

        public bool CanBeRemoved
        {
            get { return _canBeRemoved; }
            set { Set(ref _canBeRemoved, value); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The navigation tree of a device's trends: a group item per parameter group of its definition file</summary>
    public class TrendingNavigationViewModel : BasicViewModel
    {
        public TrendingNavigationViewModel(MainDeviceViewModel device)
        {
            var groups = device?.ParamManager?.mParamContainer.ParameterGroups;
            if (groups == null)
                return;
            foreach (var group in groups)
            {
                Groups.Add(new TrendingNavigationGroupItem(group.Name, false,
                    group.Parameters.Select(p => new ParameterInfoViewModel(p)).ToArray()) { Source = device.Source });
            }
        }

        public ObservableCollection<TrendingNavigationGroupItem> Groups { get; } = new ObservableCollection<TrendingNavigationGroupItem>();
    }
}
