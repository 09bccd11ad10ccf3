/*
 * Logs a simulated meter's state to a CSV through MeterLogManager, then checks that a second
 * simulated meter replaying that file reproduces every parameter's values. Settings of several
 * register kinds are written first so the log holds values that differ from the definition's. The
 * log file comes from LogFile, which takes the file dialog's place, and is deleted at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Models.Logging;
using Xunit;

namespace InstrumentManager.Tests
{
    public class MeterLogTests
    {
        /// <summary>Hands out the log file as the program's file dialog would.</summary>
        private class LogFile : IMeterDialogService
        {
            /// <summary>
            /// A fresh temporary name opened in Append mode; its Name is used later to replay and
            /// delete the file.
            /// </summary>
            public FileStream Stream { get; } = new FileStream(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"), FileMode.Append);
            public Task<StreamDetails> OpenAppendStream() => Task.FromResult(new StreamDetails(Stream, Stream.Name));
            /// <summary>
            /// The test supplies only the append stream; the other two requests throw.
            /// </summary>
            public Task<StreamDetails> OpenReadStream() => throw new NotSupportedException();
            public Task<StreamDetails> CreateStream() => throw new NotSupportedException();
        }

        [Fact]
        public async Task LoggedMeterStateIsReplayedBySimulator()
        {
            var dto = TestData.Definition();
            var meter = TestData.SimulatedMeter(dto, File.OpenRead(TestData.PathOf(TestData.MetricLog)));
            var state = meter.State.Current;
            // settings of each register kind: 16-bit hex, unsigned, float (TimeZoneDST is the last column)
            foreach (var (name, value) in new[] { ("SigPathMask", 0x000B), ("RepTime", 25), ("Pfs", 12.5), ("TimeZoneDST", -3.5) })
            {
                var setting = state.Parameter(name).Values[0];
                setting.Numeric = value;
                await meter.Write(setting, 1, CancellationToken.None);
            }
            var logFile = new LogFile();
            var log = new MeterLogManager(meter, new SimpleMeterLoggerFactory(logFile));
            await log.StartOrContinue();
            await meter.ReadValues(false, 1, CancellationToken.None);
            // Polls every 20 ms, for up to 5 s, until the log has processed at least one record.
            for (var watch = Stopwatch.StartNew(); log.ProcessedCount == 0 && watch.ElapsedMilliseconds < 5000;)
                await Task.Delay(20);
            log.Stop();
            meter.Disconnect();
            // CanWrite turns false once the stream is closed, so this checks that Stop released
            // the file.
            Assert.False(logFile.Stream.CanWrite, "Stop leaves the log file open");

            var replay = TestData.SimulatedMeter(dto, File.OpenRead(logFile.Stream.Name));
            await replay.Connect();
            try
            {
                // ReadUntil keeps reading the replay until TimeZoneDST shows the written -3.5.
                await TestData.ReadUntil(replay, s => s.Parameter("TimeZoneDST").Values[0].Numeric == -3.5);
                var logged = state.ParameterGroups.SelectMany(g => g.Parameters);
                // Zip pairs parameters by position, which holds because both states come from the
                // same definition dto.
                foreach (var (expected, actual) in logged.Zip(replay.State.Current.ParameterGroups.SelectMany(g => g.Parameters)))
                    Assert.True(expected.Values.Select(v => v.Numeric).SequenceEqual(actual.Values.Select(v => v.Numeric)),
                        $"{expected.Name}: {string.Join(" ", expected.Values.Select(v => v.Numeric))} logged, {string.Join(" ", actual.Values.Select(v => v.Numeric))} replayed");
            }
            finally
            {
                replay.Disconnect();
                File.Delete(logFile.Stream.Name);
            }
        }
    }
}
