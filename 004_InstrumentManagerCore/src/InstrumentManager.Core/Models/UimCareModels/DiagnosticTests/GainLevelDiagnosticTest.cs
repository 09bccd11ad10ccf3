/*
 * Per-path gain level test. It reads the gain DAC parameter selected by the subclass, scales it
 * down by 100, and flags only values above the maximum limits. No lower bound is checked. The AB
 * and BA subclasses share the same limits and rules.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.ParameterModels;
using System;
using System.Collections.Generic;
using static InstrumentManager.Core.Models.UimCareModels.DiagnosticTests.UimCareKeys;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public abstract class GainLevelDiagnosticTest : BaseSimplePathDiagnosticTest
    {
        public override double AlarmMax => Settings.Limits.GainLevelAlarmMax;
        public override double WarningMax => Settings.Limits.GainLevelWarningMax;

        /// <summary>
        /// Alarm is tested before Warning, so a value above both maxima reports Alarm.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } = new List<DiagnosticRule>
        {
            new DiagnosticRule(GainLevel.AlarmMax, UimCareState.Alarm, (DiagnosticRuleContext ctx) =>
                ctx.Value > ctx.Test.AlarmMax
            ),
            new DiagnosticRule(GainLevel.WarningMax, UimCareState.Warning, (DiagnosticRuleContext ctx) =>
                ctx.Value > ctx.Test.WarningMax
            )
        };

        protected GainLevelDiagnosticTest(int modbusId, string name) : base(modbusId, name)
        {
        }

        protected override double GetValue(DiagnosticRuleContext ctx, PathType path)
        {
            ctx.Log.Add("Fetch value from device and devide it by 100...");
            // For example, a raw 7500 becomes 75. With limits of 70 (warning) and 78 (alarm), that
            // reports Warning. NaN from the base read stays NaN after division.
            double value = base.GetValue(ctx, path) / 100;
            ctx.Log.Add($"GainLevel[{path.ToString().ToUpper()}] value: {value}");
            return value;
        }
    }

}
