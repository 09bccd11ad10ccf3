using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.IO.Modbus.ModbusAdapters;
using InstrumentManager.Core.Logging;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.StandIns;
using Xunit;
using BusProtocolErrors = ZenveTro.Modbus.Master.BusProtocolErrors;

namespace InstrumentManager.Tests
{
    public class ModbusMeterTests
    {
        private const byte Slave = 1;
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

        private const string Definition = @"<ParameterContainer Version=""1.0.7"" GroupCount=""2"">
  <ParameterGroup Name=""Velocity"" ParameterCount=""2"" GroupID=""1"">
    <Parameter Name=""VOSAvg"" RW=""R"" Elements=""1""><Type>F</Type><ID>1</ID><Value>343.25</Value><ModbusID>1007</ModbusID></Parameter>
    <Parameter Name=""SNR_AB"" RW=""R"" Elements=""4""><Type>I</Type><ID>2</ID><Value>41,-3,39,40</Value><ModbusID>1095</ModbusID></Parameter>
  </ParameterGroup>
  <ParameterGroup Name=""GeneralOptions"" ParameterCount=""2"" GroupID=""2"">
    <Parameter Name=""TotalMode"" RW=""RW"" Elements=""1""><Type>U</Type><ID>3</ID><Value>7</Value><ModbusID>12602</ModbusID></Parameter>
    <Parameter Name=""LowFlowCutoff"" RW=""RW"" Elements=""1""><Type>F</Type><ID>4</ID><Value>1.5</Value><ModbusID>12603</ModbusID></Parameter>
  </ParameterGroup>
</ParameterContainer>";

        private static Stream DefinitionFile() => new MemoryStream(Encoding.UTF8.GetBytes(Definition));

        private static MeterStandIn StartMeter() => new MeterStandIn(DefinitionFile(), Slave);

        // The program joins these as 002's ModbusConnectionFactory.Create does: the adapter for the settings' type,
        // Initialize(), then the concurrent connection.
        private static MeterModel Model(ModbusConnectionAdapter adapter)
        {
            adapter.Initialize();
            var state = new MeterStateContainer { Current = ParameterContainerDto.Deserialize(DefinitionFile()).FromDto() };
            return new MeterModel(state, new ConcurrentMeterConnection(adapter), new ModbusMeterSerializer(), MeterLoggerManager.Factory);
        }

        // TcpPort is a short, as in the native library; ports above 32767 pass as their two's complement.
        private static ModbusConnectionSettings Tcp(int port) =>
            new ModbusConnectionSettings("tcp", TimeSpan.FromSeconds(2), Slave, null, 19200, tcpPort: unchecked((short)port), retryPolicy: 0);

        private static List<NumericMeterValue> Values(MeterModel model) =>
            model.State.Current.ParameterGroups.SelectMany(g => g.Parameters).SelectMany(p => p.Values).ToList();

        /// <summary>
        /// Zeroing first means a value that was not read cannot pass as the expected one.
        /// </summary>
        private static async Task<double[]> ReadAll(MeterModel model)
        {
            var values = Values(model);
            values.ForEach(v => v.Numeric = 0);
            await model.ReadValues(false, Slave, CancellationToken.None).WaitAsync(Limit);
            return values.Select(v => v.Numeric).ToArray();
        }

        private static async Task ReadWriteAndReadBack(MeterModel model)
        {
            await model.Connect().WaitAsync(Limit);
            // The order follows the definition: VOSAvg, the four SNR_AB elements, TotalMode,
            // LowFlowCutoff.
            Assert.Equal(new[] { 343.25, 41, -3, 39, 40, 7, 1.5 }, await ReadAll(model));

            var cutoff = model.State.Current.TryGetValue<NumericMeterValue>(12603);
            // 0.125 is exact in a 32-bit float, so the read-back can be compared with plain
            // equality.
            cutoff.Numeric = 0.125;
            await model.Write(cutoff, Slave, CancellationToken.None).WaitAsync(Limit);
            Assert.Equal(new[] { 343.25, 41, -3, 39, 40, 7, 0.125 }, await ReadAll(model));
            model.Disconnect();
        }

