using System.Collections.Generic;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels.DiagnosticsViewModels;

namespace CYRORIX.ViewModel
{
    public partial class MainDeviceViewModel
    {
        private DiagnosticsViewModel _diagnostics;

        /// <summary>
        /// The Diagnostics tab: meter-care signals and meter status history, shown from the Service access level on
        /// </summary>
        public DiagnosticsViewModel Diagnostics =>
            _diagnostics ?? (_diagnostics = new DiagnosticsViewModel(ParamDataIDHash, State));

        partial void AddTabs(IList<IMeterTabIem> tabs)
        {
            // the diagnostics read the meter's status registers: a device without a parameter set has none
            if (State?.Current?.ParameterGroups == null)
            {
                return;
            }

            tabs.Add(Diagnostics);
        }
    }
}
