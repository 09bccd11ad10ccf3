/*
 * Runs one whole-meter diagnostic test against a MeterState and always returns a UimCareResult,
 * never throws. When a subclass enables the low-flow gate, the test first reads the corrected VoG
 * and returns Ignore if its magnitude is under the configured minimum. It then reads the test
 * value through the subclass's GetValue, looks up a reference value, and hands the context to
 * BaseDiagnosticTest.CheckRules. All steps log into the shared context, so every result carries
 * the full trace. Any exception becomes an Error result with its message.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using System;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public abstract class BaseModelDiagnosticTest : BaseDiagnosticTest, IModelDiagnosticTest
    {
        /// <summary>
        /// Subclasses supply the measured value. Returning NaN stops the test with an "Invalid
        /// value" Error before any reference lookup or rule runs.
        /// </summary>
        protected abstract double GetValue(DiagnosticRuleContext ctx);

        /// <summary>
        /// Subclasses return true to skip the test at low flow. The check compares against
        /// Settings.Limits, so Settings must be set when this is true.
        /// </summary>
        protected virtual bool IgnoreIfVogIsLessThanVogMin => false;
        protected BaseModelDiagnosticTest(string testName) : base(testName)
        {
        }

        public UimCareResult Check(MeterState model)
        {
            var ctx = new DiagnosticRuleContext
            {
                Test = this,
                MeterState = model
            };

            ctx.Log.Add($"Starting '{TestName}' diagnosting test...");
            ctx.Log.Add($"Ignore if VoG < VogMin: {IgnoreIfVogIsLessThanVogMin}");

            try
            {
                if (IgnoreIfVogIsLessThanVogMin)
                {
                    ctx.Log.Add("Fetching VOGCor value from device...");
                    var vogCorrValueParameter = model.TryGetParameter(ModbusType.VOGCor)?.TryGetValue<NumericMeterValue>(0);
                    if (vogCorrValueParameter == null)
                    {
                        return Error(ctx, $"VOGCor not found");
                    }

                    ctx.Log.Add($"{nameof(ModbusType.VOGCor)} value: {vogCorrValueParameter.Numeric}");
                    double vogMin = Settings.Limits.TimCareVogMin;
                    ctx.Log.Add($"{UimCareKeys.TimCareVogMin} value: {vogMin}");
                    // The sign is ignored, so reverse flow is gated the same way. For example,
                    // VOGCor -0.3 with a minimum of 0.5 gives |−0.3| < 0.5, which is Ignore.
                    if (Math.Abs(vogCorrValueParameter.Numeric) < vogMin)
                    {
                        return Ignore(ctx, $"VoGComb < {UimCareKeys.TimCareVogMin}");
                    }
                }

                ctx.Value = GetValue(ctx);
                if (double.IsNaN(ctx.Value))
                {
                    return Error(ctx, "Invalid value");
                }

                // Runs only after the value passed the NaN check. A subclass that needs VOGCor can
                // still throw here, and that ends in Error through the catch blocks below.
                ctx.ReferenceValue = GetReferenceValue(ctx);
                ctx.Log.Add($"Reference value: {ctx.ReferenceValue}");
                return CheckRules(ctx);
            }
            catch (MeterException e)
            {
                return Error(ctx, e.Message);
            }
            catch (InvalidOperationException e)
            {
                return Error(ctx, e.Message);
            }
            catch (Exception e)
            {
                // The catch-all also covers a null Settings or a null MeterState. Those failures
                // become an Error result instead of escaping to the caller.
                return Error(ctx, e.Message);
            }
        }
    }

}
