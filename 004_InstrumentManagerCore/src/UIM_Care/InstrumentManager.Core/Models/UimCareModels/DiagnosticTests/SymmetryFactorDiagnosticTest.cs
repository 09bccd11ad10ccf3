/*
 * Compares the device's profile symmetry factor with a stored reference using relative tolerance
 * bands. GetValue reads the symmetry entry of the ProfileSymmetry parameter, and GetReferenceValue
 * looks up the stored reference under its key. The conditions compare the two values, and the test
 * sets IgnoreIfVogIsLessThanVogMin to true.
 */
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class SymmetryFactorDiagnosticTest : BaseModelDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.SymmetryFactorAlarmMax;

        public override double AlarmMin => Settings.Limits.SymmetryFactorAlarmMin;

        public override double WarningMax => Settings.Limits.SymmetryFactorWarningMax;

        public override double WarningMin => Settings.Limits.SymmetryFactorWarningMin;

        /// <summary>
        /// The first rule reports an error when no reference is available. The limits are fractions
        /// of the reference: with reference 1.0 and AlarmMin 0.1, values below 0.9 match the
        /// minimum alarm, and with AlarmMax 0.1, values above 1.1 match the maximum alarm.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("Invalid reference case", UimCareState.Error,
                    ctx => double.IsNaN(ctx.ReferenceValue)),
                new DiagnosticRule("symmetry_factor_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < ctx.ReferenceValue * (1 - ctx.Test.AlarmMin)),
                new DiagnosticRule("symmetry_factor_alarm_max", UimCareState.Alarm,
                    ctx => ctx.Value > ctx.ReferenceValue * (1 + ctx.Test.AlarmMax)),
                new DiagnosticRule("symmetry_factor_warning_min", UimCareState.Warning,
                    ctx => ctx.Value < ctx.ReferenceValue * (1 - ctx.Test.WarningMin)),
                new DiagnosticRule("symmetry_factor_warning_max", UimCareState.Warning,
                    ctx => ctx.Value > ctx.ReferenceValue * (1 + ctx.Test.WarningMax))
            };

        public SymmetryFactorDiagnosticTest() : base("Symmetry factor")
        {
        }

        protected override double GetValue(DiagnosticRuleContext ctx)
        {
            ctx.Log.Add("Fetching Symmetry value from device ");
            NumericMeterValue symmetry =
                ctx.MeterState.TryGetParameter(ModbusType.ProfileSymmetry)
                    ?.TryGetValue<NumericMeterValue>(ModbusIndexes.ProfileSymmetry.Symmetry);
            ctx.Log.Add($"Symmetry value: {symmetry?.Numeric}");

            // A missing parameter, a missing entry and an entry flagged with an error all become
            // NaN, so callers deal with a single invalid marker instead of null.
            return symmetry == null || symmetry.HasError() ? double.NaN : symmetry.Numeric;
        }

        protected override double GetReferenceValue(DiagnosticRuleContext ctx)
        {
            return GetReferenceValue(ctx, "symmetry_factor_reference");
        }

        protected override bool IgnoreIfVogIsLessThanVogMin => true;
    }
}
