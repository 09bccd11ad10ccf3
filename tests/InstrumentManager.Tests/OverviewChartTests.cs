using System;
using System.Linq;
using CYRORIX.modals;
using CYRORIX.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Contracts.Services;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.ViewModels.StatusDetailsViewModels;
using CYRORIX.ViewModels.ChartViewModels;
using CYRORIX.ViewModels.TimeSeries;
using Xunit;

namespace InstrumentManager.Tests
{
    // The Overview tab's chart and status view models fed, as the device's parameter tables feed them,
    // with the value lists (ReplacingCollection) of recorded values
    public class OverviewChartTests
    {
        // every value also goes into its parameter's history, which stamps it with the program's time service
        private class ClockTimeService : ITimeService
        {
            /// <summary>
            /// Real time is enough; no test here checks the stamps.
            /// </summary>
            public DateTime GetCurrentTime() => DateTime.Now;
        }

        public OverviewChartTests()
        {
            // The container is shared by every test in the process, and xUnit makes a new instance
            // per test, so registering a second time is avoided.
            if (!SimpleIoc.Default.IsRegistered<ITimeService>())
                SimpleIoc.Default.Register<ITimeService>(() => new ClockTimeService());
        }

        [Fact]
        public void HistoryChartCanLoseItsSelectedGroup()
        {
            var history = new ParameterHistoryGroupCollectionViewModel();
            var group = new ParameterHistoryGroupViewModel { AxisYDetails = { new AxisDetails("Qline", false, double.NaN, double.NaN) } };
            history.Add(group);
            history.SelectedGroup = group;
            history.SelectedGroup = null; // the group list does this when the device's cleanup empties the groups
            Assert.Null(history.SelectedGroup);
        }

        [Fact]
        public void VoGChartShowsEachPathAndItsRatioToTheOtherPaths()
        {
            var values = new ReplacingCollection();
            var vog = new VoGViewModel(null) { Source = values };

            // Replace sets all four paths in one step.
            values.Replace(new[] { "10", "20", "30", "40" });

            Assert.Equal(new[] { 10d, 20d, 30d, 40d }, vog.Select(p => p.Value).ToArray());
            Assert.Equal(10d, vog.P1.TransformedValue);

            vog.IsRatio = true;

            // a path's ratio is its value over the mean of the other paths
            Assert.Equal(10d / 30d, vog.P1.TransformedValue, 9);
            // P1 is 10 over the mean of 20, 30 and 40. P4 is 40 over the mean of 10, 20 and 30.
            // The precision of 9 digits allows for 10/30 not being exact.
            Assert.Equal(40d / 20d, vog.P4.TransformedValue, 9);
        }

        [Fact]
        public void VoGErrorValuesAreLeftOutOfTheRatioOfTheOtherPaths()
        {
            var values = new ReplacingCollection();
            var vog = new VoGViewModel(null) { Source = values, IsRatio = true };

            // 99999 is above the VoG error threshold (9999.999): the path shows an error
            values.Replace(new[] { "10", "99999", "30", "20" });

            Assert.True(vog.P2.IsError);
            // P2 is left out, so P1 is 10 over the mean of 30 and 20, which is 25.
            Assert.Equal(10d / 25d, vog.P1.TransformedValue, 9);
        }

        [Fact]
        public void ValuesFollowTheRecordedValuesAsTheyChange()
        {
            var values = new ReplacingCollection();
            var performance = new PerformanceViewModel(null) { Source = values };

            values.Replace(new[] { "100", "90", "80", "70" });
            // Only P2 differs, so this checks that a single changed element reaches the view
            // model.
            values.ReplaceIfDifferent(new[] { "100", "60", "80", "70" });

            Assert.Equal(60d, performance.P2.Value);
            Assert.Equal("60", performance.P2.FormattedValue);
        }

