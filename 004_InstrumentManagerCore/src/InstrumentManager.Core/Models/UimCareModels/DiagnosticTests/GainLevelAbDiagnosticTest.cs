/*
 * Gain level test bound to the AB gain DAC parameter. Reading, scaling and rules all come from
 * GainLevelDiagnosticTest.
 */
using InstrumentManager.Core.Contracts.Meters;
using static InstrumentManager.Core.Models.UimCareModels.DiagnosticTests.UimCareKeys;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class GainLevelAbDiagnosticTest: GainLevelDiagnosticTest
    {
        public GainLevelAbDiagnosticTest() : base(ModbusType.AgcDacValAB, GainLevel.GainAbTestName)
        {
        }
    }
}
