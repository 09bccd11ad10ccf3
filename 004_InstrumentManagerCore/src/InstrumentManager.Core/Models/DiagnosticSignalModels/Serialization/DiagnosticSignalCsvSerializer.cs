/*
 * Writes a DiagnosticSignalModel to delimited text and reads it back. Serialize writes an optional
 * header row and then, for each signal bag, one row per sample index, with a 1-based bag number in
 * the first column. Each diagnostic cell's text comes from the first matching converter in
 * Converters, or from the default converter. Deserialize maps header text back to the configured
 * Headers, groups cells by bag number and header, then rebuilds containers and restores samples,
 * choosing converters the same way. Both directions share CultureInfo, Delimiter, Headers and
 * EmptyEntryText, so a file reads back as written only with the settings used to write it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Localization;
// ReSharper disable XmlDocCommentWithConstantValue

namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    public class DiagnosticSignalCsvSerializer
    {
        /// <summary>
        /// Public and mutable: GetValues writes the bag number only for a header that is a
        /// SimpleCsvHeader whose Text equals this value. Any other non-diagnostic header yields
        /// "???".
        /// </summary>
        public static string SignalNumberHeader = "Signalno";
        private CultureInfo _cultureInfo;
        private string _delimiter;
        private List<CsvHeader> _headers;

        /// <summary>
        /// Every argument is optional. A null culture falls back to the reports culture, a null
        /// delimiter leaves the culture's list separator to be picked lazily, and null headers
        /// leave the default columns to be built on first access. Given headers are copied into a
        /// new list, so later changes to the caller's sequence do not affect this instance.
        /// </summary>
        public DiagnosticSignalCsvSerializer(CultureInfo cultureInfo = null, string delimiter = null, IEnumerable<CsvHeader> headers = null)
        {
            CultureInfo = cultureInfo ?? InstrumentManager.Contracts.Conventions.Formatting.ReportsCulture;
            Delimiter = delimiter;
            if (headers != null)
            {
                Headers = new List<CsvHeader>(headers);
            }
        }

        /// <summary>
        /// Written in place of a cell whose converter returns null. On reading, a column made up
        /// only of this text is dropped, and any single cell equal to it is not restored.
        /// </summary>
        public string EmptyEntryText { get; set; } = "-0";

        /// <summary>
        /// Null can be assigned, so the getter falls back to the reports culture again instead of
        /// returning null.
        /// </summary>
        protected CultureInfo CultureInfo { get => _cultureInfo ?? (_cultureInfo = InstrumentManager.Contracts.Conventions.Formatting.ReportsCulture); set => _cultureInfo = value; }

        /// <summary>
        /// Resolved lazily so that a culture set after construction still decides the separator;
        /// e.g. a culture whose list separator is ";" gives semicolon-separated rows. Once read,
        /// the value is cached, so a later culture change no longer alters it.
        /// </summary>
        public string Delimiter { get => _delimiter ?? (_delimiter = CultureInfo.TextInfo.ListSeparator); set => _delimiter = value; }

        public List<CsvHeader> Headers
        {
            get
            {
                // Default columns are the signal-number column followed by one column per
                // combination of path type, signal type and transducer direction, with direction
                // varying fastest. This order is the column order of Serialize and, when headers
                // are not read, the column order Deserialize expects.
                if (_headers == null)
                {
                    _headers = new List<CsvHeader>
                              {
                                  "Signalno",
                              };
                    foreach (var pathType in (PathType[])Enum.GetValues(typeof(PathType)))
                        foreach (var signal in Enum.GetValues(typeof(SignalType)).OfType<SignalType>().OrderBy(s => s == SignalType.Raw ? 0 : (ushort)s + 1))
                            foreach (var direction in (TransducerType[])Enum.GetValues(typeof(TransducerType)))
                            {
                                _headers.Add(new DiagnosticSignalCsvHeader(new DiagnosticSignalHeader(signal, pathType, direction)));
                            }
                }

                return _headers;
            }
            set => _headers = value;
        }

        /// <summary>
        /// Tried in list order; the first whose CanConvert accepts the signal and sample index is
        /// used both to write and to restore that cell. These entries tie sample indices 0 to 9 of
        /// the Raw AB and Raw BA signals to detection data keys.
        /// </summary>
        public List<DiagnosticSignalTextConverter> Converters { get; set; } = new List<DiagnosticSignalTextConverter>
                                                                              {
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 0, DiagnosticDataKeys.ZoomStartAbRd),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 1, DiagnosticDataKeys.DemodTAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 2, DiagnosticDataKeys.SnrAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 3, DiagnosticDataKeys.DemodDtPtCorAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 4, DiagnosticDataKeys.DemodZCrossAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 5, DiagnosticDataKeys.XInterceptAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 6, DiagnosticDataKeys.EnvSlopeAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 7, DiagnosticDataKeys.PktSkipAb),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 8, string.Empty),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.AB, 9, string.Empty),

                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 0, DiagnosticDataKeys.ZoomStartBaRd),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 1, DiagnosticDataKeys.DemodTBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 2, DiagnosticDataKeys.SnrBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 3, DiagnosticDataKeys.DemodDtPtCorBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 4, DiagnosticDataKeys.DemodZCrossBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 5, DiagnosticDataKeys.XInterceptBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 6, DiagnosticDataKeys.EnvSlopeBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 7, DiagnosticDataKeys.PktSkipBa),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 8, string.Empty),
                                                                                  new DetectionDataSubstitutionConverter(SignalType.Raw, TransducerType.BA, 9, string.Empty),
                                                                              };

        /// <summary>
        /// The header row is written only when appendHeaders is true, so several models can be
        /// appended to one writer under a single header.
        /// </summary>
        public async Task Serialize(TextWriter writer, DiagnosticSignalModel model, bool appendHeaders = true)
        {
            if (appendHeaders)
            {
                await AppendRow(writer, GetHeaders()).ConfigureAwait(false);
            }

            // Bags are numbered from 1 in the first column, and Deserialize groups rows by that
            // number.
            for (var index = 0; index < model.SignalBags.Count; index++)
            {
                var signalBag = model.SignalBags[index];
                // Row count per bag is the longest Ab or Ba array among its entries, with null
                // arrays counting as zero. E.g. arrays of lengths 100, 250 and null give 250 rows,
                // and the shorter signal still gets a cell at each of those indices.
                for (var raw = 0; raw < signalBag.Max(s => Math.Max(s.Ab?.Length ?? 0, s.Ba?.Length ?? 0)); raw++)
                {
                    await AppendRow(writer, GetValues(index + 1, raw, signalBag)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Yields one DiagnosticSignal per diagnostic column in column order, skipping every other
        /// kind of header.
        /// </summary>
        protected IEnumerable<DiagnosticSignal> GetSignals(DiagnosticSignalBag source)
        {
            return Headers.OfType<DiagnosticSignalCsvHeader>()
                .Select(csv => source.ToDiagnosticSignal(csv.Header));
        }

        /// <summary>
        /// Header text is each header's ToString, which is also the text Deserialize compares
        /// against, ignoring case.
        /// </summary>
        protected IEnumerable<string> GetHeaders()
        {
            foreach (var csvHeader in Headers)
            {
                yield return csvHeader.ToString();
            }
        }

        /// <summary>
        /// Yields exactly one cell per header, so every data row has the same column count as the
        /// header row.
        /// </summary>
        private IEnumerable<string> GetValues(int signalNumber, int dataIndex, DiagnosticSignalBag signalBag)
        {
            foreach (var csv in Headers)
            {
                if (csv is DiagnosticSignalCsvHeader diagnosticData)
                {
                    var data = signalBag.ToDiagnosticSignal(diagnosticData.Header);
                    // Chosen per cell because a converter may accept only some sample indices of a
                    // signal. The default singleton handles every index no listed converter
                    // accepts.
                    var converter = Converters.FirstOrDefault(r => r.CanConvert(data, dataIndex)) ?? DefaultDiagnosticSignalTextConverter.Singleton;
                    yield return converter.Convert(data, dataIndex, CultureInfo) ?? EmptyEntryText;
                }
                else if ((csv as SimpleCsvHeader)?.Text == SignalNumberHeader)
                {
                    yield return signalNumber.ToString(CultureInfo);
                }
                else
                {
                    // A header that is neither a diagnostic column nor the signal-number column
                    // still gets a cell, so later columns stay aligned.
                    yield return "???";
                }
            }
        }

        private async Task AppendRow(TextWriter writer, IEnumerable<string> values)
        {
            // The delimiter goes before every value except the first, so a row has no leading or
            // trailing separator; e.g. "1", "5", "-0" with ";" becomes 1;5;-0.
            var addDelimiter = false;
            foreach (var value in values)
            {
                if (addDelimiter)
                {
                    await writer.WriteAsync(Delimiter).ConfigureAwait(false);
                }
                else
                {
                    addDelimiter = true;
                }

                await writer.WriteAsync(value).ConfigureAwait(false);
            }

            await writer.WriteLineAsync().ConfigureAwait(false);
            // Flushed after each row, so completed rows reach the underlying writer even if a
            // later row fails.
            await writer.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// With readHeaders false, the first line is treated as data, and columns must follow the
        /// order of the current Headers.
        /// </summary>
        public async Task<DiagnosticSignalModel> Deserialize(TextReader reader, bool readHeaders = true)
        {
            var model = new DiagnosticSignalModel();
            var headers = Headers;
            if (readHeaders)
            {
                var headerRow = await ReadRow(reader).ConfigureAwait(false);
                headers = new List<CsvHeader>();
                // Each header cell is matched to a configured header by its text, ignoring case.
                // Unmatched text becomes a SimpleCsvHeader, so its column keeps its position but
                // its cells are ignored.
                foreach (var header in headerRow)
                {
                    var matchingHeader = Headers.FirstOrDefault(h => string.Equals(header, h.ToString(), StringComparison.OrdinalIgnoreCase));
                    headers.Add(matchingHeader ?? new SimpleCsvHeader(header));
                }
            }

            // Maps bag number to header to cell texts in row order; a cell's position in its list
            // becomes its sample index.
            var signalGroup = new Dictionary<int, Dictionary<DiagnosticSignalHeader, List<string>>>();
            // ReadRow returns null at end of input, which ends the loop.
            for (string[] row; (row = await ReadRow(reader).ConfigureAwait(false)) != null;)
            {
                // The first cell is always taken as the bag number, whatever header sits above it.
                // Rows where it does not parse as an integer, such as blank lines, are skipped.
                if (int.TryParse(row[0], out var signalBagNumber))
                {
                    if (!signalGroup.TryGetValue(signalBagNumber, out var groupValue))
                    {
                        signalGroup[signalBagNumber] = groupValue = new Dictionary<DiagnosticSignalHeader, List<string>>();
                    }

                    for (var j = 0; j < row.Length; j++)
                        if (headers[j] is DiagnosticSignalCsvHeader diagnosticHeader)
                        {
                            if (!groupValue.TryGetValue(diagnosticHeader.Header, out var sigGroup))
                            {
                                groupValue[diagnosticHeader.Header] = sigGroup = new List<string>();
                            }

                            sigGroup.Add(row[j]);
                        }
                }
            }

            // Bags are created in ascending bag-number order, so gaps in the numbering collapse;
            // e.g. numbers 2 and 5 become the first and second bag.
            foreach (var signalMember in signalGroup.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value))
            {
                var signalBag = new DiagnosticSignalBag();
                model.SignalBags.Add(signalBag);
                foreach (var valueKvp in signalMember)
                {
                    // A column whose cells all equal EmptyEntryText for this bag produces no
                    // signal at all.
                    if (!valueKvp.Value.All(v => v == EmptyEntryText))
                    {
                        var key = valueKvp.Key;
                        // Signals with the same signal type and path type share one container
                        // holding one array per direction. The container is created when the first
                        // of its directions is seen.
                        var info = signalBag.TryGet(key.SignalType, key.PathType);
                        if (info == null)
                        {
                            info = new DiagnosticSignalContainer
                                   {
                                       Parameters = new DiagnosticSignalInfo
                                                    {
                                                        PathType = key.PathType,
                                                        SignalType = key.SignalType,
                                                        DetectionData = new List<NamedBasicMeterValue>(),
                                                    },
                                   };
                            signalBag.Set(info);
                        }

                        // The array is sized to the full cell count before converters restore
                        // values at their indices.
                        info[key.Direction] = new ushort[valueKvp.Value.Count];
                        var signalData = info.ToDiagnosticSignal(key.Direction);
                        var matchingConvert = 0;
                        for (var i = 0; i < valueKvp.Value.Count; i++)
                        {
                            var dataAsString = valueKvp.Value[i];
                            // Converter choice follows the same rule as GetValues, so each cell is
                            // restored by the converter that accepts its index.
                            var converter = Converters.FirstOrDefault(r => r.CanConvert(signalData, i)) ?? DefaultDiagnosticSignalTextConverter.Singleton;
                            if (!string.IsNullOrEmpty(dataAsString) && dataAsString != EmptyEntryText)
                            {
                                converter.Restore(valueKvp.Value[i], signalData, i, CultureInfo);
                                // Records the last index that held a real value; it is used below
                                // to trim trailing empty cells.
                                matchingConvert = i;
                            }
                        }

                        // Trailing empty or EmptyEntryText cells are cut off: with 10 cells and
                        // the last real value at index 6, the array becomes 7 long and
                        // PointsNumber is set to 7. If no cell held a real value, matchingConvert
                        // stays 0 and one element is kept.
                        if (matchingConvert + 1 < valueKvp.Value.Count)
                        {
                            var restoredSignalList = info[key.Direction].Take(matchingConvert + 1).ToArray();
                            info[key.Direction] = restoredSignalList;
                            info.Parameters.PointsNumber = restoredSignalList.Length;
                        }
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Splits on the whole delimiter string with StringSplitOptions.None, so empty cells are
        /// kept and positions line up with the headers. Returns null once the reader has no more
        /// lines.
        /// </summary>
        private async Task<string[]> ReadRow(TextReader reader)
        {
            return (await reader.ReadLineAsync().ConfigureAwait(false))
                ?.Split(new[]
                        {
                            Delimiter,
                        }, StringSplitOptions.None);
        }
    }
}
