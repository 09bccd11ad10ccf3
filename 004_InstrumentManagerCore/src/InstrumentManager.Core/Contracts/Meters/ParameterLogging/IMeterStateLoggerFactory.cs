/*
 * Asynchronously creates an IMeterStateLogger for logging meter states.
 */
using System.Threading.Tasks;

namespace InstrumentManager.Core.Contracts.Meters.ParameterLogging
{
	public interface IMeterStateLoggerFactory
	{
		Task<IMeterStateLogger> CreateParameterLogger();
	}
}
