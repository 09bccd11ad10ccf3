/*
 * Runs the UIM Care diagnostics on states built from the UIM 2.4.0 definition, against a reference
 * case averaged from the meter's own history. Run expands each test into named checks, per path,
 * per device or per short/long path pair, and turns exceptions into Error results. NotPassed
 * reduces those results to readable lines. The tests then change single parameter values, leave
 * out the AGA10 speed of sound, mix flowcell types in the history, or fill the history past its
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using Xunit;

namespace InstrumentManager.Tests
{
    public class UimCareTests
    {
        /// <summary>
        /// Runs every UIM Care test on the state as the UIM Care screen lays them out (UimCareViewModel.CreateItems); a
        /// test that throws is an error, as UimCareItemViewModel.Update shows it.
        /// </summary>
        internal static Dictionary<string, UimCareResult> Run(UimCare care, MeterState state)
        {
            // Checks are stored as delegates so each one runs inside the try below. Dictionary.Add
            // throws if two checks get the same name.
            var checks = new Dictionary<string, Func<UimCareResult>>();
            foreach (var test in care.Tests)
            {
                // A path test gets one check per PathType value, such as "VoS ratio Path2". A test
                // that is also a device test gets a device check as well. The peak-skip test is
                // looked at only when it is not a device test.
                if (test is IModelPathDiagnosticTest pathTest)
                    foreach (var path in (PathType[])Enum.GetValues(typeof(PathType)))
                        checks.Add($"{test.TestName} {path}", () => pathTest.Check(state, path));
                if (test is IModelDiagnosticTest deviceTest)
                    checks.Add(deviceTest.TestName, () => deviceTest.Check(state));
                else if (test is PeakSkipTransitTimeDiagnosticTest skip)
                    foreach (var (shortPath, longPath) in new[] { (PathType.Path1, PathType.Path2), (PathType.Path1, PathType.Path3), (PathType.Path4, PathType.Path2), (PathType.Path4, PathType.Path3) })
                        checks.Add($"{test.TestName} {shortPath}/{longPath}", () => skip.Check(state, shortPath, longPath));
            }
            // ToDictionary invokes each delegate once, right away, in the order the checks were
            // added.
            return checks.ToDictionary(x => x.Key, x =>
            {
                try
                {
                    return x.Value();
                }
                catch (Exception e)
                {
                    return new UimCareResult(UimCareState.Error, new DiagnosticRuleContext(), e.Message);
                }
            });
        }

        /// <summary>
        /// Each line reads "Key: State Message", for example "VoS ratio Path2: Alarm
        /// VoS_ratio_alarm_max". The sequence is empty when every check passes.
        /// </summary>
        private static IEnumerable<string> NotPassed(UimCare care, MeterState state) =>
            Run(care, state).Where(r => r.Value.State != UimCareState.Passed).Select(r => $"{r.Key}: {r.Value.State} {r.Value.Message}");

        private static ReferenceCase FromHistory(MeterStateContainer meter) =>
            ReferenceCase.GetAverage(meter.History.Select(ReferenceCase.FromState).ToList());

        [Fact]
        public void MeterPassesAgainstItsReferenceAndAlarmsOnOnePathsVosDrift()
        {
            // the reference case is taken from the meter's history, as the UIM Care screen takes it
            var meter = new MeterStateContainer { Current = TestData.Definition().FromDto() };
            // Two equal saved states average back to the current state, so the unchanged meter is
            // expected to pass every check.
            meter.SaveCurrentStateToHistory();
            meter.SaveCurrentStateToHistory();
            var reference = FromHistory(meter);
            var settings = DiagnosticSettings.CreateDefault();
            // The chained assignment sets 402 on both the settings and the reference case.
            settings.VosAga10 = reference.VosAga10 = 402; // as the AGA10 calculator gives it for the gas
            settings.ForwardFlowReferenceValues.Values.Add(reference);
            var care = new UimCare { Settings = settings };
            Assert.Empty(NotPassed(care, meter.Current));

            // Raises path 2's raw VoS by 0.2%; a raw value of 400 would become 400.8. The test
            // expects only the Path2 VoS ratio check to alarm.
            meter.Current.Parameter("VOSRaw").Values[1].Numeric *= 1.002;
            Assert.Equal(new[] { "VoS ratio Path2: Alarm VoS_ratio_alarm_max" }, NotPassed(care, meter.Current));
        }

        [Fact]
        public void VogRatioAlarmsPastTheLimitOfItsOwnSide()
        {
            var meter = new MeterStateContainer { Current = TestData.Definition().FromDto() };
            meter.SaveCurrentStateToHistory();
            var reference = FromHistory(meter);
            var settings = DiagnosticSettings.CreateDefault();
            settings.VosAga10 = reference.VosAga10 = 402;
            settings.ForwardFlowReferenceValues.Values.Add(reference);
            // The min limit is wide and the max limit tight. A 2% rise on path 1 is past the max
            // but within the min, so the alarm must come from the max side.
            settings.Limits.VogRatioAlarmMin = 0.5;
            settings.Limits.VogRatioAlarmMax = 0.005;
            meter.Current.Parameter("VOGRaw").Values[0].Numeric *= 1.02;
            var result = Run(new UimCare { Settings = settings }, meter.Current)["VoG ratio Path1"];
            Assert.Equal((UimCareState.Alarm, "VoG_ratio_alarm_max"), (result.State, result.Message));
        }

        [Fact]
        public void VosWithoutItsAga10ValueRaisesNoAlarm()
        {
            // the default settings hold no AGA10 speed of sound until the calculator gives it
            var meter = new MeterStateContainer { Current = TestData.Definition().FromDto() };
            // The settings keep their default VosAga10 here, and the VoS check is expected to
            // report an Error with "Invalid value".
            meter.SaveCurrentStateToHistory();
            var reference = FromHistory(meter);
            reference.VosAga10 = 402;
            var settings = DiagnosticSettings.CreateDefault();
            settings.ForwardFlowReferenceValues.Values.Add(reference);
            var care = new UimCare { Settings = settings };
            var result = Run(care, meter.Current)["VoS"];
            Assert.Equal((UimCareState.Error, "Invalid value"), (result.State, result.Message));

            // a reference case taken before the value was set
            settings.VosAga10 = 402;
            // A reference case holding 0 while the settings hold 402 is expected to pass.
            reference.VosAga10 = 0;
            Assert.Equal(UimCareState.Passed, Run(care, meter.Current)["VoS"].State);
        }

        [Fact]
        public void ReferenceAverageKeepsOnlyThePathsOfTheSmallestFlowcell()
        {
            var meter = new MeterStateContainer { Current = TestData.Definition().FromDto() };
            meter.SaveCurrentStateToHistory();
            // The second saved state is Uim3. The average is expected to take that flowcell, keep
            // Path1's ratio and read 0 for Path4.
            meter.Current.Parameter("Type").Values[0].Numeric = (int)FlowcellType.Uim3;
            meter.SaveCurrentStateToHistory();
            var reference = FromHistory(meter);
            Assert.Equal(FlowcellType.Uim3, reference.FlowcellType);
            Assert.Equal(0.9212, reference.GetVogRatio(PathType.Path1));
            Assert.Equal(0, reference.GetVogRatio(PathType.Path4));

            meter.Current.Parameter("ProfileSymmetry").Values[0].Numeric = double.NaN;
            // The new container shares the same MeterState object, so its single history entry
            // carries the NaN ProfileSymmetry. Averaging it is expected to throw MeterException.
            var invalid = new MeterStateContainer { Current = meter.Current };
            invalid.SaveCurrentStateToHistory();
            Assert.Throws<MeterException>(() => FromHistory(invalid));
        }

        [Fact]
        public void HistoryDropsItsOldestHundredStatesPast200()
        {
            var state = TestData.Definition().FromDto();
            // RemoveRange keeps only the first group, so cloning the state 201 times stays cheap.
            state.ParameterGroups.RemoveRange(1, state.ParameterGroups.Count - 1); // each state is cloned: keep it small
            var meter = new MeterStateContainer { Current = state };
            for (var i = 0; i < 201; i++)
                meter.SaveCurrentStateToHistory();
            // After 201 saves only 101 states remain: reaching 201 drops the oldest 100.
            Assert.Equal(101, meter.History.Count);
        }
    }
}
