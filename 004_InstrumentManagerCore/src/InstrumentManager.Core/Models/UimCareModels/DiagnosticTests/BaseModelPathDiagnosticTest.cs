/*
 * Runs a diagnostic test for one measurement path and always returns a result. A subclass can gate
 * on that path's raw VoG; the test is also skipped when the flowcell has fewer paths than needed.
 * Otherwise CheckInternal reads the path value, gets a reference, rejects NaN, and evaluates the
 * rules. Exceptions in any step become Error results. The public GetValue overload reads the raw
 * path value without gating, rules or error handling.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using System;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public abstract class BaseModelPathDiagnosticTest : BaseDiagnosticTest
    {
        protected abstract double GetValue(DiagnosticRuleContext ctx, PathType path);

        protected virtual bool IgnoreIfVogIsLessThanVogMin => false;

        protected BaseModelPathDiagnosticTest(string testName) : base(testName)
        {
        }

        public UimCareResult Check(MeterState model, PathType path)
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
                // This gate uses the per-path raw VoG, not the corrected VoG used by the
                // whole-meter test. It runs before the path-support check, so a path the device
                // lacks can return an Error for a missing VOGRaw instead of Ignore.
                if (IgnoreIfVogIsLessThanVogMin)
                {
                    ctx.Log.Add($"Fetching VOGRaw value of path {path.ToString().ToUpper()} from device...");
                    var vogRawValueParameter = model.TryGetParameter(ModbusType.VOGRaw)?.TryGetValue<NumericMeterValue>(path);
                    if (vogRawValueParameter == null)
                    {
                        return Error(ctx, $"VoG[{path}] not found");
                    }

                    double vogMin = Settings.Limits.TimCareVogMin;
                    ctx.Log.Add($"{UimCareKeys.TimCareVogMin} value: {vogMin}");
                    if (Math.Abs(vogRawValueParameter.Numeric) < vogMin)
                    {
                        return Ignore(ctx, $"VoGRaw[{path}] < {UimCareKeys.TimCareVogMin}");
                    }
                }

                // A path whose index is not below the path count is skipped. For example, a
                // flowcell with 2 paths and a path index of 2 gives 2 <= 2, which is Ignore.
                if (model.Flowcell.ToPathCount() <= path.ToIndex())
                {
                    return Ignore(ctx, $"Device does not support {path.ToString().ToUpper()}");
                }

                return CheckInternal(ctx, path);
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
                return Error(ctx, e.Message);
            }

        }

        protected virtual UimCareResult CheckInternal(DiagnosticRuleContext ctx, PathType path)
        {
            // The reference is fetched before the value is checked for NaN. A failing reference
            // override therefore surfaces as an Error even when the value was already invalid.
            ctx.Value = GetValue(ctx, path);
            ctx.ReferenceValue = GetReferenceValue(ctx, path);

            if (double.IsNaN(ctx.Value))
            {
                return Error(ctx, $"{path.ToString().ToUpper()} {TestName} is invalid");
            }

            return CheckRules(ctx);
        }

        /// <summary>
        /// By default this ignores the path and falls back to the path-independent overload, which
        /// returns NaN unless a subclass overrides it.
        /// </summary>
        protected virtual double GetReferenceValue(DiagnosticRuleContext ctx, PathType path)
        {
            return GetReferenceValue(ctx);
        }

        /// <summary>
        /// Exceptions from the subclass propagate to the caller, and the log gathered in the
        /// temporary context is discarded.
        /// </summary>
        public double GetValue(MeterState model, PathType path)
        {
            var ctx = new DiagnosticRuleContext
            {
                MeterState = model,
                Test = this
            };
            return GetValue(ctx, path);
        }
    }

}
