/*
 * Holds an RTF report string, set at construction, for display.
 */
namespace CYRORIX.ViewModels.Reports
{
    public class ReportViewModel
    {
        public string RtfReport { get; set; }

        public ReportViewModel(string rtfReport)
        {
            RtfReport = rtfReport;
        }
    }
}
