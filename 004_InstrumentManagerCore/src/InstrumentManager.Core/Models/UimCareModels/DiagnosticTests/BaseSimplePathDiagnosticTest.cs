/*
 * Per-path test whose value is one numeric element, taken by path, from a single parameter chosen
 * by ParameterId. A missing parameter, a missing element or an element that reports an error all
 * yield NaN, which CheckInternal turns into an invalid-value Error.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public abstract class BaseSimplePathDiagnosticTest : BaseModelPathDiagnosticTest, IModelPathDiagnosticTest
    {
        /// <summary>
        /// Read on every GetValue call, so changing it redirects later runs to another parameter.
        /// </summary>
        public int ParameterId { get; set; }

        protected BaseSimplePathDiagnosticTest(int parameterId, string testName) : base(testName)
        {
            ParameterId = parameterId;
        }

        protected override double GetValue(DiagnosticRuleContext ctx, PathType path)
        {
            ctx.Log.Add($"Fetching value from device: ParameterId={ParameterId}, Path={path}");

            var paramValue = ctx.MeterState.TryGetParameter(ParameterId)
                ?.TryGetValue<NumericMeterValue>(path);

            ctx.Log.Add($"Parameter[{ParameterId}][{path}] value: {paramValue?.Numeric}");

            if (paramValue?.HasError() ?? true)
            {
                return double.NaN;
            }

            return paramValue.Numeric;
        }
    }

}