        [Fact]
        public void VoSScaleRoundsUpToTheChartSettingsMaximum()
        {
            // Registered only once per process; MaxX lists the chart maxima, and 350.5 falls
            // between 200 and 400.
            if (!SimpleIoc.Default.IsRegistered<ChartSettingsCollection>())
                SimpleIoc.Default.Register(() => new ChartSettingsCollection
                {
                    new ChartSettings { Chart = "VoS", MaxX = "1,2.5,5,10,25,50,100,150,200,400,800" }
                });
            var values = new ReplacingCollection();
            var vos = new VoSViewModel(null) { CollectionName = "VoS", Source = values };

            values.Replace(new[] { "340", "345", "350", "342" });

            // the sliding maximum (highest recent value + 0.5 = 350.5) shows as the next chart maximum
            Assert.Equal(400d, vos.SlidingMaxValue);
        }

        [Fact]
        public void DetectionPointDeltaIsCorrectedPointMinusZeroCrossing()
        {
            var dtPtCor = new ReplacingCollection();
            var zCross = new ReplacingCollection();
            var delta = new DetPointDeltaSeriesViewModel();
            delta.DemodDtPtCor.Source = dtPtCor;
            delta.DemodZCross.Source = zCross;

            zCross.Replace(new[] { "100", "200", "300", "400" });
            dtPtCor.Replace(new[] { "103", "198", "300", "410" });

            // 103 - 100, 198 - 200, 300 - 300, 410 - 400.
            Assert.Equal(new[] { 3d, -2d, 0d, 10d }, new[] { delta.P1.Value, delta.P2.Value, delta.P3.Value, delta.P4.Value });
        }

        [Fact]
        public void TotalizerJoinsItsIntegralAndFractionRegisters()
        {
            var values = new ReplacingCollection();
            var total = new IntergalFractionParameterViewModel(null) { Source = values };

            values.Replace(new[] { "1234", "5678" });

            // The fraction register 5678 becomes .5678 after the integral part 1234.
            Assert.Equal(1234.5678, total.P1.Value, 9);
            Assert.Equal("1234.5678", total.TextValue);
        }

        [Fact]
        public void StatusDetailsDecodeTheOverallStatusBits()
        {
            var details = new StatusDetailsViewModel();

            // first register: warning (bit 0) and calibration switch (bit 2); second register: error (bit 1)
            details.OverallStatusSource = new ReplacingCollection { "5", "2" };

            Assert.True(details.IsWarning);
            Assert.True(details.IsError);
            var items = details.OverallStatusCollection.ToDictionary(i => i.Name, i => i.Value);
            // an item is true (no alarm) while its bit is clear
            Assert.False(items["Warning"]);
            Assert.False(items["Error"]);
            Assert.False(items["Cal Switch"]);
            // Items whose bits are set in neither 5 nor 2 stay true.
            Assert.True(items["Prog CRC"]);
            Assert.True(items["Calibration Mode"]);
        }

        [Fact]
        public void StatusDetailsDecodeTheMeasurementBitsPerPathAndDirection()
        {
            var details = new StatusDetailsViewModel();

            // path 1: A-B has SNR (0x4) set, B-A has Delta T (0x200) set; path 2 clear in both directions
            details.AbSource = new ReplacingCollection { "0x4", "0" };
            details.BaSource = new ReplacingCollection { "0x200", "0" };

            var snr = details.MeasurementStatusCollection.Single(s => s.Name == "SNR");
            var deltaT = details.MeasurementStatusCollection.Single(s => s.Name == "Delta T");
            Assert.False(snr.Ab1);
            // Only B-A has no SNR bit, so it alone shows true.
            Assert.True(snr.Ba1);
            Assert.True(deltaT.Ab1);
            Assert.False(deltaT.Ba1);
            // a path is shown ok if either direction is clear
            Assert.True(snr.P1);
            Assert.True(snr.Ab2 && snr.Ba2 && snr.P2);
        }

        [Fact]
        public void UnreadableStatusCountsAsAllBitsSet()
        {
            var details = new StatusDetailsViewModel();

            // Text that cannot be parsed must show warning and error rather than a healthy meter.
            details.OverallStatusSource = new ReplacingCollection { "" };

            Assert.True(details.IsWarning);
            Assert.True(details.IsError);
            Assert.All(details.OverallStatusCollection, i => Assert.False(i.Value));
        }
    }
}
