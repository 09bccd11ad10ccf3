/*
 * Checks flow turbulence per path and picks one of two alarm rule sets by the path's raw VoG.
 * GetValue reads the DemodDeltaTStDv entry for the path. CheckInternal turns a NaN value into an
 * error result; otherwise it stores the value, reads VOGRaw for the same path and compares it with
 * TurbulenceLowFlowMax to choose the low-flow or high-flow rules. The chosen limits are also
 * written to instance fields, so AlarmMin and AlarmMax are shared state that reflects the last
 * checked path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class TurbulenceDiagnosticTest : BaseModelPathDiagnosticTest, IModelPathDiagnosticTest
    {
        /// <summary>
        /// These rules read their limits straight from settings rather than through AlarmMin or
        /// AlarmMax, so they do not depend on the fields below.
        /// </summary>
        private readonly List<DiagnosticRule> _lowFlowRules = new List<DiagnosticRule>
        {
            new DiagnosticRule("turbulence_low_flow_alarm_min", UimCareState.Alarm,
                ctx => ctx.Value < ctx.Test.Settings.Limits.TurbulenceLowFlowAlarmMin),
            new DiagnosticRule("turbulence_low_flow_alarm_max", UimCareState.Alarm,
                ctx => ctx.Value > ctx.Test.Settings.Limits.TurbulenceLowFlowAlarmMax)
        };

        private readonly List<DiagnosticRule> _highFlowRules = new List<DiagnosticRule>
        {
            new DiagnosticRule("turbulence_high_flow_alarm_min", UimCareState.Alarm,
                ctx => ctx.Value < ctx.Test.Settings.Limits.TurbulenceHighFlowAlarmMin),
            new DiagnosticRule("turbulence_high_flow_alarm_max", UimCareState.Alarm,
                ctx => ctx.Value > ctx.Test.Settings.Limits.TurbulenceHighFlowAlarmMax)
        };

        /// <summary>
        /// Both fields are NaN until CheckInternal first runs; after that, each check overwrites
        /// them with the limits of its flow regime.
        /// </summary>
        private double _alarmMax = double.NaN;
        private double _alarmMin = double.NaN;

        public override double AlarmMax => _alarmMax;

        public override double AlarmMin => _alarmMin;

        public TurbulenceDiagnosticTest() : base("Turbulence")
        {
        }

        /// <summary>
        /// Lists both rule sets together, while CheckInternal evaluates only one of them per path.
        /// </summary>
        public override IEnumerable<DiagnosticRule> Conditions => _lowFlowRules.Concat(_highFlowRules);

        protected override UimCareResult CheckInternal(DiagnosticRuleContext ctx, PathType path)
        {
            double value = GetValue(ctx, path);
            if (double.IsNaN(value))
            {
                return Error(ctx, $"Turbulence[{path}] is invalid");
            }

            ctx.Value = value;

            ctx.Log.Add($"Fetch {nameof(ModbusType.VOGRaw)} value of path {path.ToString().ToUpper()} from device");
            NumericMeterValue vogRaw = ctx.MeterState
                .TryGetParameter(ModbusType.VOGRaw)
                .TryGetValue<NumericMeterValue>(path);
            ctx.Log.Add($"{nameof(ModbusType.VOGRaw)} value: {vogRaw.Numeric}");

            double lowFlowMax = Settings.Limits.TurbulenceLowFlowMax;
            ctx.Log.Add($"lowFlowMax: {lowFlowMax}");

            ctx.Log.Add($"Turbulence type: {(vogRaw.Numeric < lowFlowMax ? "LOW" : "HIGH")}");

            // A VoG strictly below the limit selects low flow, and an equal or higher VoG selects
            // high flow. Example: with limit 1.0, a VoG of 0.5 gives LOW and a VoG of 1.0 gives
            // HIGH.
            if (vogRaw.Numeric < lowFlowMax)
            {
                // The limits are set before CheckRules so that AlarmMin and AlarmMax match the
                // rule set being evaluated.
                _alarmMin = ctx.Test.Settings.Limits.TurbulenceLowFlowAlarmMin;
                _alarmMax = ctx.Test.Settings.Limits.TurbulenceLowFlowAlarmMax;
                return CheckRules(ctx, _lowFlowRules);
            }

            _alarmMin = ctx.Test.Settings.Limits.TurbulenceHighFlowAlarmMin;
            _alarmMax = ctx.Test.Settings.Limits.TurbulenceHighFlowAlarmMax;
            return CheckRules(ctx, _highFlowRules);
        }

        protected override bool IgnoreIfVogIsLessThanVogMin => true;

        protected override double GetValue(DiagnosticRuleContext ctx, PathType path)
        {
            ctx.Log.Add(
                $"Fetch {nameof(ModbusGroups.SignalProc.DemodDeltaTStDv)} value of path {path.ToString().ToUpper()} from device");
            NumericMeterValue value = ctx.MeterState.TryGetParameter(ModbusGroups.SignalProc.DemodDeltaTStDv)
                ?.TryGetValue<NumericMeterValue>(path);
            ctx.Log.Add($"{nameof(ModbusGroups.SignalProc.DemodDeltaTStDv)} value: {value?.Numeric}");

            // A missing parameter or entry yields NaN, which CheckInternal turns into an error
            // result.
            return value?.Numeric ?? double.NaN;
        }
    }
}
