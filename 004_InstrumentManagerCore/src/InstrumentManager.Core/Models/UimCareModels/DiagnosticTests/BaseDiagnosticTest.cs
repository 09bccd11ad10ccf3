/*
 * Common base for all diagnostic tests. It holds the test name, the limit properties, Settings,
 * and the ordered rule list that CheckRules walks. It also derives a reference value from the
 * corrected VoG by choosing the forward or reverse reference table. Result factories and message
 * builders produce UimCareResult objects and failure text. The model and path subclasses own the
 * flow of a run; this class supplies the shared steps they call.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using System;
using System.Collections.Generic;
using System.Text;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public abstract class BaseDiagnosticTest
    {
        public string TestName { get; set; }
        /// <summary>
        /// Defaults are NaN. Any comparison with NaN is false, so a rule that uses a limit the
        /// subclass did not override never fires.
        /// </summary>
        public virtual double AlarmMax => double.NaN;
        public virtual double AlarmMin => double.NaN;
        public virtual double WarningMax => double.NaN;
        public virtual double WarningMin => double.NaN;
        /// <summary>
        /// The order of this list is the priority order, because CheckRules stops at the first rule
        /// that matches.
        /// </summary>
        public abstract IEnumerable<DiagnosticRule> Conditions { get; }
        public DiagnosticSettings Settings { get; set; }

        protected BaseDiagnosticTest(string testName)
        {
            TestName = testName;
        }

        /// <summary>
        /// An explicit rules argument replaces Conditions for this call. If no rule matches,
        /// including when the list is empty, the result is Passed.
        /// </summary>
        protected virtual UimCareResult CheckRules(DiagnosticRuleContext ctx, IEnumerable<DiagnosticRule> rules = null)
        {
            ctx.Log.Add("Checking conditions...");
            foreach (var item in rules ?? Conditions)
            {
                bool result = item.CheckValue(ctx);
                ctx.Log.Add($"{item.Name} result: {result}");
                if (result)
                {
                    return new UimCareResult(item.Type, ctx, item.Name);
                }
            }

            return Success(ctx);
        }

        /// <summary>
        /// The sign of the corrected VoG picks the table: a positive value uses the forward table,
        /// while zero or a negative value uses the reverse table. For example, VOGCor -2.0
        /// interpolates in ReverseFlowReferenceValues at VoG -2.0. A missing VOGCor throws
        /// MeterException, and a null Settings fails with a NullReferenceException.
        /// </summary>
        public double GetReferenceValue(DiagnosticRuleContext ctx, string referenceKey)
        {
            ctx.Log.Add("Calculataing reference value " + referenceKey);

            ctx.Log.Add("Fetching VOGCor value from device");
            double? vogCorrValue = ctx.MeterState.TryGetValue<NumericMeterValue>(ModbusType.VOGCor)?.Numeric;
            if (vogCorrValue == null)
            {
                throw new MeterException($"{nameof(ModbusType.VOGCor)} not found");
            }

            ctx.Log.Add($"{nameof(ModbusType.VOGCor)}: {vogCorrValue.Value}");
            var flowType = vogCorrValue.Value > 0 ? "FORWARD" : "REVERCE";
            ctx.Log.Add("Flow type: " + flowType);

            double vog = vogCorrValue.Value;
            double value = (vog > 0 ? Settings.ForwardFlowReferenceValues : Settings.ReverseFlowReferenceValues)
                .CalculateReferenceValue(vog, referenceKey);
            ctx.Log.Add($"{referenceKey} calculated value: {value}");
            return value;
        }

        /// <summary>
        /// Tests that do not override this get a NaN reference. Rules that use the reference then
        /// compare false, except a rule that tests for NaN.
        /// </summary>
        protected virtual double GetReferenceValue(DiagnosticRuleContext ctx)
        {
            return double.NaN;
        }

        /// <summary>
        /// All five factories copy the context's log and values into the result at the time of the
        /// call, so later changes to ctx are not reflected.
        /// </summary>
        protected UimCareResult Ignore(DiagnosticRuleContext ctx, string message = null)
        {
            return new UimCareResult(UimCareState.Ignore, ctx, message);
        }

        protected UimCareResult Success(DiagnosticRuleContext ctx, string message = null)
        {
            return new UimCareResult(UimCareState.Passed, ctx, message);
        }

        protected UimCareResult Error(DiagnosticRuleContext ctx, string message)
        {
            return new UimCareResult(UimCareState.Error, ctx, message);
        }

        protected UimCareResult Alarm(DiagnosticRuleContext ctx, string message)
        {
            return new UimCareResult(UimCareState.Alarm, ctx, message);
        }

        protected UimCareResult Warning(DiagnosticRuleContext ctx, string message)
        {
            return new UimCareResult(UimCareState.Warning, ctx, message);
        }

        /// <summary>
        /// Produces a header line naming the condition and the path, followed by one "key: value"
        /// line for each entry in items. Each line ends with a newline.
        /// </summary>
        protected string BuildMessage(string conditionName, PathType path, string message = null, Dictionary<string, object> items = null)
        {
            var builder = new StringBuilder()
                .AppendLine($"'{conditionName}' condition failed for {path.ToString().ToUpper()}: {message}");
            if (items != null)
            {
                foreach (var item in items)
                {
                    builder.AppendLine($"{item.Key}: {item.Value}");
                }
            }
            return builder.ToString();
        }

        protected string BuildMessage(string conditionName, string message = null, Dictionary<string, object> items = null)
        {
            var builder = new StringBuilder().AppendLine($"'{conditionName}' condition failed: {message}");
            if (items != null)
            {
                foreach (var item in items)
                {
                    builder.AppendLine($"{item.Key}: {item.Value}");
                }
            }
            return builder.ToString();
        }
    }

}
