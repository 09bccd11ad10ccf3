/*
 * Runs the logger against a simulated meter that replays a recorded metric log. Each cycle reads
 * the meter and then raises a state update, and the log is expected to write a row only for
 * updates that fall due by its interval. One test covers running, paused and stopped logs. Another
 * covers a log that ends itself at its end time and releases its file. A third checks how the
 * options schedule due times over a duration. Cycle and Update share _sinceUpdate, so every wait
 * is measured from the last reported state, not from the last read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIX.ViewModels.LoggingViewModels;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models;
using Xunit;

namespace InstrumentManager.Tests
{
    public class DeviceLoggingTests
    {
        /// <summary>
        /// The same culture formats the MassFlow text in Update, so the expected strings compare
        /// directly with the CSV cells.
        /// </summary>
        private static string Separator => Formatting.ReportsCulture.TextInfo.ListSeparator;

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with its own
        /// stopwatch.
        /// </summary>
        private readonly Stopwatch _sinceUpdate = new Stopwatch();

        /// <summary>
        /// One cycle of the live-data loop: read the meter, then report the updated state (as
        /// MainDeviceViewModel.RaiseLiveDataUpdated does) once <paramref name="seconds"/> have passed since the last report
        /// </summary>
        private async Task<string> Cycle(MeterModel meter, double seconds = 0)
        {
            await meter.ReadValues(false, 1, CancellationToken.None);
            // Example: with seconds 1.1 and 0.3 s since the last report, the cycle waits 0.8 s. If
            // the read alone took longer than 1.1 s, it does not wait.
            var wait = TimeSpan.FromSeconds(seconds) - _sinceUpdate.Elapsed;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait);
            return Update(meter);
        }

        /// <summary>Reports the state again at once (a cycle within the logging interval)</summary>
        private string Update(MeterModel meter)
        {
            _sinceUpdate.Restart();
            meter.State.RaiseStateUpdated();
            // The first MassFlow value, formatted as the log is expected to write it in its
            // MassFlow[0] column.
            return meter.State.Current.Parameter("MassFlow").Values[0].Numeric.ToString("g", Formatting.ReportsCulture);
        }

        private static string[][] Rows(string file) =>
            File.ReadAllLines(file).Select(line => line.Split(Separator)).ToArray();

        [Fact]
        public async Task LogOfSimulatedMeterHasHeaderAndARowPerIntervalWhileRunning()
        {
            var meter = TestData.SimulatedMeter(TestData.Definition(), File.OpenRead(TestData.PathOf(TestData.MetricLog)));
            await meter.Connect();
            // A fresh temporary name for each run, so runs never share a file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                var options = new LoggingOptionsViewModel { FullFilename = file, Interval = LoggingIntervalType.S1 };
                await meter.ReadValues(false, 1, CancellationToken.None);
                meter.State.RaiseStateUpdated(); // before the log: the state history takes the first state
                // The log starts in the running state as soon as it is created.
                var log = Logger.CreateLog(options, meter.State);
                Assert.Equal(LogState.eRunning, log.State);

                // An update right after creation is due and writes the first row.
                var logged = new List<string> { Update(meter) };
                Update(meter); // within the interval: no row
                // 1.1 s after the last report, the one-second interval has passed, so a second row
                // is due.
                logged.Add(await Cycle(meter, 1.1));

                log.State = LogState.ePaused;
                await Cycle(meter, 1.1); // paused: no row

                log.State = LogState.eRunning;
                // The paused cycle reported 1.1 s earlier, so on resuming, this immediate update
                // is already due and writes the third row.
                logged.Add(Update(meter));

                Logger.StopLog(log);
                await Cycle(meter, 1.1); // stopped: no row
                Assert.Equal(LogState.eStopped, log.State);

                var rows = Rows(file);
                // Date/Time, then one Name[i] column for each value of each parameter not flagged
                // DontLogValues, in group order.
                var expectedHeader = new[] { "Date/Time" }.Concat(meter.State.Current.ParameterGroups
                    .SelectMany(g => g.Parameters)
                    .Where(p => !p.Options.HasFlag(ParameterOptions.DontLogValues))
                    .SelectMany(p => Enumerable.Range(0, p.Values.Length).Select(i => $"{p.Name}[{i}]")));
                Assert.Equal(expectedHeader, rows[0]);
                // The header plus exactly the three updates collected in logged.
                Assert.Equal(1 + logged.Count, rows.Length);
                var massFlow = Array.IndexOf(rows[0], "MassFlow[0]");
                Assert.Equal(logged, rows.Skip(1).Select(r => r[massFlow]));
                var times = rows.Skip(1).Select(r => DateTime.Parse(r[0], Formatting.ReportsCulture)).ToArray();
                // OrderBy is stable, so equal timestamps still pass; only a later row carrying an
                // earlier time fails.
                Assert.Equal(times.OrderBy(t => t), times);
            }
            finally
            {
                meter.Disconnect();
                File.Delete(file);
            }
        }

        [Fact]
        public async Task LogStopsItselfAtItsEndTimeAndClosesTheFile()
        {
            var meter = TestData.SimulatedMeter(TestData.Definition(), File.OpenRead(TestData.PathOf(TestData.MetricLog)));
            await meter.Connect();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                await meter.ReadValues(false, 1, CancellationToken.None);
                meter.State.RaiseStateUpdated(); // before the log: the state history takes the first state
                // The log ends 3 s after it is created.
                var options = new LoggingOptionsViewModel
                {
                    FullFilename = file,
                    Interval = LoggingIntervalType.S1,
                    LogEndDateTime = DateTime.Now.AddSeconds(3)
                };
                var log = Logger.CreateLog(options, meter.State);
                Log finished = null;
                log.Finished += l => finished = l;

                // The first row is written at about 0 s. The cycle below writes a second row at
                // about 2.1 s, and the next row would come at about 3.1 s, after the end.
                Update(meter);
                Assert.Null(finished);
                await Cycle(meter, 2.1); // the next row would fall after the end time: this is the last one
                Assert.Same(log, finished);
                Assert.Equal(LogState.eStopped, log.State);

                await Cycle(meter, 1.1);
                // The header plus the two rows; the cycle after the stop added nothing.
                Assert.Equal(3, Rows(file).Length);
                // Opening with FileShare.None throws IOException if the log still held a handle on
                // the file.
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // the log closed its file
                }
            }
            finally
            {
                meter.Disconnect();
                File.Delete(file);
            }
        }

        [Fact]
        public void OptionsMakeARowDueEachIntervalUntilTheDurationEnds()
        {
            // A fixed start keeps every due time exact.
            var start = new DateTime(2026, 1, 1, 12, 0, 0);
            var options = new LoggingOptionsViewModel { Interval = LoggingIntervalType.S10, Duration = LoggingDurationType.M30 };
            options.SetStartLogTime(start);

            // The start is due, 5 s is not, and 10 s is the next due time.
            Assert.True(options.TryMoveNextLogTime(start));
            Assert.False(options.TryMoveNextLogTime(start.AddSeconds(5)));
            Assert.True(options.TryMoveNextLogTime(start.AddSeconds(10)));
            Assert.False(options.IsFinished());
            // With 10 s intervals over 30 minutes, 29:50 is the last due time, so the options
            // report finished after it.
            Assert.True(options.TryMoveNextLogTime(start.AddMinutes(29).AddSeconds(50)));
            Assert.True(options.IsFinished());

            // An unlimited duration never finishes; a time 300 days on is still due.
            var unlimited = new LoggingOptionsViewModel { Interval = LoggingIntervalType.M10, Duration = LoggingDurationType.Unlimited };
            unlimited.SetStartLogTime(start);
            Assert.True(unlimited.TryMoveNextLogTime(start.AddDays(300)));
            Assert.False(unlimited.IsFinished());
        }
    }
}
