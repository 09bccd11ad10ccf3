/*
 * Loads the UIM240 parameter definition into a new ParamManager and checks the groups, register
 * tables and Modbus message queues built from it. Reads are checked by how registers are grouped
 * into request messages. Writes are checked by queuing WriteValue calls and decoding each queued
 * message with the manager's register decoders, so a value must survive encoding and decoding. One
 * test writes through a ParameterDataRecord's value list instead, and one feeds a log file as a
 * definition to see it refused. Each test builds its own manager, so no queue carries over between
 * tests.
 */
using System;
using System.Linq;
using CYRORIX.Helper;
using CYRORIX.modals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.Modbus;
using Xunit;

namespace InstrumentManager.Tests
{
    public class ParamManagerTests
    {
        /// <summary>
        /// Three of the tests start from this: a new manager with the UIM240 definition loaded from
        /// the test data folder.
        /// </summary>
        private static ParamManager Load()
        {
            var manager = new ParamManager();
            manager.LoadParameters(TestData.PathOf(TestData.Uim240));
            return manager;
        }

        /// <summary>
        /// Builds a read response from raw registers, so the MBRegsTo* decoders can run on the
        /// words a write produced. BlockCopy counts bytes, hence Length * 2 for two bytes per
        /// ushort.
        /// </summary>
        private static ModbusReadHoldingMsg AsRead(ushort[] registers)
        {
            var msg = new ModbusReadHoldingMsg { NumRegs = (ushort)registers.Length };
            Buffer.BlockCopy(registers, 0, msg.ReadVals, 0, registers.Length * 2);
            return msg;
        }

        [Fact]
        public void DefinitionFillsTheGroupsAndTheReadMessages()
        {
            var manager = Load();

            // 268 is the parameter count summed over every group of the UIM240 test definition.
            Assert.Equal(268, manager.mParamContainer.ParameterGroups.Sum(g => g.Parameters.Count));
            var signalProc = (ParamManager.ParameterGroup)manager.mParameterGroupNameHash["SignalProc"];
            Assert.Contains(signalProc.Parameters, p => p.Name == "DemodTAB" && p.Type == "F" && p.ReadOnly());
            // The key is cast to ushort because the table's boxed keys compare by type as well as
            // value, so an int 1019 would not match.
            Assert.Equal("VOGRaw", ((ParamManager.Parameter)manager.mRegisterParamHash[(ushort)1019]).Name); // its third float

            manager.InitModbusMsgGroups(1);
            var groups = manager.mModbusMsgGroup;
            // Every request stays within the per-request register limit, no register is requested
            // twice, and every register a parameter maps to lies in some request.
            Assert.All(groups, m => Assert.InRange(m.NumRegs, 1, Constants.MODBUS_MAX_REGS_16BIT));
            var registers = groups.SelectMany(m => Enumerable.Range(m.StartReg, m.NumRegs)).ToList();
            Assert.Equal(registers.Count, registers.Distinct().Count());
            Assert.All(manager.mRegisterParamHash.Keys.Cast<ushort>(), r => Assert.Contains(r, registers));
            // the live floats from QLine on need two requests; totals and status words are UInt32; settings are read once
            Assert.Contains(groups, m => m.StartReg == 1001 && m.NumRegs == 124 && m.DataType == "D" && !m.DeQueue);
            Assert.Contains(groups, m => m.StartReg == 4007 && m.NumRegs == 32 && m.DataType == "U32" && !m.DeQueue);
            // Only containment is checked for 12561, because its group's start register is not
            // fixed here.
            Assert.Contains(groups, m => m.StartReg <= 12561 && 12561 < m.StartReg + m.NumRegs && m.DataType == "U16" && m.DeQueue);

            // the flow cell type is read in every cycle besides
            manager.ReadFlowCellType(1);
            // ReadFlowCellType queues exactly one message, which Assert.Single also returns for
            // the checks below.
            var flowCell = Assert.Single(manager.mReadMessageQ);
            Assert.Equal(ModbusGroups.FlowCell.Type, flowCell.StartReg);
            Assert.Equal(1, flowCell.NumRegs);
            Assert.False(flowCell.DeQueue);
        }

