/*
 * Exercises the Diagnostics tab view models over a meter state built from the test definition. The
 * first test covers how the access level, changed through AppConfig and a Messenger message, gates
 * tab visibility and signal types. The second covers how status bits are listed and filtered per
 * path and direction. The third saves two signal reads as a format 3 CSV and loads them back. The
 * access level and the current culture are global, so each test changes them inside try and
 * restores them in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CYRORIX.AppSettings;
using CYRORIX.modals;
using CYRORIX.ViewModels.DiagnosticsViewModels;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using OxyPlot;
using Xunit;

namespace InstrumentManager.Tests
{
    // The Diagnostics tab (meter care, meter status, signal settings).
    public class DiagnosticsTests
    {
        /// <summary>
        /// Each call builds a new state, so tests and views never share one.
        /// </summary>
        private static MeterStateContainer Meter() => new MeterStateContainer { Current = TestData.Definition().FromDto() };

        private static void SetAccess(UserAccessLevelType level)
        {
            // Sets the level, then broadcasts the change. View models react to the message, not to
            // the setting alone.
            AppConfig.Default.AccessSettings.Current = new UserAccessLevel { Level = level, Name = level.ToString() };
            Messenger.Default.Send(new UserAccessLevelChangedMessage(AppConfig.Default.AccessSettings.Current));
        }

        [Fact]
        public void DiagnosticsTabAndTheDAndDdSignalsNeedTheServiceLevel()
        {
            // Only the level is restored; the name becomes the level's text.
            var previous = AppConfig.Default.AccessSettings.Current;
            try
            {
                SetAccess(UserAccessLevelType.Default);
                var diagnostics = new DiagnosticsViewModel(new ObservableDictionary<ushort, ParameterDataRecord>(), Meter());
                Assert.False(diagnostics.IsVisible);
                // At the default level the tab is hidden and Zoom is the only signal type.
                Assert.Equal(new[] { "Zoom" }, diagnostics.MeterCare.AvailableSignalTypes.Select(x => x.SignalName));
                Assert.Equal("Zoom", diagnostics.MeterCare.SelectedSignalType.SignalName);

                var changed = new List<string>();
                diagnostics.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                // Raising the level to Service shows the tab, raises PropertyChanged for IsVisible
                // and adds the D and DD signals.
                SetAccess(UserAccessLevelType.Service);
                Assert.True(diagnostics.IsVisible);
                Assert.Contains(nameof(DiagnosticsViewModel.IsVisible), changed);
                Assert.Equal(new[] { "Zoom", "D", "DD" }, diagnostics.MeterCare.AvailableSignalTypes.Select(x => x.SignalName));
            }
            finally
            {
                SetAccess(previous.Level);
            }
        }

        [Fact]
        public void MeterStatusListsDiagnosticBitsOfTheMeterAndEveryPathAndDirection()
        {
            var status = new MeterStatusViewModel(Meter());
            var meterBits = Enum.GetValues(typeof(MeterStatus)).OfType<MeterStatus>().Count(x => x.IsDiagnosticBit());
            var pathBits = Enum.GetValues(typeof(PathTransducerStatus)).OfType<PathTransducerStatus>().Count(x => x.IsDiagnosticBit());
            // Meter bits plus path bits for each of four paths and two directions. For example, 5
            // meter bits and 6 path bits give 5 + 6 × 8 = 53 items.
            Assert.Equal(meterBits + pathBits * 4 * 2, status.Items.Count);

            // Filtering by path P2 and direction BA leaves one item per path bit.
            status.SelectedPath = "P2";
            status.SelectedType = "BA";
            Assert.Equal(pathBits, status.Items.Count);
            Assert.All(status.Items, x => Assert.Equal((PathType.Path2, "BA"), (x.PathType.Value, x.Type)));
            Assert.DoesNotContain(status.AvailableTypesFilter, x => x == "StatusBad");

            // an item is set in a state whose status register of its path and direction holds its bit
            var item = status.Items.First(x => x.PathType == PathType.Path2);
            var state = Meter().Current;
            var register = state.TryGetValue<NumericMeterValue>(item.RegisterId);
            // Setting the item's bits, plus bit 0, makes it active. Setting every other bit of 16
            // bits makes it inactive, and a null state gives null.
            register.Numeric = item.Filter | 0x1;
            Assert.True(item.GetValueFilter(state));
            register.Numeric = ~item.Filter & 0xFFFF;
            Assert.False(item.GetValueFilter(state));
            Assert.Null(item.GetValueFilter(null));
        }

        private static void FillSignal(MainMeterCareViewModel care, int path, double offset)
        {
            // 512 raw points per direction, AB rising and BA falling from offset, with X starting
            // at 1.
            for (var i = 0; i < 512; i++)
            {
                care.Raw.PointsAb[path].Add(new DataPoint(i + 1, offset + i));
                care.Raw.PointsBa[path].Add(new DataPoint(i + 1, offset - i));
            }

            // 100 zoom AB points rising by 0.5 and 100 DD BA points below zero. D is left empty.
            for (var i = 0; i < 100; i++)
            {
                care.Zoom.Ab.Points[path].Add(new DataPoint(i + 1, offset + 0.5 * i));
                care.DD.Ba.Points[path].Add(new DataPoint(i + 1, -offset - i - 1));
            }

            var ab = care.AdditionalData.Ab[path];
            (ab.ZoomStartRd, ab.DemodT, ab.Snr, ab.DetectionPoint, ab.ZeroCross, ab.InterceptX, ab.EnvSlope, ab.PktSkip) =
                ("1200", "2.5", (40 + offset).ToString(CultureInfo.InvariantCulture), 123.25, 130.5, "7.75", "0.125", "1");
            care.AdditionalData.Ba[path].Snr = "38";
        }

        [Fact]
        public void SignalsReadTwiceAreSavedAsSignalFileAndLoadedBack()
        {
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture writes '.' decimals, so the rows can be split on ','.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                // each signal read ends with AppendLine: the signals shown become the next line of the series
                var care = new MainMeterCareViewModel(Meter());
                FillSignal(care, 1, 0);
                care.AppendLine();
                // The charts are emptied between reads, so the second fill does not add to the
                // first; after two appends SelectedLine is 2.
                care.ClearCharts();
                FillSignal(care, 1, 2);
                care.AppendLine();
                Assert.Equal(2, care.SelectedLine);

                care.SaveWithFormat3(file);
                var rows = File.ReadAllLines(file).Select(r => r.Split(',')).ToArray();
                // The header plus 512 rows for each of the two reads.
                Assert.Equal(1 + 2 * 512, rows.Length);
                var rawAb2 = Array.IndexOf(rows[0], "RAWAB[2]");
                Assert.Equal(new[] { "RAWAB[2]", "RAWBA[2]", "ZOOMAB[2]", "ZOOMBA[2]", "DAB[2]", "DBA[2]", "DDAB[2]", "DDBA[2]" },
                    rows[0].Skip(rawAb2).Take(8));
                // the first rows of a raw signal carry the detection data, the points follow
                Assert.Equal(new[] { "1200", "2.5", "40", "123.25", "130.5", "7.75", "0.125", "1" }, rows.Skip(1).Take(8).Select(r => r[rawAb2]));
                // The third detection row of the BA raw column holds BA's Snr.
                Assert.Equal("38", rows[3][rawAb2 + 1]);
                // Row 11 is the point with i = 10 in read 1: raw AB 10 and BA -10. Row 10 is zoom
                // i = 9: 0.5 × 9 = 4.5.
                Assert.Equal(("10", "-10", "4.5", "-0"), (rows[11][rawAb2], rows[11][rawAb2 + 1], rows[10][rawAb2 + 2], rows[101][rawAb2 + 2]));
                // Row 513 starts read 2, with 2 in column 0. Its third row carries that read's
                // Snr, 40 + 2 = 42.
                Assert.Equal(("2", "42"), (rows[513][0], rows[515][rawAb2]));

                var loaded = new MainMeterCareViewModel(Meter());
                // LoadFromStream is not public, so it is found and called by reflection.
                var load = typeof(MainMeterCareViewModel).GetMethod("LoadFromStream", BindingFlags.Instance | BindingFlags.NonPublic);
                using (var stream = File.OpenRead(file))
                {
                    load.Invoke(loaded, new object[] { stream, file });
                }

                // After loading, two reads are held and the first is shown, so only moving forward
                // is possible.
                Assert.Equal((2, 1, false, true), (loaded.RepeatCount, loaded.SelectedLine, loaded.CanMovePrevious, loaded.CanMoveNext));
                Assert.Equal(("40", 123.25, 130.5, "38"), (loaded.AdditionalData.Ab[1].Snr, loaded.AdditionalData.Ab[1].DetectionPoint,
                    loaded.AdditionalData.Ab[1].ZeroCross, loaded.AdditionalData.Ba[1].Snr));
                // Past the ten detection rows, raw AB holds the first read's values 10 to 511.
                Assert.Equal(Enumerable.Range(10, 502).Select(i => (double)i), loaded.Raw.PointsAb[1].Skip(10).Select(p => p.Y));
                // care still shows the second read, whose zoom values are 2 higher than the first
                // read's.
                Assert.Equal(care.Zoom.Ab.Points[1].Select(p => p.Y).Select(y => y - 2), loaded.Zoom.Ab.Points[1].Select(p => p.Y));
                Assert.Equal(100, loaded.DD.Ba.Points[1].Count);
                // D was never filled, so nothing comes back for it.
                Assert.Empty(loaded.D.Ab.Points[1]);

                // Moving forward shows the second read, which has Snr 42 and is the last line.
                loaded.NextCommand.Execute(null);
                Assert.Equal(("42", false), (loaded.AdditionalData.Ab[1].Snr, loaded.CanMoveNext));
                Assert.Equal(care.Zoom.Ab.Points[1].Select(p => p.Y), loaded.Zoom.Ab.Points[1].Select(p => p.Y));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}
