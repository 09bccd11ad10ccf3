/*
 * Defines the signal-to-noise checks: an abstract base that holds the alarm and warning minimum
 * rules with their limits, and two concrete tests that differ only in the parameter id and display
 * name they pass down.
 */
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.Meters;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public abstract class SnrDiagnosticTest : BaseSimplePathDiagnosticTest
    {
        /// <summary>
        /// Both rules compare against minimums only, so a high SNR never matches either rule.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions { get; } =
            new List<DiagnosticRule>
            {
                new DiagnosticRule("SNR_alarm_min", UimCareState.Alarm,
                    ctx => ctx.Value < ctx.Test.AlarmMin),
                new DiagnosticRule("SNR_warning_min", UimCareState.Warning,
                    ctx => ctx.Value < ctx.Test.WarningMin)
            };

        protected SnrDiagnosticTest(int modbusId, string name) : base(modbusId, name)
        {
        }

        public override double AlarmMin => Settings.Limits.SnrAlarmMin;

        public override double WarningMin => Settings.Limits.SnrWarningMin;
    }

    public class SnrAbDiagnosticTest : SnrDiagnosticTest
    {
        public SnrAbDiagnosticTest() : base(ModbusType.SNR_AB, "SNR AB")
        {
        }
    }

    public class SnrBaDiagnosticTest : SnrDiagnosticTest
    {
        public SnrBaDiagnosticTest() : base(ModbusType.SNR_BA, "SNR BA")
        {
        }
    }
}
