/*
 * Computes a sliding upper limit for the turbulence chart from the device's alarm settings before
 * each chart update. Velocity below the turbulence low-max setting selects the "Turbulence low
 * flow" alarm maximum; otherwise "Turbulence high flow" is used. For example, VogCor 0.5 with
 * TurbulenceLowMax 1.0 uses the low-flow alarm maximum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class TurbulenceViewModel : FourParametersViewModel
    {

        /// <summary>
        /// Device whose UimCare settings and model supply the limits; while it is null, no sliding
        /// maximum is computed.
        /// </summary>
        public MainDeviceViewModel Device { get; set; }


        public TurbulenceViewModel(IEnumerable<string> source) : base(source)
        {
        }

        protected override void RaiseCollectionChanged()
        {
            try
            {
                // Returning here still reaches the base call below, because return inside try
                // continues to the code after the try/catch block.
                if(Device == null) return;

                var turbulenceMax = Device.UimCare.TabContent.Settings.TurbulenceLowMax.Value;

                // Alert settings are found by exact display name; if either name is missing, the
                // null-conditional reads below produce null for that alert.
                var lowAlert = Device.UimCare.TabContent.Settings.Settings.FirstOrDefault(x => x.Name == "Turbulence low flow");
                var highAlert = Device.UimCare.TabContent.Settings.Settings.FirstOrDefault(x => x.Name == "Turbulence high flow");

                var vog = Device.Model.VogCor;

                // A NaN velocity gives no usable flow regime, so the sliding limit is removed.
                if (double.IsNaN(vog))
                {
                    SlidingMaxValue = null;
                }
                else
                {
                    var alarmMax = vog < turbulenceMax ? lowAlert?.Alarm.Max.Value : highAlert?.Alarm.Max.Value;
                    // A missing or NaN alarm maximum also clears the limit rather than passing NaN
                    // on to the chart.
                    SlidingMaxValue = alarmMax.HasValue && !double.IsNaN(alarmMax.Value) ? alarmMax : null;
                }
            }
            catch
            {
                // Any exception while reading the settings chain clears the limit, so the chart
                // still updates without it.
                SlidingMaxValue = null;
            }

            base.RaiseCollectionChanged();
        }
    }
}
