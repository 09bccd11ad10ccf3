/*
 * Checks the flow profile factor, read from one element of the ProfileSymmetry parameter. The
 * bounds scale with a reference value interpolated from the corrected VoG. The test is skipped at
 * low corrected VoG. A missing profile value throws MeterException, which the base Check turns
 * into an Error result. The rule list runs top to bottom and stops at the first rule that matches,
 * so a missing reference, then alarm bounds, then warning bounds decide the state.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using System.Collections.Generic;
using static InstrumentManager.Core.Models.UimCareModels.DiagnosticTests.UimCareKeys;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class FlowProfileFactorDiagnosticTest : BaseModelDiagnosticTest
    {
        /// <summary>
        /// Limits are fractions of the reference, not absolute values. For example, with reference
        /// 1.2 and AlarmMin 0.1, an alarm fires below 1.2 × 0.9 = 1.08. Alarm rules come before
        /// warning rules, so a value past both bounds reports Alarm. The NaN rule must stay first,
        /// because any comparison with a NaN reference is false and would otherwise pass silently.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } = new List<DiagnosticRule>
        {
            new DiagnosticRule(InvalidReferenceCase, UimCareState.Error,
                (DiagnosticRuleContext ctx) =>
                    double.IsNaN(ctx.ReferenceValue)),
            new DiagnosticRule(ProfileFactor.AlarmMin, UimCareState.Alarm,
                (DiagnosticRuleContext ctx) => ctx.Value < ctx.ReferenceValue * (1 - ctx.Test.AlarmMin)),
            new DiagnosticRule(ProfileFactor.AlarmMax, UimCareState.Alarm,
                (DiagnosticRuleContext ctx) => ctx.Value > ctx.ReferenceValue * (1 + ctx.Test.AlarmMax)),
            new DiagnosticRule(ProfileFactor.WarningMin, UimCareState.Warning,
                (DiagnosticRuleContext ctx) => ctx.Value < ctx.ReferenceValue * (1 - ctx.Test.WarningMin)),
            new DiagnosticRule(ProfileFactor.WarningMax, UimCareState.Warning,
                (DiagnosticRuleContext ctx) => ctx.Value > ctx.ReferenceValue * (1 + ctx.Test.WarningMax))
        };

        public FlowProfileFactorDiagnosticTest() : base(ProfileFactor.TestName)
        {
        }

        public override double AlarmMax => Settings.Limits.ProfileFactorAlarmMax;
        public override double AlarmMin => Settings.Limits.ProfileFactorAlarmMin;
        public override double WarningMax => Settings.Limits.ProfileFactorWarningMax;
        public override double WarningMin => Settings.Limits.ProfileFactorWarningMin;


        protected override double GetValue(DiagnosticRuleContext ctx)
        {
            ctx.Log.Add($"Fetching value from device: ParameterId={ModbusType.ProfileSymmetry}, Element index={ModbusIndexes.ProfileSymmetry.Profile}");
            // If the profile element is absent, the test ends through the MeterException below
            // rather than returning NaN.
            var profile = ctx.MeterState.TryGetParameter(ModbusType.ProfileSymmetry)
                .TryGetValue<NumericMeterValue>(ModbusIndexes.ProfileSymmetry.Profile);

            ctx.Log.Add($"Profile value: {profile?.Numeric}");
            if (profile == null)
            {
                throw new MeterException("Profile not found or has an error");
            }

            return profile.Numeric;
        }

        protected override double GetReferenceValue(DiagnosticRuleContext ctx)
        {
            return GetReferenceValue(ctx, ProfileFactor.ReferenceKey);
        }

        /// <summary>
        /// Enables the base corrected-VoG gate, so the reference lookup never runs at flows below
        /// the configured minimum.
        /// </summary>
        protected override bool IgnoreIfVogIsLessThanVogMin => true;
    }
}
