using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CYRORIX.Helper;
using CYRORIX.ViewModel;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.StandIns;
using Xunit;

namespace InstrumentManager.Tests
{
    /// <summary>
    /// The connection of a device as MainDeviceViewModel.OpenAndConnect joins it (002's ModbusConnectionFactory in the
    /// core's ConcurrentMeterConnection) and the read and write messages of ParamManager that the live-data loop sends
    /// over it. The loop itself (Utils.UpdateLiveAndParamsData) hands the values to the WPF dispatcher, which does not load here.
    /// </summary>
    public class LiveDataConnectionTests
    {
        /// <summary>
        /// WaitAsync uses this bound to fail any single awaited exchange that does not finish.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The port is cast to short unchecked, so ports above 32767 pass as negatives (40000
        /// becomes -25536); retryPolicy 0 means a failure is not retried.
        /// </summary>
        private static ModbusConnectionSettings Tcp(int port) =>
            new ModbusConnectionSettings("tcp", TimeSpan.FromSeconds(2), 1, null, 19200, tcpPort: unchecked((short)port), retryPolicy: 0);

        private static ParamManager Load()
        {
            var manager = new ParamManager();
            manager.LoadParameters(TestData.PathOf(TestData.Uim240));
            // This builds the read message groups for slave 1 that the test then looks up in
            // mModbusMsgGroup.
            manager.InitModbusMsgGroups(1);
            return manager;
        }

        /// <summary>
        /// Fills a ModbusReadHoldingMsg as the live-data loop would: registers are read into a
        /// ushort array, then their raw bytes are copied into ReadVals, count * 2 because each
        /// register is two bytes.
        /// </summary>
        private static async Task<ModbusReadHoldingMsg> Read(ConcurrentMeterConnection connection, ushort startReg, ushort count, string dataType)
        {
            var msg = new ModbusReadHoldingMsg { SlaveID = 1, StartReg = startReg, NumRegs = count, DataType = dataType };
            var registers = new ushort[count];
            await connection.ReadAsync(msg.SlaveID, msg.StartReg, msg.NumRegs, registers, 0).WaitAsync(Limit);
            Buffer.BlockCopy(registers, 0, msg.ReadVals, 0, count * 2);
            return msg;
        }

        [Fact]
        public async Task ReadMessagesShowTheMeterAndAnEditedValueIsWrittenToIt()
        {
            using var meter = new MeterStandIn(File.OpenRead(TestData.PathOf(TestData.Uim240)), 1);
            var manager = Load();
            using var connection = new ConcurrentMeterConnection(ModbusConnectionFactory.Create(Tcp(meter.StartTcp(0)), null));
            await connection.Open().WaitAsync(Limit);

            // the group of live floats from register 1001 on holds the definition's values
            var group = manager.mModbusMsgGroup.Single(m => m.StartReg == 1001 && m.DataType == "D");
            var live = await Read(connection, group.StartReg, group.NumRegs, group.DataType);
            manager.MBRegsToFloats(live);
            for (int i = 0; i < live.FloatVals.Length; i++)
            {
                // Each float spans two registers, so float i starts at StartReg + 2i; the hash
                // maps that register to the parameter that owns it.
                var p = (ParamManager.Parameter)manager.mRegisterParamHash[(ushort)(group.StartReg + 2 * i)];
                // The element index inside a multi-element parameter: a parameter at 1005 read at
                // register 1009 gives (1009 - 1005) / 2 = 2.
                var element = (group.StartReg + 2 * i - p.ModbusID) / 2;
                var expected = float.Parse(p.Value.Split(',')[element], CultureInfo.InvariantCulture);
                // Exact equality holds because both sides are the same float, one parsed from the
                // file and one decoded from registers.
                Assert.True(expected == live.FloatVals[i], $"{p.Name}[{element}]: {expected} defined, {live.FloatVals[i]} read");
            }

            // an edit of a read-write float goes through the write queue into the meter and reads back
            var setting = manager.mParamContainer.ParameterGroups.SelectMany(g => g.Parameters).First(p => p.RW == "RW" && p.Type == "F" && p.ModbusID != 0);
            // WriteValue only queues a message; Assert.Single shows exactly one was queued, and
            // the test sends it itself.
            manager.WriteValue(0, setting.ModbusID, "12.5", 0);
            var write = Assert.Single(manager.mWriteMessageQ);
            // Two registers carry the one 32-bit float that FloatsToMBReg packs from the message.
            await connection.WriteAsync(1, write.StartReg, 2, manager.FloatsToMBReg(write), 0, false, default).WaitAsync(Limit);
            var back = await Read(connection, write.StartReg, 2, "D");
            manager.MBRegsToFloats(back);
            Assert.Equal(12.5f, back.FloatVals[0]);
        }

        [Fact]
        public async Task ANewDeviceTakesTheDefinitionFileOfTheVersionReadFromTheMeter()
        {
            using var meter = new MeterStandIn(File.OpenRead(TestData.PathOf(TestData.Uim240)), 1);
            using var connection = new ConcurrentMeterConnection(ModbusConnectionFactory.Create(Tcp(meter.StartTcp(0)), null));
            await connection.Open().WaitAsync(Limit);

            // Detect reads the version from the meter and returns it with the path of the matching
            // definition file.
            var (typed, file) = await DeviceVersions.Detect(connection, 1, AutodetectDeviceTypedVersion.Singleton.Type).WaitAsync(Limit);
            Assert.Equal(("UIM", "2.4.0.0"), (typed.Type, typed.Version));
            Assert.Equal(Path.GetFileName(TestData.Uim240), Path.GetFileName(file));

            // a meter of a version with no definition file fails as a refused connection does
            var definition = Regex.Replace(File.ReadAllText(TestData.PathOf(TestData.Uim240)), @"(?s)(""ParamVersion"".*?<Value>)0x02040000", "${1}0x02050100");
            using var other = new MeterStandIn(new MemoryStream(Encoding.UTF8.GetBytes(definition)), 1);
            using var otherConnection = new ConcurrentMeterConnection(ModbusConnectionFactory.Create(Tcp(other.StartTcp(0)), null));
            await otherConnection.Open().WaitAsync(Limit);
            await Assert.ThrowsAsync<MeterConnectionException>(() => DeviceVersions.Detect(otherConnection, 1, DeviceVersions.Uim).WaitAsync(Limit));
        }

        [Fact]
        public async Task ARefusedConnectionEndsInTheModbusError()
        {
            // Binding to port 0 gets a free port; stopping the listener leaves nothing listening
            // there, so the connect is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using var connection = new ConcurrentMeterConnection(ModbusConnectionFactory.Create(Tcp(port), null));
            await Assert.ThrowsAsync<MbusOperationException>(() => connection.Open().WaitAsync(Limit));
            // A failed Open leaves the connection marked closed.
            Assert.False(connection.IsOpened);
        }
    }
}