        [Fact]
        public void ValuesGoToRegistersAndBack()
        {
            var manager = Load();
            manager.WriteValue(0, 11167, "0.1541", 0);        // InsideDiameter, float
            manager.WriteValue(1, 2026, "-3", 1);             // DemodDtPtAB, Int16: second element of the second meter
            manager.WriteValue(0, 12561, "0xFFFE", 0);        // FlowCell Type, UInt16
            manager.WriteValue(0, 4007, "4000000000", 1);     // TotalFwd, UInt32: second element
            var writes = manager.mWriteMessageQ;
            // Each start register is the base register plus the element offset. The Int16 element
            // 1 is 2026 + 1. The UInt32 element 1 is 4007 + 2, because a UInt32 takes two
            // registers. The float and UInt16 writes are element 0 and keep their base.
            Assert.Equal(new ushort[] { 11167, 2027, 12561, 4009 }, writes.Select(w => w.StartReg));
            // Write type codes differ from the read groups' "D", "U32" and "U16", and UInt16 and
            // UInt32 writes share "UI".
            Assert.Equal(new[] { "D", "I", "UI", "UI" }, writes.Select(w => w.DataType));
            // SlaveIndex follows WriteValue's first argument, the meter index.
            Assert.Equal(new[] { 0, 1, 0, 0 }, writes.Select(w => w.SlaveIndex));

            // FloatsToMBReg turns the queued float into two registers. Reading them with the core
            // serializer shows both sides agree on word order before the manager decodes them
            // back.
            var single = manager.FloatsToMBReg(writes[0]);
            Assert.Equal(0.1541f, ModbusMeterSerializer.ReadSingle(single, 0)); // the word order of the core and the meter
            var read = AsRead(single);
            manager.MBRegsToFloats(read);
            Assert.Equal(0.1541f, read.FloatVals[0]);

            // Int16 and UInt16 writes already carry their registers in UShortVal, while the UInt32
            // write needs Int32ToMBReg to make its two.
            read = AsRead(writes[1].UShortVal);
            manager.MBRegsToInt16(read);
            // Reading back -3 rather than 65533 shows the Int16 decoder keeps the sign.
            Assert.Equal(-3, read.ReadVals[0]);

            read = AsRead(writes[2].UShortVal);
            manager.MBRegsToUInt16(read);
            Assert.Equal(0xFFFE, read.UInt16Vals[0]);

            read = AsRead(manager.Int32ToMBReg(writes[3]));
            manager.MBRegsToUInt32(read);
            Assert.Equal(4000000000u, read.UInt32Vals[0]);
        }

        [Fact]
        public void AnEditedValueOfAParameterRowIsQueuedForWriting()
        {
            var manager = Load();
            // A read-write record at 12185 with four elements per meter, so the eight values below
            // are two meters of four.
            var maxHz = new ParameterDataRecord(1, manager, true) { ModbusId = 12185, ElementCount = 4 };
            var values = new[] { "1000", "1000", "1000", "1000", "1000", "1000", "1000", "1000" }; // two meters

            maxHz.ValueList.Replace(values);
            maxHz.ValueList.Replace(values);
            // Neither the first fill nor a repeat of identical values queues a write.
            Assert.Empty(manager.mWriteMessageQ);

            // Index 6 is element 2 of meter 1 (1 × 4 + 2), so the write goes to 12185 + 2 = 12187
            // with SlaveIndex 1.
            maxHz.ValueList[6] = "500";
            var write = Assert.Single(manager.mWriteMessageQ);
            Assert.Equal(12187, write.StartReg);
            Assert.Equal(1, write.SlaveIndex);
            Assert.Equal(new ushort[] { 500 }, write.UShortVal);
        }

        [Fact]
        public void AFileThatIsNoParameterDefinitionIsRefused()
        {
            var error = Assert.Throws<MeterException>(() => new ParamManager().LoadParameters(TestData.PathOf(TestData.MetricLog)));
            Assert.Contains("Metric.csv", error.Message);
        }
    }
}
