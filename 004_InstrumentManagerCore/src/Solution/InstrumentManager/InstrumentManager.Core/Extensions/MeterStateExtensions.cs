/*
 * Builds a single state whose numeric values are the average of the same register across every
 * captured state.
 */
using InstrumentManager.Core.Models.MeterValues;
using System.Linq;

namespace InstrumentManager.Core.Extensions
{
    public static class MeterStateExtensions
    {
        /// <summary>
        /// Avarages all MeterStates of a measurement
        /// </summary>
        /// <param name="states">The captured measurement states</param>
        /// <returns>The made avarage MeterState</returns>
        public static Models.ParameterModels.MeterState CreateAverageState(this System.Collections.Generic.IList<Models.ParameterModels.MeterState> states)
        {
            // The list needs at least one state. The first one is cloned to serve as the template,
            // and its values are overwritten with averages.
            var averageState = states[0].Clone();
            var numerics = averageState.Parameters.SelectMany(x => x.Values);
            foreach (var item in numerics)
            {
                var counter = 0;
                var sum = 0.0;
                // The first state's own sample counts only when it carries no error.
                if (!item.HasError())
                {
                    counter++;
                    sum = item.Numeric;
                }

                for (int j = 1; j < states.Count; j++)
                {
                    // Later states are matched by RegisterId, and a state is skipped when it lacks
                    // that register or its value has an error.
                    var newAve = states[j].TryGetValue<NumericMeterValue>(item.RegisterId);
                    if (newAve != null && !newAve.HasError())
                    {
                        counter++;
                        sum += newAve.Numeric;
                    }

                    // The average is rewritten on every pass, so the last pass leaves the full
                    // result; for example, 10, an error and 14 give (10 + 14) / 2 = 12. If every
                    // sample has an error, the cloned value stays. With a single state the loop
                    // does not run, and the cloned value is kept as it is.
                    if (counter > 0)
                    {
                        item.Numeric = sum / counter;
                    }
                }
            }
            return averageState;
        }
    }
}
