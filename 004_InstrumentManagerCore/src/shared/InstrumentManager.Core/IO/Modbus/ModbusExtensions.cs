/*
 * Converts System.IO.Ports serial settings to and from the Modbus library's integer codes,
 * flattens a meter's state into a register image, and turns library status codes into exceptions.
 * ToModbusArray serializes each value with ModbusMeterSerializer into runs of consecutive
 * registers and emits each run as its start register, its length and its data.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.ParameterModels;
using ZenveTro.Modbus.Master;
using BSP = ZenveTro.Modbus.Master.BusProtocolErrors;

namespace InstrumentManager.Core.IO.Modbus
{
    public static class ModbusExtensions
    {
        /// <summary>
        /// Mark and Space parity have no library code and throw NotSupportedException.
        /// </summary>
        public static int ToModbus(this Parity parity)
        {
            return parity switch
            {
                Parity.None => 0,
                Parity.Odd => 1,
                Parity.Even => 2,
                _ => throw new NotSupportedException($"MbusSerialMasterProtocol does not support {parity} parity")
            };
        }

        public static Parity ToParity(int modbusParity)
        {
            return modbusParity switch
            {
                0 => Parity.None,
                2 => Parity.Even,
                1 => Parity.Odd,
                _ => throw new NotSupportedException($"Can not convert {modbusParity} to Parity")
            };
        }

        /// <summary>
        /// Only One and Two have codes; None and OnePointFive throw NotSupportedException.
        /// </summary>
        public static int ToModbus(this StopBits stopbits)
        {
            return stopbits switch
            {
                StopBits.One => 1,
                StopBits.Two => 2,
                _ => throw new NotSupportedException($"MbusSerialMasterProtocol does not support {stopbits} stopbit")
            };
        }

        public static StopBits ToStopBits(int modbusStopbits)
        {
            return modbusStopbits switch
            {
                1 => StopBits.One,
                2 => StopBits.Two,
                _ => throw new NotSupportedException($"Can not convert {modbusStopbits} to StopBits")
            };
        }

        /// <summary>
        /// Uses values of parameters with ModbusId above zero and a nonzero RegisterId, sorted by
        /// register and, at the same register, largest Size first so the larger value claims it.
        /// Values at 10 (size 2), 12 (size 1) and 20 (size 2) give [10, 3, r10, r11, r12, 20, 2,
        /// r20, r21].
        /// </summary>
        public static ushort[] ToModbusArray(this MeterState state)
        {
            var metersArray =
                (from pm in state.ParameterGroups.SelectMany(x => x.Parameters).Where(x => x.ModbusId > 0).SelectMany(x => x.Values)
                    where pm.RegisterId != 0
                    orderby pm.RegisterId ascending, pm.Size descending
                    select pm).ToArray();

            List<ushort> buffer = new List<ushort>(65535);
            // Scratch area for the current cell, filled again from index 0 for each new cell; each
            // value is serialized at the cell's current length.
            ushort[] sourceArray = new ushort[65535];
            // -1 means no cell has started yet.
            int cellIndex = -1; //Start
            int cellLength = 0;
            ModbusMeterSerializer ser = new();
            foreach (var pm in metersArray)
            {
                if (pm.RegisterId == 0)
                {
                    continue;
                }

                if (cellIndex == -1) //Start
                {
                    cellIndex = pm.RegisterId;
                }
                else
                {
                    // A value starting inside registers already covered by the cell is skipped.
                    if (pm.RegisterId < cellIndex + cellLength) //Inside
                    {
                        continue;
                    }

                    // A gap closes the current cell; a value starting exactly at its end is
                    // appended to it instead.
                    if (pm.RegisterId > cellIndex + cellLength) //New cell
                    {
                        buffer.Add((ushort)cellIndex);
                        buffer.Add((ushort)cellLength);
                        buffer.AddRange(sourceArray.Take(cellLength));
                        cellIndex = pm.RegisterId;
                        cellLength = 0;
                    }
                }

                ser.Serialize(pm, sourceArray, cellLength);
                cellLength += pm.Size;
            }

            // Emits the last cell; nothing is emitted when no value was serialized.
            if (cellLength > 0)
            {
                buffer.Add((ushort)cellIndex);
                buffer.Add((ushort)cellLength);
                buffer.AddRange(sourceArray.Take(cellLength));
            }

            return buffer.ToArray();
        }

        public static void ValidateResult(int result, string operationName)
        {
            if (result == BSP.FTALK_SUCCESS)
            {
                return;
            }

            string definition = BSP.getBusProtocolErrorText(result);
            if (!string.IsNullOrEmpty(definition))
            {
                throw new MbusOperationException(result, operationName, definition);
            }
            else
            {
                throw new MbusOperationException(result, operationName);
            }
        }
    }
}
