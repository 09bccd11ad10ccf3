/*
 * Replays the metric log through a simulated meter. It checks that the meter state shows the first
 * logged row, and that verification passes against the same meter but fails once the parameter CRC
 * changes. Each header column is named Parameter[index], which drives a per-column comparison with
 * state.Parameter(name).Values[index]. Both sides are narrowed to float before comparing, so they
 * meet at the same precision.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using Xunit;

namespace InstrumentManager.Tests
{
    public class SimulationTests
    {
        [Fact]
        public async Task SimulatedMeterShowsTheFirstLoggedRowAndPassesVerification()
        {
            var rows = File.ReadAllLines(TestData.PathOf(TestData.MetricLog)).Select(r => r.Split(',')).ToArray();
            var header = rows[0];
            // A cell that does not parse becomes NaN, which never equals any value in the float
            // comparison below.
            var first = rows[1].Select(c => double.TryParse(c, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
            var meter = TestData.SimulatedMeter(TestData.Definition(), File.OpenRead(TestData.PathOf(TestData.MetricLog)));
            await meter.Connect();
            try
            {
                // the definition's MassFlow (14093.23) differs from the row's: once the last column shows, the row is in
                await TestData.ReadUntil(meter, s => (float)s.Parameter("MassFlow").Values[0].Numeric == (float)first[^1]);
                var state = meter.State.Current;
                // The loop starts at column 1, so column 0 is never compared.
                for (var i = 1; i < header.Length; i++)
                {
                    // A header such as MassFlow[0] splits into the parameter name and the element
                    // index.
                    var column = Regex.Match(header[i], @"^(.+)\[(\d+)\]$");
                    var value = state.Parameter(column.Groups[1].Value).Values[int.Parse(column.Groups[2].Value)];
                    Assert.True((float)first[i] == (float)value.Numeric, $"{header[i]}: {first[i]} logged, {value.Numeric} read");
                }
                // The SNR_BA columns are also checked through the state's SnrBa group, for four
                // paths.
                var snrBa = Enumerable.Range(0, 4).Select(p => (float)first[System.Array.IndexOf(header, $"SNR_BA[{p}]")]);
                Assert.Equal(snrBa, state.SnrBa.Values.Select(v => (float)v.Numeric));

                // reconnecting to the same meter passes; a meter with another parameter CRC does not
                await meter.CheckVerificationParameters(1, CancellationToken.None);
                // Overwriting ParamCRC in the state makes the next verification see a different
                // CRC and throw.
                state.TryGetValue<NumericMeterValue>(ModbusGroups.Status.ParamCRC).Numeric = 0x1234;
                await Assert.ThrowsAsync<MeterVerificationException>(() => meter.CheckVerificationParameters(1, CancellationToken.None));
            }
            finally
            {
                // Disconnecting in finally closes the meter even when an assertion fails.
                meter.Disconnect();
            }
        }
    }
}
