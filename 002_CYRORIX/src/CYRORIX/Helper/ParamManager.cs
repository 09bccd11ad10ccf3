/*
 * Keeps the parameters of one meter as read from a parameter definition file and turns them into
 * Modbus traffic. LoadParameters fills the groups and the lookup tables, and InitModbusMsgGroups
 * cuts the parameters into read messages. The MBRegsTo methods turn the registers of a finished
 * read into typed values, and WriteValue parses shown text into queued write messages. Loading
 * must come first, since message building, the flow cell read and writes all look parameters up in
 * the tables it fills. A load that fails on deserializing or on an empty file throws before
 * anything is cleared, so the previous parameters stay in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.Helper
{
    /// <summary>
    /// The parameters of a meter, loaded from its parameter definition file, the read and write queues that
    /// Utils works off and the conversions between Modbus registers and values.
    /// </summary>
    public class ParamManager
    {
        /// <summary>
        /// Flag values are those of the core ParameterOptions, so Options from the file can be
        /// tested against them directly; only the ULong flag is used, by IsLong.
        /// </summary>
        [Flags]
        public enum ParamOptions
        {
            /// <summary>
            /// Parameter is 2 UInt16 interpreted as UInt32
            /// </summary>
            eModbusULong = (int)ParameterOptions.ModbusULong
        }

        /// <summary>
        /// One parameter as loaded; its text fields keep the file's values as strings, and Elements
        /// is the count of consecutive elements, each GetRegisterCount registers long.
        /// </summary>
        public class Parameter
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public ushort ModbusID { get; set; }

            /// <summary>
            /// Type letter of the file: F float, I Int16, UI or U UInt16, X hex, D as Int16
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// "R" or "RW"
            /// </summary>
            public string RW { get; set; }

            public string Elements { get; set; }
            public int Options { get; set; }
            public string Source { get; set; }
            public int Unit { get; set; }
            public string Value { get; set; }
            public string Array { get; set; }
            public string DisplayFormat { get; set; }
            public string Family { get; set; }
            public string Mask { get; set; }
            public string Page { get; set; }
            public string Offset { get; set; }

            /// <summary>
            /// Only exactly "R" is read-only; "RW", any other text and null count as writable,
            /// which also makes InitModbusMsgGroups read them once.
            /// </summary>
            public bool ReadOnly()
            {
                return RW == "R";
            }
        }

        public class ParameterGroup
        {
            public string Name { get; set; }
            public List<Parameter> Parameters { get; set; } = new List<Parameter>();
        }

        public class ParameterContainer
        {
            public List<ParameterGroup> ParameterGroups { get; set; } = new List<ParameterGroup>();
        }

        /// <summary>
        /// Replaced, not cleared, by each successful load.
        /// </summary>
        public ParameterContainer mParamContainer = new ParameterContainer();

        // ModbusID -> ParameterDataRecord, filled by Utils.PopulateTreeAndGrids
        public readonly Hashtable mRegisterParamTableHash = new Hashtable();

        // register of each element (ushort) -> Parameter
        public readonly Hashtable mRegisterParamHash = new Hashtable();

        // group name -> ParameterGroup
        public readonly Hashtable mParameterGroupNameHash = new Hashtable();

        /// <summary>
        /// Read messages built by InitModbusMsgGroups, in register order.
        /// </summary>
        public readonly List<ModbusReadHoldingMsg> mModbusMsgGroup = new List<ModbusReadHoldingMsg>();
        /// <summary>
        /// ReadFlowCellType adds its message here with DeQueue left false.
        /// </summary>
        public readonly List<ModbusReadHoldingMsg> mReadMessageQ = new List<ModbusReadHoldingMsg>();
        public readonly List<ModbusReadHoldingMsg> mReadOnce = new List<ModbusReadHoldingMsg>();

        // Filled on the UI thread without taking the lock: Utils.ProcessWriteMessageQueue holds it while it waits for the UI thread.
        public readonly List<ModbusWriteHoldingMsg> mWriteMessageQ = new List<ModbusWriteHoldingMsg>();

        // -1 until the flow cell type has been read
        public short CurrentFlowcellTypeValue = -1;

        /// <summary>
        /// Loads the parameters of a parameter definition file (configs\...\*.xml).
        /// </summary>
        public void LoadParameters(string fileName)
        {
            ParameterContainerDto container;
            // Only an InvalidOperationException from deserializing is rewrapped; a missing or
            // locked file throws its own IO error unchanged.
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    container = ParameterContainerDto.Deserialize(stream);
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new MeterException(String.Format("{0} is not a parameter definition file.", fileName), ex);
            }

            // Checked before the tables are cleared, so a file without groups leaves the loaded
            // parameters untouched.
            if (container.ParameterGroups == null || container.ParameterGroups.Count == 0)
            {
                throw new MeterException(String.Format("{0} holds no parameter groups.", fileName));
            }

            mParamContainer = new ParameterContainer();
            // All three tables are cleared together, so no entry of the old file can still be
            // found by register or group name.
            mRegisterParamTableHash.Clear();
            mRegisterParamHash.Clear();
            mParameterGroupNameHash.Clear();

            foreach (var groupDto in container.ParameterGroups)
            {
                var group = new ParameterGroup { Name = groupDto.Name };
                foreach (var dto in groupDto.Parameters ?? new List<ParameterDto>())
                {
                    // Enum fields become their XML names, so Type and RW hold the letters the file
                    // uses; Elements is at least 1 even when the file gives 0 or less.
                    var p = new Parameter
                    {
                        ID = dto.Id,
                        Name = dto.Name,
                        ModbusID = (ushort)dto.ModbusId,
                        Type = XmlName(dto.Type),
                        RW = XmlName(dto.ReadWriteStatus),
                        Elements = Math.Max(dto.Elements, 1).ToString(CultureInfo.InvariantCulture),
                        Options = dto.Options,
                        Source = dto.Source.ToString(CultureInfo.InvariantCulture),
                        Unit = dto.Unit,
                        Value = dto.Value,
                        Array = dto.Array,
                        DisplayFormat = dto.DisplayFormat,
                        Family = dto.Family,
                        Mask = dto.Mask,
                        Page = dto.Page,
                        Offset = dto.Offset
                    };
                    group.Parameters.Add(p);

                    // A ModbusID of 0 marks a parameter with no register; it is kept in its group
                    // but is never read, written or found by register.
                    if (p.ModbusID != 0)
                    {
                        for (int i = 0; i < GetElementCount(p); i++)
                        {
                            // The key is cast to ushort because the sum is an int, and a boxed int
                            // never equals the boxed ushort that WriteValue looks up. Every
                            // element has its own key: a float at 100 with 3 elements gets 100,
                            // 102 and 104, all mapping to the same Parameter. A later parameter on
                            // the same register replaces the earlier one.
                            mRegisterParamHash[(ushort)(p.ModbusID + i * GetRegisterCount(p))] = p;
                        }
                    }
                }

                mParamContainer.ParameterGroups.Add(group);
                // Unnamed groups stay in the container but not in the name table; a repeated name
                // maps to the last group.
                if (group.Name != null)
                {
                    mParameterGroupNameHash[group.Name] = group;
                }
            }
        }

        /// <summary>
        /// Builds the read messages: runs of adjacent registers of one data type, at most MODBUS_MAX_REGS_16BIT
        /// registers each. "RW" parameters are read once (DeQueue). The read queue starts empty again.
        /// </summary>
        public void InitModbusMsgGroups(ushort slaveId)
        {
            // The read queue is emptied but not filled here; the built messages go only to
            // mModbusMsgGroup.
            mModbusMsgGroup.Clear();
            mReadMessageQ.Clear();

            ModbusReadHoldingMsg msg = null;
            // Sorting across all groups lets adjacent registers from different groups share one
            // message.
            var parameters = mParamContainer.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ModbusID != 0).OrderBy(p => p.ModbusID);
            foreach (var p in parameters)
            {
                var dataType = GetReadDataType(p);
                var size = GetRegisterCount(p);
                // Any parameter that is not read-only gets DeQueue, so it leaves the read queue
                // after one successful read, while read-only values stay.
                var readOnce = !p.ReadOnly();
                for (int i = 0; i < GetElementCount(p); i++)
                {
                    var reg = p.ModbusID + i * size;
                    // A new message starts on the first element, on a change of data type or of
                    // read-once, on a gap or overlap in registers, or when the element would pass
                    // 125 registers. Example: floats at 10 with two elements and at 14 give one
                    // message at 10 with 6 registers, and an I16 at 16 starts another. A float run
                    // stops at 124 registers, since 124 + 2 exceeds 125.
                    if (msg == null || msg.DataType != dataType || msg.DeQueue != readOnce ||
                        msg.StartReg + msg.NumRegs != reg || msg.NumRegs + size > Constants.MODBUS_MAX_REGS_16BIT)
                    {
                        msg = new ModbusReadHoldingMsg
                        {
                            SlaveID = slaveId,
                            StartReg = (ushort)reg,
                            DataType = dataType,
                            DeQueue = readOnce
                        };
                        mModbusMsgGroup.Add(msg);
                    }
                    // NumRegs grows by the element size and never passes 125, so ReadVals always
                    // has room for the whole reply.
                    msg.NumRegs += (ushort)size;
                }
            }
        }

        /// <summary>
        /// Queues the flow cell type for reading in every cycle.
        /// </summary>
        public void ReadFlowCellType(ushort slaveId)
        {
            // Looks up the parameter owning the flow cell type register; with no such parameter
            // nothing is queued and CurrentFlowcellTypeValue keeps its value.
            var p = (Parameter)mRegisterParamHash[ModbusGroups.FlowCell.Type];
            if (p == null)
            {
                return;
            }

            // Reset to -1 so the old value is not taken as the result of this new read.
            CurrentFlowcellTypeValue = -1;
            // DeQueue is left false, so this message stays in the queue after each read.
            mReadMessageQ.Add(new ModbusReadHoldingMsg
            {
                SlaveID = slaveId,
                StartReg = p.ModbusID,
                NumRegs = (ushort)GetRegisterCount(p),
                DataType = GetReadDataType(p)
            });
        }

        public void MBRegsToFloats(ModbusReadHoldingMsg msg)
        {
            // Two registers make one float; an odd last register is dropped by the integer
            // division.
            var registers = GetRegisters(msg);
            msg.FloatVals = new float[msg.NumRegs / 2];
            for (int i = 0; i < msg.FloatVals.Length; i++)
            {
                // Word order within each pair is that of ModbusMeterSerializer, the same one
                // FloatsToMBReg uses for writes.
                msg.FloatVals[i] = ModbusMeterSerializer.ReadSingle(registers, 2 * i);
            }
        }

        /// <summary>
        /// Same bits as ReadVals, read as unsigned: a stored -1 becomes 65535.
        /// </summary>
        public void MBRegsToUInt16(ModbusReadHoldingMsg msg)
        {
            var registers = GetRegisters(msg);
            msg.UInt16Vals = new ushort[msg.NumRegs];
            for (int i = 0; i < msg.UInt16Vals.Length; i++)
            {
                msg.UInt16Vals[i] = ModbusMeterSerializer.ReadUInt16(registers, i);
            }
        }

        public void MBRegsToInt16(ModbusReadHoldingMsg msg)
        {
            // ReadVals hold the Int16 values already
        }

        /// <summary>
        /// Pairs of registers make one UInt32 each, as in MBRegsToFloats; an odd last register is
        /// dropped.
        /// </summary>
        public void MBRegsToUInt32(ModbusReadHoldingMsg msg)
        {
            var registers = GetRegisters(msg);
            msg.UInt32Vals = new uint[msg.NumRegs / 2];
            for (int i = 0; i < msg.UInt32Vals.Length; i++)
            {
                msg.UInt32Vals[i] = ModbusMeterSerializer.ReadUInt32(registers, 2 * i);
            }
        }

        /// <summary>
        /// Both write helpers return a new two-register array in the serializer's word order and
        /// leave the message unchanged.
        /// </summary>
        public ushort[] FloatsToMBReg(ModbusWriteHoldingMsg msg)
        {
            var registers = new ushort[2];
            ModbusMeterSerializer.Write(msg.FloatVal, registers, 0);
            return registers;
        }

        public ushort[] Int32ToMBReg(ModbusWriteHoldingMsg msg)
        {
            var registers = new ushort[2];
            ModbusMeterSerializer.Write(msg.Int32Val, registers, 0);
            return registers;
        }

        /// <summary>
        /// Queues the new value of one element of a parameter for writing.
        /// </summary>
        /// <param name="row">index of the meter (0 = DeviceId, 1 = SecondDeviceId)</param>
        /// <param name="modbusId">ModbusID of the parameter</param>
        /// <param name="value">the value as shown</param>
        /// <param name="col">index of the element</param>
        public void WriteValue(int row, ushort modbusId, string value, ushort col)
        {
            // Any element's register finds the parameter, but the register written is computed
            // from the parameter's first register and col. So col counts elements from the start
            // of the parameter, whichever register is passed.
            var p = (Parameter)mRegisterParamHash[modbusId];
            if (p == null)
            {
                throw new MeterException(String.Format("Parameter with modbus ID {0} not found.", modbusId));
            }

            double number;
            // Text that is not a number is rejected before a message is built, so nothing is
            // queued for it.
            if (!StringFormatter.TryParseNumeric(value, out number))
            {
                throw new MeterException(String.Format("{0} is not a valid value of {1}.", value, p.Name));
            }

            // The data type follows the type letter only, while the value field filled below also
            // depends on the ULong option.
            var msg = new ModbusWriteHoldingMsg
            {
                StartReg = (ushort)(p.ModbusID + col * GetRegisterCount(p)),
                DataType = GetWriteDataType(p),
                SlaveIndex = row
            };

            // Floats take the number without a range check; integers must be whole and within the
            // combined range of the signed and unsigned type.
            if (p.Type == "F")
            {
                msg.FloatVal = (float)number;
            }
            else if (IsLong(p))
            {
                // hex text of a negative Int32 covers the upper half of UInt32
                msg.Int32Val = unchecked((int)ToInteger(number, int.MinValue, uint.MaxValue, value, p));
            }
            else
            {
                // The range from short.MinValue to ushort.MaxValue accepts both forms of one
                // register, and unchecked keeps the 16 bits, so -1 and 65535 both write 0xFFFF;
                // the 32-bit case works the same way, with 4294967295 written like -1.
                msg.UShortVal = new[] { unchecked((ushort)ToInteger(number, short.MinValue, ushort.MaxValue, value, p)) };
            }

            mWriteMessageQ.Add(msg);
        }

        private static long ToInteger(double number, long min, long max, string value, Parameter p)
        {
            // Rejects fractions, NaN (NaN never equals its own floor) and values outside min to
            // max. Example: for a 16-bit parameter, 3.5 and 70000 fail and 65535 passes.
            if (number != Math.Floor(number) || number < min || number > max)
            {
                throw new MeterException(String.Format("{0} is not a valid value of {1}.", value, p.Name));
            }
            return (long)number;
        }

        private static bool IsLong(Parameter p)
        {
            // True when the ULong bit is set, whatever the other option bits are.
            return (p.Options & (int)ParamOptions.eModbusULong) == (int)ParamOptions.eModbusULong;
        }

        // registers of one element, as the core's MeterValueFactory sizes the values
        private static int GetRegisterCount(Parameter p)
        {
            return p.Type == "F" || IsLong(p) ? 2 : 1;
        }

        private static int GetElementCount(Parameter p)
        {
            int count;
            // Guards Parameter objects not made by LoadParameters: a non-numeric, zero or negative
            // count means one element.
            return Int32.TryParse(p.Elements, out count) && count > 0 ? count : 1;
        }

        private static string GetReadDataType(Parameter p)
        {
            // F is tested first, then the ULong option, so a UI parameter with that option reads
            // as U32; every type letter not listed, including D, reads as I16.
            if (p.Type == "F")
                return "D";
            if (IsLong(p))
                return "U32";
            if (p.Type == "UI" || p.Type == "U" || p.Type == "X")
                return "U16";
            return "I16";
        }

        private static string GetWriteDataType(Parameter p)
        {
            // Write types have no 32-bit case, so a ULong parameter gets the type of its letter.
            switch (p.Type)
            {
                case "F":
                    return "D";
                case "UI":
                case "U":
                    return "UI";
                case "X":
                    return "X";
                default:
                    return "I";
            }
        }

        private static ushort[] GetRegisters(ModbusReadHoldingMsg msg)
        {
            // Reinterprets the bytes of the signed ReadVals as unsigned registers; NumRegs must be
            // at most 125, the length of ReadVals, or BlockCopy throws.
            var registers = new ushort[msg.NumRegs];
            Buffer.BlockCopy(msg.ReadVals, 0, registers, 0, msg.NumRegs * 2);
            return registers;
        }

        private static string XmlName<T>(T value) where T : struct, Enum
        {
            // Uses the XmlEnum name of the member when it has one; a value that is not a single
            // named member, or a member without the attribute, falls back to ToString.
            var attribute = typeof(T).GetField(value.ToString())?.GetCustomAttribute<XmlEnumAttribute>();
            return attribute?.Name ?? value.ToString();
        }
    }
}