        [Fact]
        public async Task TcpMeterIsReadAndWritten()
        {
            using var meter = StartMeter();
            int port = meter.StartTcp(0);
            await ReadWriteAndReadBack(Model(new TcpModbusConnectionAdapter(Tcp(port))));
        }

        [Fact]
        public async Task RtuMeterIsReadAndWrittenOverPseudoTerminal()
        {
            var dir = Directory.CreateTempSubdirectory("rtu-").FullName;
            string master = Path.Combine(dir, "master"), device = Path.Combine(dir, "meter");
            Process socat;
            try
            {
                // socat links two raw pseudo-terminals with echo off, so bytes written to one link
                // come out of the other.
                socat = Process.Start("socat", $"pty,raw,echo=0,link={master} pty,raw,echo=0,link={device}");
            }
            catch (Win32Exception e)
            {
                throw new InvalidOperationException("The RTU test needs socat on the PATH (apt-get install socat)", e);
            }

            try
            {
                // Waits up to 100 × 50 ms = 5 s for socat to create both links.
                for (int i = 0; i < 100 && !(File.Exists(master) && File.Exists(device)); i++)
                {
                    await Task.Delay(50);
                }
                using var meter = StartMeter();
                meter.StartSerial(device);
                // The master link serves as the serial port name, at 19200 baud.
                var settings = new ModbusConnectionSettings("rtu", TimeSpan.FromSeconds(2), Slave, master, 19200);
                await ReadWriteAndReadBack(Model(new RtuModbusConnectionAdapter(settings)));
            }
            finally
            {
                // socat is stopped and awaited before its directory and links are deleted.
                socat.Kill();
                socat.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task WrongSlaveIdFailsWithTimeout()
        {
            using var meter = StartMeter();
            var model = Model(new TcpModbusConnectionAdapter(Tcp(meter.StartTcp(0))));
            await model.Connect().WaitAsync(Limit);

            // ThrowsAnyAsync accepts a wrapped exception; GetBaseException unwraps it to the
            // Modbus error.
            var read = await Assert.ThrowsAnyAsync<Exception>(() => model.ReadValues(false, 2, CancellationToken.None).WaitAsync(Limit));
            var error = Assert.IsType<MbusOperationException>(read.GetBaseException());
            Assert.Equal(BusProtocolErrors.FTALK_REPLY_TIMEOUT_ERROR, error.ResultCode);

            var cutoff = model.State.Current.TryGetValue<NumericMeterValue>(12603);
            await Assert.ThrowsAsync<MbusOperationException>(() => model.Write(cutoff, 2, CancellationToken.None).WaitAsync(Limit));
        }

        [Fact]
        public async Task StatusWithItsTopBitSetIsReadAsIs()
        {
            // Type X with 0x80000004 sets the 32-bit value's top bit.
            var file = Encoding.UTF8.GetBytes(@"<ParameterContainer Version=""2.4.0"" GroupCount=""1""><ParameterGroup Name=""Status"" ParameterCount=""1"" GroupID=""1"">
  <Parameter Name=""MeasStatus"" RW=""R"" Elements=""1""><Type>X</Type><ID>1</ID><Value>0x80000004</Value><Options>256</Options><ModbusID>4001</ModbusID></Parameter>
</ParameterGroup></ParameterContainer>");
            using var meter = new MeterStandIn(new MemoryStream(file), Slave);
            var adapter = new TcpModbusConnectionAdapter(Tcp(meter.StartTcp(0)));
            adapter.Initialize();
            var state = new MeterStateContainer { Current = ParameterContainerDto.Deserialize(new MemoryStream(file)).FromDto() };
            var model = new MeterModel(state, new ConcurrentMeterConnection(adapter), new ModbusMeterSerializer(), MeterLoggerManager.Factory);
            await model.Connect().WaitAsync(Limit);

            // 0x80000004 reads as 2147483652, not as a negative number.
            Assert.Equal(new double[] { 0x80000004 }, await ReadAll(model));
            Assert.Equal(0x80000004u, model.State.Current.MeterStatusCode); // the top bit: status bad, not good
            model.Disconnect();
        }
    }
}
