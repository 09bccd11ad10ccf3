/*
 * A named test that checks a MeterState and returns a UimCareResult.
 */
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.Core.Models.UimCareModels
{
	public interface IModelDiagnosticTest
	{
		string TestName { get; }
		UimCareResult Check( MeterState model );
	}
}
