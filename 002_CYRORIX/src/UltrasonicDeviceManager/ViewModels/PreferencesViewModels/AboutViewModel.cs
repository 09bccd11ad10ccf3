using System;
using System.Reflection;
using InstrumentManager.Core;

namespace CYRORIX.ViewModels.PreferencesViewModels
{
    public class AboutViewModel
    {
        public string Version { get; set; }
        public string CompanyName { get; set; }
        public string CopyrightYears { get; set; }
        public string Copyright { get; set; }
        public Uri Web { get; set; }

        public AboutViewModel()
        {
            CopyrightYears = $"2017 - {DateTime.Now.Year}";
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            CompanyName = string.IsNullOrEmpty(Config.Singlton.Company)
                ? Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCompanyAttribute>().Company
                : Config.Singlton.Company;
            Copyright = string.IsNullOrEmpty(Config.Singlton.Company)
            ? Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright
                    : Config.Singlton.Company;
            var web = Config.Singlton.Web;
            // A blank address leaves Web null, and so does a malformed one, because the exception
            // from the Uri constructor is swallowed.
            if (!string.IsNullOrWhiteSpace(web))
            {
                try
                {
                    Web = new Uri(web);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
