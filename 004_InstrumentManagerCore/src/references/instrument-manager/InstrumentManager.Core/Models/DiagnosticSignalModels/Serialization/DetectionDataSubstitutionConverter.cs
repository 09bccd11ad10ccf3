/*
 * Replaces one point of matching signals with a named detection value, so that column holds a
 * float from DetectionData instead of the raw sample. It applies when signal type, direction and
 * point index all equal the constructor values; path type is not checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Core.Models.MeterValues;
using System;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    class DetectionDataSubstitutionConverter : DiagnosticSignalTextConverter
    {
        private readonly SignalType _signalType;
        private readonly TransducerType _direction;
        private readonly int _index;
        private readonly string _detectionDataKey;

        public DetectionDataSubstitutionConverter(
            SignalType signalType, 
            TransducerType direction, 
            int index, 
            string detectionDataKey)
        {
            _signalType = signalType;
            _direction = direction;
            _index = index;
            _detectionDataKey = detectionDataKey;
        }

        public override bool CanConvert(DiagnosticSignal view, int pointIndex)
        {
            return view != null
                && view.Header.SignalType == _signalType
                && view.Header.Direction == _direction
                && pointIndex == _index;
        }

        public override string Convert(DiagnosticSignal view, int pointIndex, CultureInfo culture)
        {
            return GetDetectionData(view.DetectionData, _detectionDataKey, culture);
        }

        public override bool Restore(string text, DiagnosticSignal view, int pointIndex, CultureInfo culture)
        {
            // Names compare ignoring case and null entries are skipped; a missing entry is
            // appended, which also reaches any container whose list the view shares.
            var item = view.DetectionData.FirstOrDefault(x => string.Equals(x?.Name, _detectionDataKey, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                view.DetectionData.Add(item = new NamedBasicMeterValue { Name = _detectionDataKey });
            }

            // A failed parse still stores 0, and the overwritten point is set to 0 because this
            // slot carries the detection value instead.
            var isSingleParsed = float.TryParse(text, NumberStyles.Any, culture, out float result);
            item.Value = new MeterSingle(0, result);
            view.Points[pointIndex] = 0;
            return isSingleParsed;
        }

        private static string GetDetectionData(IEnumerable<NamedBasicMeterValue> detectionData, string key, CultureInfo culture)
        {
            // Yields null when the list is null or no name matches; otherwise the value is
            // formatted with the general "g" format in the given culture.
            var value = detectionData?.FirstOrDefault(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase))?.Value;
            return ((IFormattable)value)?.ToString("g", culture) ?? value?.ToString(culture);
        }
    }
}
