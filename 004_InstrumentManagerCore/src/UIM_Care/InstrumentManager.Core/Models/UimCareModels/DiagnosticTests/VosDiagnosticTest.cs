/*
 * Checks the meter's average VoS as a percentage deviation from the configured AGA10 VoS and
 * compares it with a reference expressed the same way. GetValue reads VOSAvg and converts it with
 * CalculateVosTestValue. GetReferenceValue reads the stored reference VoS and the AGA10 VoS
 * recorded with it, then converts them with the same formula, so both sides are in percent.
 */
using System;
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class VosDiagnosticTest : BaseModelDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.VosAlarmMax;

        public override double AlarmMin => Settings.Limits.VosAlarmMin;

        public override double WarningMax => Settings.Limits.VosWarningMax;

        public override double WarningMin => Settings.Limits.VosWarningMin;

        /// <summary>
        /// The limits are absolute percent offsets from the reference: with reference 0.5,
        /// WarningMax 0.2 and AlarmMax 0.5, a value of 0.8 matches the maximum warning, and 1.1
        /// also matches the maximum alarm. There is no error rule for a NaN reference, and NaN
        /// makes every comparison false.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("VoS_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < ctx.ReferenceValue - ctx.Test.AlarmMin),
                new DiagnosticRule("VoS_alarm_max", UimCareState.Alarm,
                    ctx => ctx.Value > ctx.ReferenceValue + ctx.Test.AlarmMax),
                new DiagnosticRule("VoS_warning_min", UimCareState.Warning,
                    ctx => ctx.Value < ctx.ReferenceValue - ctx.Test.WarningMin),
                new DiagnosticRule("VoS_warning_max", UimCareState.Warning,
                    ctx => ctx.Value > ctx.ReferenceValue + ctx.Test.WarningMax)
            };

        public VosDiagnosticTest() : base("VoS")
        {
        }

        protected override double GetValue(DiagnosticRuleContext ctx)
        {
            ctx.Log.Add("Fetch VOSAvg value from device");
            NumericMeterValue value =
                ctx.MeterState.TryGetParameter(ModbusType.VOSAvg)
                    ?.TryGetValue<NumericMeterValue>(ModbusIndexes.VOSAvg);
            ctx.Log.Add($"{nameof(ModbusType.VOSAvg)} value: {value}");

            // A value above ErrorMaxLevel is treated as a device error and yields NaN instead of a
            // percentage.
            if (value == null || value.Numeric > ModbusType.ErrorMaxLevel)
            {
                return double.NaN;
            }

            double vosAga10 = Settings.VosAga10;
            // An unset or near-zero AGA10 VoS would leave the percentage undefined, so NaN is
            // returned.
            if (double.IsNaN(vosAga10) || Math.Abs(vosAga10) < 1e-10)
            {
                ctx.Log.Add("VoS AGA10 not set");
                return double.NaN;
            }

            double testValue = CalculateVosTestValue(value.Numeric, vosAga10);

            ctx.Log.Add($"Calculating test value: vos={value}, vosAga10={vosAga10}");
            ctx.Log.Add($"(vos - vosAga10) / vosAga10 * 100 = {testValue}");

            return testValue;
        }

        protected override double GetReferenceValue(DiagnosticRuleContext ctx)
        {
            double vos = GetReferenceValue(ctx, "VoS_reference");
            double vosAga10 = GetReferenceValue(ctx, "VoS_AGA10");

            return CalculateVosTestValue(vos, vosAga10);
        }

        private double CalculateVosTestValue(double vos, double vosAga10)
        {
            // Example: a VoS of 404 with an AGA10 VoS of 400 gives (404 - 400) / 400 * 100 = 1.0
            // percent.
            return double.IsNaN(vos) || double.IsNaN(vosAga10) || Math.Abs(vosAga10) < 1e-10 ? double.NaN : (vos - vosAga10) / vosAga10 * 100;
        }

        protected override bool IgnoreIfVogIsLessThanVogMin => true;
    }
}
