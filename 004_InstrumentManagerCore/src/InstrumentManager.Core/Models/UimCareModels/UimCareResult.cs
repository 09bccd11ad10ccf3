/*
 * Captures the outcome of one diagnostic run at the moment it is built. That includes the state,
 * message, measured and reference values, and a log made of the context's lines plus closing notes
 * and a footer. Later changes to the context do not affect an existing result.
 */
using System;
using System.Text;

namespace InstrumentManager.Core.Models.UimCareModels
{
    public class UimCareResult
    {
        public UimCareState State { get; set; }
        public string Message { get; set; }
        public double ActualValue { get; set; }
        public double ReferenceValue { get; set; }
        public string Log => _log.ToString();

        private readonly StringBuilder _log = new StringBuilder();

        public UimCareResult(UimCareState state, DiagnosticRuleContext ctx, string message = null)
        {
            if (ctx != null)
            {
                foreach (var item in ctx.Log)
                {
                    _log.AppendLine(item);
                }
            }
            // Only Error and Ignore are marked as stopped. Passed, Warning and Alarm results end
            // without that line.
            if (state == UimCareState.Error || state == UimCareState.Ignore)
            {
                _log.AppendLine("Test stopped");
            }

            if (!string.IsNullOrEmpty(message))
            {
                _log.AppendLine("Test finished because of: " + message);
            }

            _log.AppendLine("");
            _log.AppendLine("------------------------------------------");
            _log.AppendLine($"Test value: {ctx?.Value}");
            _log.AppendLine("Test result: " + state.ToString().ToUpper());
            _log.AppendLine("------------------------------------------");

            State = state;
            // With a null context, both values become NaN and the footer shows an empty test
            // value.
            ActualValue = ctx?.Value ?? double.NaN;
            ReferenceValue = ctx?.ReferenceValue ?? double.NaN;
            Message = message;
        }
    }
}
