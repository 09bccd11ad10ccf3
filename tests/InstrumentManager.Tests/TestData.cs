using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Logging;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using Xunit;

// the meter tests time their replies: they run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstrumentManager.Tests
{
    /// <summary>The data files under 002_CYRORIX/configs (copied to the output) and the meter built on them.</summary>
    internal static class TestData
    {
        public const string Uim240 = "UIM/UIM_2.4.0_ParamsWClassNames.xml";
        public const string MetricLog = "Simulation/Metric.csv";

        /// <summary>
        /// Relative to the test binary, so the tests do not depend on the working directory.
        /// </summary>
        public static string PathOf(string file) => Path.Combine(AppContext.BaseDirectory, "configs", file);

        public static ParameterContainerDto Definition(string file = Uim240)
        {
            using var stream = File.OpenRead(PathOf(file));
            return ParameterContainerDto.Deserialize(stream);
        }

        /// <summary>
        /// Single throws when no parameter has the name or when two groups both hold it.
        /// </summary>
        public static ParameterModel Parameter(this MeterState state, string name) =>
            state.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == name);

        /// <summary>A meter model on the simulator replaying <paramref name="log"/>, as the program joins them.</summary>
        public static MeterModel SimulatedMeter(ParameterContainerDto dto, Stream log) =>
            new MeterModel(new MeterStateContainer { Current = dto.FromDto() },
                new SimulationModeConcurrentConnection(new SimulationModeConnection(dto, log)),
                new ModbusMeterSerializer(), MeterLoggerManager.Factory);

        /// <summary>Reads the meter until <paramref name="ready"/> holds (the simulator writes rows in the background).</summary>
        public static async Task ReadUntil(MeterModel meter, Func<MeterState, bool> ready)
        {
            // Polls about every 20 ms for up to 5 s. do/while always does one read first, and the
            // last pass may end a little past 5 s.
            var watch = Stopwatch.StartNew();
            do
            {
                await meter.ReadValues(false, 1, CancellationToken.None);
                if (ready(meter.State.Current))
                    return;
                await Task.Delay(20);
            } while (watch.Elapsed < TimeSpan.FromSeconds(5));
            // A timeout instead of a hang when the awaited row never shows.
            throw new TimeoutException("the simulated meter did not reach the expected state");
        }
    }
}
