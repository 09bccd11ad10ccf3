/*
 * A rule pairs a name and a reporting state with a check delegate. The context carries one
 * evaluation's test, meter state, computed and reference values, and a log.
 */
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using System;
using System.Collections.Generic;

namespace InstrumentManager.Core.Models.UimCareModels
{
    public class DiagnosticRuleContext
    {
        public BaseDiagnosticTest Test { get; set; }
        public MeterState MeterState { get; set; }
        /// <summary>
        /// NaN marks a value that has not been computed yet, so zero stays a real measurement.
        /// </summary>
        public double Value { get; set; } = double.NaN;
        public double ReferenceValue { get; set; } = double.NaN;
        /// <summary>
        /// The property is get-only, so the list is created once per context and is only appended
        /// to.
        /// </summary>
        public List<string> Log { get; } = new List<string>();
    }

    public class DiagnosticRule
    {
        public UimCareState Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The delegate is internal, so only this assembly can build rules or invoke their checks.
        /// </summary>
        internal DiagnosticRuleDelegate CheckValue;
        internal DiagnosticRule(string name, UimCareState type, DiagnosticRuleDelegate checkValue)
        {
            Type = type;
            CheckValue = checkValue;
            Name = name;
        }
    }
}
