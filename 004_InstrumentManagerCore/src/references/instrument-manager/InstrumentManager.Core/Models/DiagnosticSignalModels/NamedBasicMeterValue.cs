/*
 * Pairs a BasicMeterValue with a name; the detection-data converter looks entries up by this name
 * without regard to case.
 */
using System;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels
{
    [Serializable]
    public class NamedBasicMeterValue
    {
        public NamedBasicMeterValue(string name, BasicMeterValue value)
        {
            Name = name;
            Value = value;
        }

        public NamedBasicMeterValue()
        {
        }

        public string Name { get; set; }

        public BasicMeterValue Value { get; set; }
    }
}
