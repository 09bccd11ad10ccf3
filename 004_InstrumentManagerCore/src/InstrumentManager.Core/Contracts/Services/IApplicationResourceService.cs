/*
 * Opens streams for named reports and for application resources given by path.
 */
using System.IO;

namespace InstrumentManager.Core.Contracts.Services
{
	public interface IApplicationResourceService
	{
		Stream GetReportStream( string reportName );

		Stream GetApplicationResourceStream( string resourcePath );
	}
}
