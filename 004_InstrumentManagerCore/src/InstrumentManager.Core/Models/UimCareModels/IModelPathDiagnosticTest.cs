/*
 * Like the meter-wide test, but checks a MeterState for one PathType and returns a UimCareResult.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.Core.Models.UimCareModels
{
	public interface IModelPathDiagnosticTest
	{
		string TestName { get; }
		UimCareResult Check( MeterState model, PathType path );
	}
}
