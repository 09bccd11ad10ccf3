/*
 * Gain level test bound to the BA gain DAC parameter. Reading, scaling and rules all come from
 * GainLevelDiagnosticTest.
 */
using InstrumentManager.Core.Contracts.Meters;
using static InstrumentManager.Core.Models.UimCareModels.DiagnosticTests.UimCareKeys;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class GainLevelBaDiagnosticTest : GainLevelDiagnosticTest
    {
        public GainLevelBaDiagnosticTest() : base(ModbusType.AgcDacValBA, GainLevel.GainBaTestName)
        {
        }
    }

}
