/*
 * Holds the reference cases for one flow direction, read from the JSON "values" array. It derives
 * a reference value for a VoG by interpolating over the cases that define the requested key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static InstrumentManager.Core.Models.UimCareModels.DiagnosticTests.UimCareKeys;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public class DiagnosticReferenceValueCollection
    {
        [JsonProperty("values")]
        public List<ReferenceCase> Values { get; set; } = new List<ReferenceCase>();

        public double CalculateReferenceValue(double vog, string referenceKey)
        {
            var values = new List<Tuple<double, double>>();
            // Points are added in ascending VoG order. Cases that lack the key or hold NaN are
            // skipped.
            foreach (var item in Values.OrderBy(p => p.VoG))
            {
                if (item.TryGetValue(referenceKey, out double val) && !double.IsNaN(val))
                {
                    values.Add(new Tuple<double, double>(item.VoG, val));
                }
            }

            double result;
            if (values.Count == 0)
            {
                result = double.NaN;
            }
            else if (values.Select(x => x.Item1).Distinct().Count() == 1)
            {
                result = values[0].Item2;
            }
            else
            {
                result = SimpleInterpolation.Calculate(vog, values);
            }

            // Infinity is folded into NaN, so callers only need to test one invalid marker.
            if (double.IsInfinity(result))
            {
                result = double.NaN;
            }
            return result;
        }
    }
}
