/*
 * Groups eight time series as settable properties, VoG1 to VoG4 and VoS1 to VoS4. None of them is
 * created here, so each stays null until a caller assigns it.
 */
using InstrumentManager.Core.Models.ManagerModels.ProfileModels;
using InstrumentManager.Localization;

namespace CYRORIX.ViewModels.DataHistoryViewModels
{
    public class TimeSeriesGroupViewModel : BasicViewModel
    {
		public ParameterTimeSeriesViewModel VoG1 { get; set; }

		public ParameterTimeSeriesViewModel VoG2 { get; set; }

		public ParameterTimeSeriesViewModel VoG3 { get; set; }

		public ParameterTimeSeriesViewModel VoG4 { get; set; }

		public ParameterTimeSeriesViewModel VoS1 { get; set; }

		public ParameterTimeSeriesViewModel VoS2 { get; set; }

		public ParameterTimeSeriesViewModel VoS3 { get; set; }

		public ParameterTimeSeriesViewModel VoS4 { get; set; }
    }
}
