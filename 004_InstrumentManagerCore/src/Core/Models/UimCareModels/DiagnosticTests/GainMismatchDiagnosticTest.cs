/*
 * Per-path check that compares the AB and BA gain DAC values of one path as the ratio AB/BA. The
 * ratio is tested against absolute limits from Settings, with no reference value involved. A
 * missing or erroneous value on either side yields NaN, which the base CheckInternal reports as an
 * invalid-value Error.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using System.Collections.Generic;
using static InstrumentManager.Core.Models.UimCareModels.DiagnosticTests.UimCareKeys;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    internal class GainMismatchDiagnosticTest: BaseModelPathDiagnosticTest, IModelPathDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.GainMismatchAlarmMax;
        public override double AlarmMin => Settings.Limits.GainMismatchAlarmMin;
        public override double WarningMax => Settings.Limits.GainMismatchWarningMax;
        public override double WarningMin => Settings.Limits.GainMismatchWarningMin;

        /// <summary>
        /// Bounds are absolute ratios. For example, AB 60 and BA 40 give 1.5, which is compared
        /// directly with each limit. Alarm rules come before warning rules, so the more severe
        /// state wins when both match.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } = new List<DiagnosticRule>
        {
            new DiagnosticRule(GainMismatch.AlarmMin, UimCareState.Alarm, (DiagnosticRuleContext ctx) =>
                ctx.Value < ctx.Test.AlarmMin
            ),
            new DiagnosticRule(GainMismatch.AlarmMax, UimCareState.Alarm, (DiagnosticRuleContext ctx) =>
                ctx.Value > ctx.Test.AlarmMax
            ),
            new DiagnosticRule(GainMismatch.WarningMin, UimCareState.Warning, (DiagnosticRuleContext ctx) =>
                ctx.Value < ctx.Test.WarningMin
            ),
            new DiagnosticRule(GainMismatch.WarningMax, UimCareState.Warning, (DiagnosticRuleContext ctx) =>
                ctx.Value > ctx.Test.WarningMax
            )
        };

        public GainMismatchDiagnosticTest() : base(GainMismatch.TestName)
        {

        }

        protected override double GetValue(DiagnosticRuleContext ctx, PathType path)
        {
            ctx.Log.Add($"Fetch values {nameof(ModbusType.AgcDacValAB)} and {ModbusType.AgcDacValBA} of path {path.ToString().ToUpper()} from device");
            var AValue = ctx.MeterState.TryGetParameter(ModbusType.AgcDacValAB)?.TryGetValue<NumericMeterValue>(path);
            var BValue = ctx.MeterState.TryGetParameter(ModbusType.AgcDacValBA)?.TryGetValue<NumericMeterValue>(path);

            ctx.Log.Add($"Fetched values: {nameof(ModbusType.AgcDacValAB)}={AValue} and {ModbusType.AgcDacValBA}={BValue}");
            // A null parameter, a null element and an element with an error all count as failures
            // here, because a null value makes the ?? fall back to true.
            if ((AValue?.HasError() ?? true) || (BValue?.HasError() ?? true))
            {
                return double.NaN;
            }

            return AValue.Numeric / BValue.Numeric;
        }
    }

}
