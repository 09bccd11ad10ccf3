using System.Linq;
using CYRORIX.ViewModels.MeterInformationViewModels;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Models.ParameterModels;
using Xunit;

namespace InstrumentManager.Tests
{
    // The signal setup view models and the job's signal reading hold WPF types (dispatcher, DiagnosticSignalJob's
    // points), so these tests take the detection point setup's rules, which the job applies to every path.
    public class SignalSetupTests
    {
        private static double Value(MeterState state, ushort modbusId, int index) =>
            state.TryGetParameter(modbusId).Values[index].Numeric;

        private static double Value(MeterState state, string name, int index) =>
            state.Parameter(name).Values[index].Numeric;

        [Fact]
        public void Detection_point_setup_refuses_settings_out_of_range()
        {
            var transducer = new TransducerTypeData { Name = "UIM-U2-25", Tw = 12 };

            Assert.Null(DetectionPointSetupJob.CheckSettings(400, transducer, 15, 50, 1));
            Assert.Equal("Theoretical VoS value must be a positive value", DetectionPointSetupJob.CheckSettings(0, transducer, 15, 50, 1));
            Assert.Equal("Theoretical VoS value must be a positive value", DetectionPointSetupJob.CheckSettings(-340, transducer, 15, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, null, 15, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 50, 15, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 50, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, -1, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 15, 50, 0));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 15, 50, 100));
        }

        [Fact]
        public void Detection_point_setup_checks_each_path_of_a_uim_meter()
        {
            // the travel times, detection points and zoom starts of a 4-path UIM 2.4.0 meter with Tw 12.5 us
            var state = TestData.Definition().FromDto();
            var tw = Value(state, ModbusGroups.FlowCell.Tw, 0);
            Assert.Equal(12.5, tw);

            for (var path = 0; path < 4; path++)
            {
                var vos = DetectionPointSetupJob.GetPathVos(Value(state, ModbusGroups.FlowCell.PathLength, path),
                    Value(state, ModbusGroups.SignalProc.DemodTAB, path), Value(state, ModbusGroups.SignalProc.DemodTBA, path), tw);
                Assert.InRange(vos, 402.0, 402.5);
                Assert.True(DetectionPointSetupJob.IsVosInTolerance(vos, 402.3, 1));
                Assert.False(DetectionPointSetupJob.IsVosInTolerance(vos, 420, 1));

                var intercept = Value(state, "DemodDtPtAB", path) - Value(state, "ZoomStartABRD", path);
                Assert.Equal(32, intercept);
                Assert.True(DetectionPointSetupJob.IsInterceptInRange(intercept, 15, 50));
                Assert.False(DetectionPointSetupJob.IsInterceptInRange(intercept, 35, 50));
            }

            // no travel time left after Tw: no VoS, and so never within the tolerance
            var none = DetectionPointSetupJob.GetPathVos(0.1281, 10, 10, 12.5);
            Assert.True(double.IsNaN(none));
            Assert.False(DetectionPointSetupJob.IsVosInTolerance(none, 402.3, 1));
            Assert.False(DetectionPointSetupJob.IsInterceptInRange(double.NaN, 15, 50));
        }
    }
}
