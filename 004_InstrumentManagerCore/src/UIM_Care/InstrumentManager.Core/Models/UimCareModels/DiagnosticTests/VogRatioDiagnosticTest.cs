/*
 * Checks each path's VoG ratio, which is the path's raw VoG divided by the corrected VoG, against
 * a stored reference using absolute alarm offsets. GetValue throws MeterException when either
 * input is missing. The reference is looked up under a general key or under a per-path key built
 * by ReferenceCase.
 */
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    internal class VogRatioDiagnosticTest : BaseModelPathDiagnosticTest, IModelPathDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.VogRatioAlarmMax;

        public override double AlarmMin => Settings.Limits.VogRatioAlarmMin;

        /// <summary>
        /// The error rule is listed first so that a missing reference is reported as an error. The
        /// offsets are absolute: with reference 1.0, AlarmMin 0.05 and AlarmMax 0.05, ratios
        /// outside 0.95 to 1.05 match an alarm rule.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("Invalid reference case", UimCareState.Error,
                    ctx => double.IsNaN(ctx.ReferenceValue)),
                new DiagnosticRule("VoG_ratio_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < ctx.ReferenceValue - ctx.Test.AlarmMin),
                new DiagnosticRule("VoG_ratio_alarm_max", UimCareState.Alarm,
                    ctx => ctx.Value > ctx.ReferenceValue + ctx.Test.AlarmMax)
            };

        public VogRatioDiagnosticTest() : base("VoG ratio")
        {
        }

        protected override double GetValue(DiagnosticRuleContext ctx, PathType path)
        {
            ctx.Log.Add($"Fetch {nameof(ModbusType.VOGRaw)} value of path {path.ToString().ToUpper()} from device");
            NumericMeterValue vogRaw =
                ctx.MeterState.TryGetParameter(ModbusType.VOGRaw)?.TryGetValue<NumericMeterValue>(path);
            if (vogRaw == null)
            {
                throw new MeterException($"VoG[{path}] not found");
            }

            ctx.Log.Add($"{nameof(ModbusType.VOGRaw)}: {vogRaw}");
            ctx.Log.Add($"Fetch {nameof(ModbusType.VOGCor)} value of path {path.ToString().ToUpper()} from device");
            // VOGCor is read at a fixed index rather than by path, so every path is divided by the
            // same corrected value.
            NumericMeterValue vogCor = ctx.MeterState.TryGetParameter(ModbusType.VOGCor)
                ?.TryGetValue<NumericMeterValue>(ModbusIndexes.VOGCor);
            if (vogCor == null)
            {
                throw new MeterException("VOGCor not found");
            }

            ctx.Log.Add($"{nameof(ModbusType.VOGCor)}: {vogCor}");

            // Example: a raw VoG of 10.2 over a corrected VoG of 10.0 gives 1.02. A corrected VoG
            // of zero gives infinity or NaN under double division.
            return vogRaw.Numeric / vogCor.Numeric;
        }

        protected override double GetReferenceValue(DiagnosticRuleContext ctx)
        {
            return GetReferenceValue(ctx, "VoG_ratio_reference");
        }

        /// <summary>
        /// Per-path overload; the key comes from ReferenceCase, so each path can have its own
        /// stored reference.
        /// </summary>
        protected override double GetReferenceValue(DiagnosticRuleContext ctx, PathType path)
        {
            return GetReferenceValue(ctx, ReferenceCase.GetVogRatioKey(path));
        }

        protected override bool IgnoreIfVogIsLessThanVogMin => true;
    }
}
