/*
 * Handles any signal point by writing the raw ushort sample as culture-formatted text and reading
 * it back; its single instance is exposed through Singleton.
 */
using System.Linq;
using System.Globalization;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    class DefaultDiagnosticSignalTextConverter : DiagnosticSignalTextConverter
    {
        private DefaultDiagnosticSignalTextConverter() { }

        public static DefaultDiagnosticSignalTextConverter Singleton { get; private set; } 
            = new DefaultDiagnosticSignalTextConverter();

        public override bool CanConvert(DiagnosticSignal view, int pointIndex)
        {
            return true;
        }

        public override string Convert(DiagnosticSignal view, int pointIndex, CultureInfo culture)
        {
            // Returns null when the signal or its points are null, or when the index is past the
            // end.
            if(!(view?.Points?.Length > pointIndex))
            {
                return null;
            }
            return view.Points[pointIndex].ToString(culture);
        }

        public override bool Restore(string text, DiagnosticSignal view, int pointIndex, CultureInfo culture)
        {
            // Stores the parsed value even on failure, where TryParse yields 0, and reports
            // success through the return value; NumberStyles.Any also accepts signs, separators
            // and currency symbols.
            var isSingleParsed = ushort.TryParse(text, NumberStyles.Any, culture, out ushort result);
            view.Points[pointIndex] = result;
            return isSingleParsed;
        }
    }
}
