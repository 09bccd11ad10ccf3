/*
 * Checks each path's VoS against the average VoS of the other valid paths and compares the ratio
 * with a stored reference using absolute offsets. GetValue reads VOSRaw and throws MeterException
 * when the path's own entry is missing or flagged. It then sums all entries below ErrorMaxLevel,
 * removes the path's own value and divides. References come from a general key or from a per-path
 * key built by ReferenceCase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using NumericMeterValue = InstrumentManager.Core.Models.MeterValues.NumericMeterValue;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    internal class VosRatioDiagnosticTest : BaseSimplePathDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.VosRatioAlarmMax;

        public override double AlarmMin => Settings.Limits.VosRatioAlarmMin;

        public override double WarningMax => Settings.Limits.VosRatioWarningMax;

        public override double WarningMin => Settings.Limits.VosRatioWarningMin;

        /// <summary>
        /// With reference 1.0, WarningMin 0.002 and AlarmMin 0.005, a ratio of 0.996 matches the
        /// minimum warning, and 0.994 also matches the minimum alarm.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("VoS_ratio_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < ctx.ReferenceValue - ctx.Test.AlarmMin),
                new DiagnosticRule("VoS_ratio_alarm_max", UimCareState.Alarm,
                    ctx => ctx.Value > ctx.ReferenceValue + ctx.Test.AlarmMax),
                new DiagnosticRule("VoS_ratio_warning_min", UimCareState.Warning,
                    ctx => ctx.Value < ctx.ReferenceValue - ctx.Test.WarningMin),
                new DiagnosticRule("VoS_ratio_warning_max", UimCareState.Warning,
                    ctx => ctx.Value > ctx.ReferenceValue + ctx.Test.WarningMax)
            };

        public VosRatioDiagnosticTest() : base(ModbusType.VOGRaw, "VoS ratio")
        {
        }

        protected override double GetValue(DiagnosticRuleContext ctx, PathType path)
        {
            ctx.Log.Add($"Fetch {nameof(ModbusType.VOGRaw)} value of path {path.ToString().ToUpper()} from device");
            ParameterModel vosRaw = ctx.MeterState.TryGetParameter(ModbusType.VOSRaw);
            NumericMeterValue current = vosRaw?.TryGetValue<NumericMeterValue>(path);
            ctx.Log.Add(
                $"{nameof(ModbusType.VOGRaw)}[{path.ToString().ToUpper()}] value: {current?.Numeric}");
            // A null parameter, a missing entry and an error flag all throw, so the path's own VoS
            // passes the HasError check before it is used.
            if (current?.HasError() ?? true)
            {
                throw new MeterException($"{path.ToString().ToUpper()} VoS is invalid");
            }

            double sum = 0;
            int total = 0;
            foreach (NumericMeterValue value in vosRaw.Values)
            {
                ctx.Log.Add($"{nameof(ModbusType.VOGRaw)}[{total}] value: {value.Numeric}");
                // Entries at or above ErrorMaxLevel are skipped, so total counts only the valid
                // entries.
                if (value.Numeric < ModbusType.ErrorMaxLevel)
                {
                    total++;
                    sum += value.Numeric;
                }
            }

            if (total < 1)
            {
                throw new MeterException("VoS ratio is invalid");
            }

            double vos = current.Numeric;
            // Removing the path's own VoS leaves the sum of the other valid paths, which is then
            // divided by total - 1. Example: values 400, 402 and 398 plus 400 for this path give a
            // sum of 1600; minus 400 is 1200, over 3 is 400, so the ratio is 1.0.
            sum -= vos;

            // With only one valid entry the average is the path's own VoS, which gives a ratio of
            // 1 for any nonzero VoS.
            double ave = total == 1 ? vos : sum / (total - 1);
            double testValue = vos / ave;
            ctx.Log.Add($"vos / ave = {testValue}");
            return testValue;
        }

        protected override double GetReferenceValue(DiagnosticRuleContext ctx)
        {
            return GetReferenceValue(ctx, "VoS_ratio_reference");
        }

        protected override double GetReferenceValue(DiagnosticRuleContext ctx, PathType path)
        {
            return GetReferenceValue(ctx, ReferenceCase.GetVosRatioKey(path));
        }

        protected override bool IgnoreIfVogIsLessThanVogMin => true;
    }
}
