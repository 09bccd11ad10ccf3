using CYRORIX.ViewModels.MeterInformationViewModels;
using Xunit;

namespace InstrumentManager.Tests
{
    // The signal setup view models and the job's signal reading hold WPF types (dispatcher, DiagnosticSignalJob's
    // points), so these tests take the detection point setup's rules, which the job applies to every path.
    public class SignalSetupTests
    {
        [Fact]
        public void Detection_point_setup_refuses_settings_out_of_range()
        {
            var transducer = new TransducerTypeData { Name = "UIM-U2-25", Tw = 12 };

            // Null means the settings are accepted; every refusal comes back as a message.
            Assert.Null(DetectionPointSetupJob.CheckSettings(400, transducer, 15, 50, 1));
            Assert.Equal("Theoretical VoS value must be a positive value", DetectionPointSetupJob.CheckSettings(0, transducer, 15, 50, 1));
            Assert.Equal("Theoretical VoS value must be a positive value", DetectionPointSetupJob.CheckSettings(-340, transducer, 15, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, null, 15, 50, 1));
            // After the VoS and the transducer come an intercept range and a tolerance. A range
            // whose bounds are reversed or equal, or whose start is negative, is refused. So is a
            // tolerance of 0 or 100.
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 50, 15, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 50, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, -1, 50, 1));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 15, 50, 0));
            Assert.NotNull(DetectionPointSetupJob.CheckSettings(400, transducer, 15, 50, 100));
        }

        [Fact]
        public void Detection_point_setup_checks_a_path_against_values_worked_out_by_hand()
        {
            // path 1 of a UIM meter with Tw 12.5 us: length 0.1281 m, travel times A-B 315.8693 us and B-A 321.0426 us,
            // without Tw as Auto Tw takes them. Mean (315.8693 + 321.0426) / 2 = 318.45595 us, so VoS = 0.1281 m /
            // 318.45595 us = 402.253 m/s, 0.01 % from an AGA10 VoS of 402.3 m/s (Auto Tw: 0.1281 m / 402.3 m/s =
            // 318.419 us, new Tw 12.5 + 318.456 - 318.419 = 12.537 us). Tw taken off once more: 418.688 m/s, 4 % off.
            var vos = DetectionPointSetupJob.GetPathVos(0.1281, 315.8693, 321.0426);
            // Compared to 3 decimals.
            Assert.Equal(402.253, vos, 3);
            Assert.True(DetectionPointSetupJob.IsVosInTolerance(vos, 402.3, 1));
            // The tolerance is in percent. 402.3 is about 0.01 % off the path's VoS, while 420 is
            // (420 - 402.253) / 402.253 = 4.4 % off.
            Assert.False(DetectionPointSetupJob.IsVosInTolerance(vos, 420, 1));

            // detection point 182 less zoom start 150: intercept 32
            Assert.True(DetectionPointSetupJob.IsInterceptInRange(182 - 150, 15, 50));
            // 32 lies below a range starting at 35.
            Assert.False(DetectionPointSetupJob.IsInterceptInRange(182 - 150, 35, 50));

            // a travel time missing: no VoS, and so never within the tolerance
            var none = DetectionPointSetupJob.GetPathVos(0.1281, double.NaN, 321.0426);
            Assert.True(double.IsNaN(none));
            Assert.False(DetectionPointSetupJob.IsVosInTolerance(none, 402.3, 1));
            // A missing intercept is never in range, just as a missing VoS is never within
            // tolerance.
            Assert.False(DetectionPointSetupJob.IsInterceptInRange(double.NaN, 15, 50));
        }
    }
}
