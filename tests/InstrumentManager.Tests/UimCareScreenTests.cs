/*
 * Builds small four-path meter states from inline parameter XML, averages them into a reference
 * case inside diagnostic settings, and runs the UIM Care checks on the averaged state. The first
 * test checks the VoS results against that reference. The second writes the settings to a
 * temporary JSON file, reads them back with Newtonsoft.Json, and checks that the reference case,
 * its derived ratios, the reference lookup by VoG and a default limit come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels;
using Newtonsoft.Json;
using Xunit;

namespace InstrumentManager.Tests
{
    // The UIM Care screen's view models hold WPF types, so these tests take the path of UimCareViewModel
    // (CreateItems/Refresh, CreateFromConnectedDevice, ExportSelectedReferenceCase, ImportReferenceCase) through the
    // core classes it calls.
    public class UimCareScreenTests
    {
        /// <summary>
        /// Writes one read-only float parameter whose Elements count is the number of values. The
        /// values are joined with the invariant culture, so 340.4 stays "340.4" rather than "340,4"
        /// under a comma-decimal locale.
        /// </summary>
        private static string Parameter(string name, int id, int modbusId, params double[] values) =>
            $@"<Parameter Name=""{name}"" RW=""R"" Elements=""{values.Length}""><Type>F</Type><ID>{id}</ID>" +
            $@"<Value>{string.Join(",", values.Select(x => x.ToString(CultureInfo.InvariantCulture)))}</Value><ModbusID>{modbusId}</ModbusID></Parameter>";

        // A recorded 4-path meter state: VoG, VoS and the per-path raw VoG/VoS around them.
        private static MeterState State(double vog, double vos)
        {
            // Raw VoG is 2% low on paths 1 and 4 and 2% high on paths 2 and 3. Raw VoS is 0.1 low
            // or high on the same paths. For example, State(10, 340.4) gives VOGRaw 9.8, 10.2,
            // 10.2, 9.8 and VOSRaw 340.3, 340.5, 340.5, 340.3.
            var xml = @"<ParameterContainer Version=""1.0.7"" GroupCount=""1""><ParameterGroup Name=""Velocity"" ParameterCount=""5"" GroupID=""1"">" +
                      Parameter("VOGCor", 1, 1005, vog) + Parameter("VOSAvg", 2, 1007, vos) + Parameter("ProfileSymmetry", 3, 1011, 1.1, 1.0) +
                      Parameter("VOGRaw", 4, 1015, vog * 0.98, vog * 1.02, vog * 1.02, vog * 0.98) +
                      Parameter("VOSRaw", 5, 1023, vos - 0.1, vos + 0.1, vos + 0.1, vos - 0.1) + "</ParameterGroup></ParameterContainer>";
            // Reads the XML through the same Deserialize call that reads definition files, via a
            // UTF-8 MemoryStream, then converts the DTO into a MeterState.
            return ParameterContainerDto.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))).FromDto();
        }

        /// <summary>
        /// Makes one reference case per state, averages them, and stores the AGA10 speed of sound
        /// on both the reference and the settings.
        /// </summary>
        private static DiagnosticSettings SettingsFrom(IEnumerable<MeterState> history, double vosAga10)
        {
            var reference = ReferenceCase.GetAverage(history.Select(ReferenceCase.FromState).ToList());
            reference.VosAga10 = vosAga10;
            var settings = DiagnosticSettings.CreateDefault();
            settings.VosAga10 = vosAga10;
            // The averaged case is the only forward-flow reference value, so every lookup by VoG
            // lands on it.
            settings.ForwardFlowReferenceValues.Values.Add(reference);
            return settings;
        }

        // As UimCareViewModel.Refresh: the tests run on the average of the collected states
        private static Dictionary<string, UimCareState> Run(DiagnosticSettings settings, IList<MeterState> states) =>
            UimCareTests.Run(new UimCare { Settings = settings }, states.CreateAverageState()).ToDictionary(x => x.Key, x => x.Value.State);

        [Fact]
        public void TestsOnAveragedHistoryCompareWithTheReferenceCase()
        {
            // The averages are VoG (10 + 10.2 + 9.8) / 3 = 10 and VoS (340.4 + 340.6 + 340.5) / 3
            // = 340.5. The averaged state therefore equals the reference, and every VoS check is
            // expected to pass.
            var history = new List<MeterState> { State(10, 340.4), State(10.2, 340.6), State(9.8, 340.5) };
            var settings = SettingsFrom(history, 340);

            var results = Run(settings, history);
            Assert.Equal(UimCareState.Passed, results["VoS"]);
            Assert.All(Enumerable.Range(1, 4), p => Assert.Equal(UimCareState.Passed, results["VoS ratio Path" + p]));

            // VoS 341.8 is 1.3 above the reference's 340.5 and is expected to alarm. VoS 341.2 is
            // 0.7 above and is expected to warn.
            Assert.Equal(UimCareState.Alarm, Run(settings, new[] { State(10, 341.8) })["VoS"]);
            Assert.Equal(UimCareState.Warning, Run(settings, new[] { State(10, 341.2) })["VoS"]);
            // VoS here matches the reference; only the VoG of 0.2 differs, and the test expects
            // the check to be ignored.
            Assert.Equal(UimCareState.Ignore, Run(settings, new[] { State(0.2, 340.5) })["VoS"]);
        }

        [Fact]
        public void ReferenceCaseCreatedFromHistorySurvivesExportAndImport()
        {
            // The reference averages to VoG (10 + 12) / 2 = 11 and VoS (340.4 + 340.6) / 2 =
            // 340.5, the values asserted below.
            var settings = SettingsFrom(new[] { State(10, 340.4), State(12, 340.6) }, 340);
            settings.ForwardFlowReferenceValues.Values[0].Description = "commissioning";
            // A GUID in "N" format gives a file name of 32 hex digits. The file is deleted before
            // the asserts run.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, JsonConvert.SerializeObject(settings, Formatting.Indented), Encoding.UTF8);
            var imported = JsonConvert.DeserializeObject<DiagnosticSettings>(File.ReadAllText(file));
            File.Delete(file);

            var reference = imported.ForwardFlowReferenceValues.Values.Single();
            Assert.Equal(("commissioning", 11.0, 340.5, 340.0), (reference.Description, reference.VoG, reference.VosReference, reference.VosAga10));
            // The Path2 ratio is compared against the ratio from the settings before export, not
            // against a fixed number.
            Assert.Equal(settings.ForwardFlowReferenceValues.Values[0].GetVosRatio(PathType.Path2), reference.GetVosRatio(PathType.Path2));
            // Looking up VoG 11, the one case's VoG, is expected to give back its VosReference of
            // 340.5.
            Assert.Equal(340.5, imported.ForwardFlowReferenceValues.CalculateReferenceValue(11, "VoS_reference"));
            // The test never sets this limit, so it checks that a default from CreateDefault
            // survives the round trip.
            Assert.Equal(0.15, imported.Limits.VosWarningMax);
        }
    }
}
