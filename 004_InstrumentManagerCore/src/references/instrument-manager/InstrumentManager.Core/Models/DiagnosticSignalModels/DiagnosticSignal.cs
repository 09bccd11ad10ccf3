/*
 * Holds one direction of a diagnostic signal as a flat record: its timestamp, the header naming
 * signal type, path and direction, the detection values, and the sampled points.
 */
using System;
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels
{
    public class DiagnosticSignal
    {
        public DateTime Date { get; set; }

        public DiagnosticSignalHeader Header { get; set; }

        public List<NamedBasicMeterValue> DetectionData { get; set; }

        public ushort[] Points { get; set; }
    }
}
