/*
 * Holds an ordered list of DiagnosticSignalBag objects; the list instance is created once and
 * cannot be replaced, though callers may add or remove bags.
 */
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels
{
    public class DiagnosticSignalModel
    {
        public List<DiagnosticSignalBag> SignalBags { get; } = new List<DiagnosticSignalBag>();
    }
}
