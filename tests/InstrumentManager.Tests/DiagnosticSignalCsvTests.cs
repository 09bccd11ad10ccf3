/*
 * Round-trips a diagnostic signal bag through DiagnosticSignalCsvSerializer with the invariant
 * culture. The bag's detection data is cloned from a meter state built from the test definition.
 * Zoom points must come back in full, and raw points from the eleventh on. Twelve detection
 * values, six for AB and six for BA, must match by key.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Models.DiagnosticSignalModels;
using InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization;
using InstrumentManager.Core.Utilities;
using Xunit;

namespace InstrumentManager.Tests
{
    public class DiagnosticSignalCsvTests
    {
        /// <summary>
        /// Twelve consecutive values from start. Each signal gets a distinct start, so swapped
        /// signals show up as mismatches.
        /// </summary>
        private static ushort[] Points(int start) => Enumerable.Range(start, 12).Select(i => (ushort)i).ToArray();

        /// <summary>
        /// Gives null when no entry has the key, and SingleOrDefault throws if two have it.
        /// </summary>
        private static string Text(DiagnosticSignalContainer signal, string key) =>
            signal.Parameters.DetectionData.SingleOrDefault(d => d?.Name == key)?.Value.ToString(null, CultureInfo.InvariantCulture);

        [Fact]
        public async Task SignalsAndDetectionDataSurviveCsvExportAndImport()
        {
            // detection data as MeterModel.ReadDiagnosticSignal takes it from the meter state
            var state = TestData.Definition().FromDto();
            // Each first value is cloned, so the bag does not share values with the state.
            var detection = state.DetectionData.Select(p => new NamedBasicMeterValue(p.Name, CloningService.Clone(p.Values[0]))).ToList();
            // Every signal type and path gets a length of 12, which matches the twelve points
            // assigned below.
            var bag = DiagnosticSignalBag.Create(detection, (type, path) => 12);
            var zoom = bag.TryGet(SignalType.Zoom, PathType.Path2);
            var raw = bag.TryGet(SignalType.Raw, PathType.Path1);
            (zoom.Ab, zoom.Ba, raw.Ab, raw.Ba) = (Points(100), Points(200), Points(300), Points(400));
            var model = new DiagnosticSignalModel();
            model.SignalBags.Add(bag);

            var serializer = new DiagnosticSignalCsvSerializer(CultureInfo.InvariantCulture);
            var csv = new StringWriter();
            await serializer.Serialize(csv, model);
            // Assert.Single also checks that the CSV yields exactly one bag.
            var imported = Assert.Single((await serializer.Deserialize(new StringReader(csv.ToString()))).SignalBags);

            var zoomBack = imported.TryGet(SignalType.Zoom, PathType.Path2);
            Assert.Equal(zoom.Ab, zoomBack.Ab);
            Assert.Equal(zoom.Ba, zoomBack.Ba);
            // the first ten cells of a raw signal carry the detection data instead of points
            var rawBack = imported.TryGet(SignalType.Raw, PathType.Path1);
            Assert.Equal(raw.Ab.Skip(10), rawBack.Ab.Skip(10));
            Assert.Equal(raw.Ba.Skip(10), rawBack.Ba.Skip(10));
            var keys = new[] { DiagnosticDataKeys.ZoomStartAbRd, DiagnosticDataKeys.DemodTAb, DiagnosticDataKeys.SnrAb, DiagnosticDataKeys.DemodDtPtCorAb,
                DiagnosticDataKeys.DemodZCrossAb, DiagnosticDataKeys.EnvSlopeAb, DiagnosticDataKeys.ZoomStartBaRd, DiagnosticDataKeys.DemodTBa,
                DiagnosticDataKeys.SnrBa, DiagnosticDataKeys.DemodDtPtCorBa, DiagnosticDataKeys.DemodZCrossBa, DiagnosticDataKeys.EnvSlopeBa };
            // Keys are compared in order, AB then BA, by their invariant text.
            Assert.Equal(keys.Select(k => Text(raw, k)), keys.Select(k => Text(rawBack, k)));
        }
    }
}
