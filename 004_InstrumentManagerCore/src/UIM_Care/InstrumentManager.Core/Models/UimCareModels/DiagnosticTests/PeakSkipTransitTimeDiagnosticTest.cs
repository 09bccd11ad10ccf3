/*
 * Checks the relative transit-time offset between a short path and a long path against alarm
 * limits. Check builds a rule context for the given meter state. GetValue reads the path lengths
 * and raw VoS of both paths from that state, logs them and returns the offset, which Check stores
 * in the context. CheckRules then evaluates the two alarm conditions against the stored value.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using System;
using System.Collections.Generic;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class PeakSkipTransitTimeDiagnosticTest : BaseDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.RelativeTimingAlarmMax;

        public override double AlarmMin => Settings.Limits.RelativeTimingAlarmMin;

        /// <summary>
        /// The minimum rule fires when the value drops below the negated AlarmMin, so AlarmMin acts
        /// as a positive magnitude; with AlarmMin 2 and AlarmMax 3, values from -2 to 3 match
        /// neither rule.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("relative_timing_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < -ctx.Test.AlarmMin),
                new DiagnosticRule("relative_timing_alarm_max", UimCareState.Alarm,
                    ctx => ctx.Value > ctx.Test.AlarmMax)
            };

        public PeakSkipTransitTimeDiagnosticTest() : base("Peak skip/transit time")
        {
        }

        private double GetValue(DiagnosticRuleContext ctx, PathType shortPath, PathType longPath)
        {
            ctx.Log.Add($"Calculate value for shortPath={shortPath} and longPath={longPath}");
            ParameterModel pathLengthParameter = ctx.MeterState.TryGetParameter(ModbusType.PathLength);
            ParameterModel vosRawParameter = ctx.MeterState.TryGetParameter(ModbusType.VOSRaw);

            double shortPathLength = pathLengthParameter.TryGetValue<NumericMeterValue>(shortPath).Numeric;
            double longPathLength = pathLengthParameter.TryGetValue<NumericMeterValue>(longPath).Numeric;
            double shortPathVos = vosRawParameter.TryGetValue<NumericMeterValue>(shortPath).Numeric;
            double longPathVos = vosRawParameter.TryGetValue<NumericMeterValue>(longPath).Numeric;

            ctx.Log.Add($"Device short length is {shortPathLength}");
            ctx.Log.Add($"Device long length is {longPathLength}");
            ctx.Log.Add($"Device short vos is {shortPathVos}");
            ctx.Log.Add($"Device long vos is {longPathVos}");

            // Equals (1/Vs - 1/Vl) * Ls*Ll / (Ll - Ls), scaled by a million. Example: Vs 400, Vl
            // 401, Ls 0.1, Ll 0.2 gives 1/160400 * 0.02/0.1 * 1e6 ≈ 1.247. Equal path lengths
            // divide by zero and give infinity or NaN under double arithmetic.
            return (longPathVos - shortPathVos) / (longPathVos * shortPathVos) * (longPathLength * shortPathLength) /
                   (longPathLength - shortPathLength) * Math.Pow(10, 6);
        }

        public UimCareResult Check(MeterState model, PathType shortPath, PathType longPath)
        {
            var ctx = new DiagnosticRuleContext
            {
                Test = this,
                MeterState = model
            };
            // The value must be set before CheckRules because every condition reads ctx.Value.
            ctx.Value = GetValue(ctx, shortPath, longPath);
            return CheckRules(ctx);
        }
    }
}
