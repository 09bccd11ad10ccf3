/*
 * Rates a meter's demodulation performance by averaging the per-path DemodPerf values and
 * comparing the average with alarm and warning minimums. Check creates the rule context and
 * GetAverage fills ctx.Value while logging each path. CheckRules then evaluates both conditions.
 */
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class PerformanceDiagnosticTest : BaseSimplePathDiagnosticTest, IModelDiagnosticTest
    {
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("performance_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < ctx.Test.AlarmMin),
                new DiagnosticRule("performance_warning_min", UimCareState.Warning,
                    ctx => ctx.Value < ctx.Test.WarningMin)
            };

        public PerformanceDiagnosticTest() : base(ModbusType.DemodPerf, "Performance")
        {
        }

        public override double AlarmMin => Settings.Limits.PerformanceAlarmMin;

        public override double WarningMin => Settings.Limits.PerformanceWarningMin;

        public UimCareResult Check(MeterState model)
        {
            var ctx = new DiagnosticRuleContext
            {
                Test = this,
                MeterState = model
            };
            ctx.Value = GetAverage(ctx);
            return CheckRules(ctx);
        }

        /// <summary>
        /// Explicit interface implementation, so the interface reports this label instead of the
        /// name passed to the base constructor.
        /// </summary>
        string IModelDiagnosticTest.TestName => "Performance AVE";


        private double GetAverage(DiagnosticRuleContext ctx)
        {
            ctx.Log.Add("Calculating avarage performance...");

            double sum = 0;
            int count = 0;

            ParameterModel parameter = ctx.MeterState.TryGetParameter(ParameterId);
            NumericMeterValue[] values = parameter.Values;

            // The loop runs to the path count derived from the flowcell, not to the array length,
            // so Values must hold at least that many entries.
            for (int path = 0; path < ctx.MeterState.Flowcell.ToPathCount(); path++)
            {
                NumericMeterValue value = values[path];

                ctx.Log.Add($"Performance[{path}]: {value.Numeric}");

                // Values at or above ErrorMaxLevel are treated as errors and left out; for 80, 90
                // and one error value the average is (80 + 90) / 2 = 85.
                if (value.Numeric < ModbusType.ErrorMaxLevel)
                {
                    sum += value.Numeric;
                    count++;
                }
            }

            // With no valid path the result is NaN, and because every less-than comparison with
            // NaN is false, neither the alarm rule nor the warning rule fires.
            double result = count == 0 ? double.NaN : sum / count;

            ctx.Log.Add($"Avarage performance: {result}");

            return result;
        }
    }
}
