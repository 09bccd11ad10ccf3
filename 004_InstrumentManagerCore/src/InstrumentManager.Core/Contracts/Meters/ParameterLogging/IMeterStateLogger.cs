/*
 * Logs a MeterState asynchronously with cancellation. MeterLoggerState names three states:
 * Stopped, Paused and Started.
 */
using InstrumentManager.Core.Models.ParameterModels;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Core.Contracts.Meters.ParameterLogging
{
	public interface IMeterStateLogger
	{
		Task LogAsync( MeterState model, CancellationToken token );
	}

	public enum MeterLoggerState
	{
		Stopped,
		Paused,
		Started
	}
}
