/*
 * Stores the sampled points of one signal type and path in both transducer directions, keeps the
 * settings and detection values in DiagnosticSignalInfo, and turns either direction into a
 * DiagnosticSignal on request.
 */
using System;
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels
{
    [Serializable]
    public class DiagnosticSignalInfo
    {
        public int PointsNumber { get; set; }

        public SignalType SignalType { get; set; }

        public PathType PathType { get; set; }

        public List<NamedBasicMeterValue> DetectionData { get; set; }
    }

    [Serializable]
    public class DiagnosticSignalContainer
    {
        public DateTime Date { get; set; }

        public DiagnosticSignalInfo Parameters { get; set; }

        public ushort[] Ab { get; set; }

        public ushort[] Ba { get; set; }

        /// <summary>
        /// Maps AB to Ab and BA to Ba; any other direction reads as null but cannot be written.
        /// </summary>
        public ushort[] this[TransducerType direction]
        {
            get
            {
                switch (direction)
                {
                    case TransducerType.AB: return Ab;
                    case TransducerType.BA: return Ba;
                    default: return null;
                }
            }
            set
            {
                switch (direction)
                {
                    case TransducerType.AB:
                        Ab = value;
                        break;
                    case TransducerType.BA:
                        Ba = value;
                        break;
                    default:
                        // Writing an unsupported direction throws MeterException rather than being
                        // ignored.
                        throw new MeterException($"{GetType().FullName} does not support signals of type {direction}");
                }
            }
        }

        /// <summary>
        /// The result shares the point array and the DetectionData list by reference, so writes to
        /// its Points or DetectionData change this container; a direction other than AB or BA gives
        /// null Points.
        /// </summary>
        public DiagnosticSignal ToDiagnosticSignal(TransducerType direction) => new DiagnosticSignal()
        {
            Points = this[direction],
            Date = Date,
            DetectionData = Parameters.DetectionData,
            Header = new DiagnosticSignalHeader(Parameters.SignalType, Parameters.PathType, direction)
        };
    }
}
