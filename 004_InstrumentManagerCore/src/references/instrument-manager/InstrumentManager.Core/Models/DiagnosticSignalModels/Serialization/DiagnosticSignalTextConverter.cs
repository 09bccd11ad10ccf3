/*
 * Contract for one signal point's text form: CanConvert tells whether it applies, Convert writes
 * the text, and Restore parses text back into the signal.
 */
using System.Globalization;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    public abstract class DiagnosticSignalTextConverter
    {
        public abstract bool CanConvert(DiagnosticSignal signal, int pointIndex);

        public abstract string Convert(DiagnosticSignal signal, int pointIndex, CultureInfo culture);

        public abstract bool Restore(string text, DiagnosticSignal signal, int pointIndex, CultureInfo culture);
    }
}
