/*
 * Simple view-model shapes for bar charts: a device model holding three private charts, a chart
 * with a name, a unit and observable values, and optional axis bounds.
 */
using System.Collections.ObjectModel;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.UimCareModels;

namespace InstrumentManager.UI.ViewModels
{
    public class DeviceViewModel
    {
        private BarChartViewModel VoG { get; }
        private BarChartViewModel VoS { get; }
        private BarChartViewModel Performance { get; }

        public DeviceViewModel()
        {
            
        }
    }

    public class BarChartViewModel
    {
        public string Name { get; set; }
        public string MesurementUnit { get; set; }

        /// <summary>
        /// Get-only, so bindings keep one collection whose change events update the chart.
        /// </summary>
        public ObservableCollection<double> Values { get; } = new ObservableCollection<double>();
    }

    public class BarChartSettingsViewModel
    {
        public double? MaxValue { get; set; }
        public double? MinValue { get; set; }
    }
}
