/*
 * Moves meter values between their typed objects and arrays of 16-bit Modbus registers. Serialize
 * and Deserialize pick a delegate by the value's exact runtime type from two static tables
 * covering six meter value types. 16-bit types take one register, while 32-bit integers and floats
 * go through ModbusDoubleRegister, which overlays two registers on the same four bytes and puts
 * the first register in the high-order word.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.IO.Modbus
{
    public class ModbusMeterSerializer : IMeterSerializer
    {
        public void Serialize(BasicMeterValue value, ushort[] buffer, int offset)
        {
            // Lookup uses GetType(), so a subclass of a supported type is not found and throws.
            GetSerializer(value.GetType()).Invoke(value, buffer, offset);
        }

        public void Deserialize(BasicMeterValue value, ushort[] buffer, int offset)
        {
            GetDeserializer(value.GetType()).Invoke(value, buffer, offset);
        }

        private MeterSerializerDelegate GetSerializer(Type type)
        {
            try
            {
                // A missing key makes the indexer throw; the catch turns that into
                // MeterSerializationException naming the type.
                return Serializers[type];
            }
            catch
            {
                throw new MeterSerializationException(
                    $"{nameof(ModbusMeterSerializer)} does not support serialization of type '{type}'");
            }
        }

        private MeterSerializerDelegate GetDeserializer(Type type)
        {
            try
            {
                return Deserializers[type];
            }
            catch
            {
                throw new MeterSerializationException(
                    $"{nameof(ModbusMeterSerializer)} does not support deserialization of type '{type}'");
            }
        }

        private delegate void MeterSerializerDelegate(BasicMeterValue value, ushort[] buffer, int offset);

        /// <summary>
        /// MeterShortFloat2F is read as one signed register, the same way as MeterInt16.
        /// </summary>
        private static readonly Dictionary<Type, MeterSerializerDelegate> Deserializers = new()
        {
            {
                typeof(MeterInt16), (value, buf, offset) => { ((MeterInt16)value).Value = ReadInt16(buf, offset); }
            },
            {
                typeof(MeterUInt16), (value, buf, offset) => { ((MeterUInt16)value).Value = ReadUInt16(buf, offset); }
            },
            {
                typeof(MeterInt32), (value, buf, offset) => { ((MeterInt32)value).Value = ReadInt32(buf, offset); }
            },
            {
                typeof(MeterUInt32), (value, buf, offset) => { ((MeterUInt32)value).Value = ReadUInt32(buf, offset); }
            },
            {
                typeof(MeterSingle), (value, buf, offset) => { ((MeterSingle)value).Value = ReadSingle(buf, offset); }
            },
            {
                typeof(MeterShortFloat2F), (value, buf, offset) => { ((MeterShortFloat2F)value).Value = ReadInt16(buf, offset); }
            }
        };

        /// <summary>
        /// Each Write overload is chosen by the compile-time type of the Value being written.
        /// </summary>
        private static readonly Dictionary<Type, MeterSerializerDelegate> Serializers = new()
        {
            {
                typeof(MeterInt16), (value, buf, offset) => { Write(((MeterInt16)value).Value, buf, offset); }
            },
            {
                typeof(MeterUInt16), (value, buf, offset) => { Write(((MeterUInt16)value).Value, buf, offset); }
            },
            {
                typeof(MeterInt32), (value, buf, offset) => { Write(((MeterInt32)value).Value, buf, offset); }
            },
            {
                typeof(MeterUInt32), (value, buf, offset) => { Write(((MeterUInt32)value).Value, buf, offset); }
            },
            {
                typeof(MeterSingle), (value, buf, offset) => { Write(((MeterSingle)value).Value, buf, offset); }
            },
            {
                typeof(MeterShortFloat2F), (value, buf, offset) => { Write(((MeterShortFloat2F)value).Value, buf, offset); }
            }
        };

        public static float ReadSingle(ushort[] buffer, int position)
        {
            // Registers [0x1234, 0x5678] at position give the 32-bit pattern 0x12345678, read here
            // as a float.
            return new ModbusDoubleRegister().SetDoubleRegister(buffer, position).Single;
        }

        public static int ReadInt32(ushort[] buffer, int position)
        {
            return new ModbusDoubleRegister().SetDoubleRegister(buffer, position).Int32;
        }

        public static uint ReadUInt32(ushort[] buffer, int position)
        {
            return new ModbusDoubleRegister().SetDoubleRegister(buffer, position).UInt32;
        }

        public static short ReadInt16(ushort[] buffer, int position)
        {
            // The cast keeps the bits, so 0xFFFF reads as -1.
            return (short)buffer[position];
        }

        public static ushort ReadUInt16(ushort[] buffer, int position)
        {
            return buffer[position];
        }

        public static void Write(float value, ushort[] buffer, int position)
        {
            new ModbusDoubleRegister(value).CopyDoubleRegisterTo(buffer, position);
        }

        public static void Write(int value, ushort[] buffer, int position)
        {
            new ModbusDoubleRegister(value).CopyDoubleRegisterTo(buffer, position);
        }

        public static void Write(uint value, ushort[] buffer, int position)
        {
            new ModbusDoubleRegister(value).CopyDoubleRegisterTo(buffer, position);
        }

        public static void Write(short value, ushort[] buffer, int position)
        {
            // Negative values keep their bit pattern, so -1 is stored as 0xFFFF.
            buffer[position] = (ushort)value;
        }

        public static void Write(ushort value, ushort[] buffer, int position)
        {
            buffer[position] = value;
        }

        /// <summary>
        /// Explicit layout puts _low at byte 0 and _high at byte 2 of the same four bytes that
        /// _float, _int32 and _uint32 occupy, so writing one view and reading another reinterprets
        /// the bits without conversion. On a little-endian host _low holds the low-order 16 bits of
        /// the 32-bit views.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private class ModbusDoubleRegister
        {
            [FieldOffset(0)] private ushort _low;

            [FieldOffset(2)] private ushort _high;

            [FieldOffset(0)] private float _float;

            [FieldOffset(0)] private int _int32;

            [FieldOffset(0)] private uint _uint32;

            /// <summary>
            /// The getter truncates the 32-bit view to its low-order 16 bits; the setter puts the
            /// value in whichever field holds that half on this host and zeroes the other.
            /// </summary>
            public short Int16
            {
                get => (short)_int32;
                set
                {
                    if (BitConverter.IsLittleEndian)
                    {
                        Set((ushort)value, 0);
                    }
                    else
                    {
                        Set(0, (ushort)value);
                    }
                }
            }

            public ushort UInt16
            {
                get => (ushort)_int32;
                set
                {
                    if (BitConverter.IsLittleEndian)
                    {
                        Set(value, 0);
                    }
                    else
                    {
                        Set(0, value);
                    }
                }
            }

            public int Int32
            {
                get => _int32;
                set => _int32 = value;
            }

            public uint UInt32
            {
                get => _uint32;
                set => _uint32 = value;
            }

            public float Single
            {
                get => _float;
                set => _float = value;
            }

            public ModbusDoubleRegister()
            {
            }

            public ModbusDoubleRegister(float value)
            {
                Single = value;
            }

            public ModbusDoubleRegister(int value)
            {
                Int32 = value;
            }

            public ModbusDoubleRegister(uint value)
            {
                UInt32 = value;
            }

            /// <summary>
            /// Fills both halves and returns this so a read can be chained in one expression.
            /// </summary>
            private ModbusDoubleRegister Set(ushort low, ushort high)
            {
                _low = low;
                _high = high;
                return this;
            }

            /// <summary>
            /// With the default isLittleEndian false the first register becomes the high-order word
            /// on either host: on a little-endian host it goes to _high, on a big-endian host to
            /// _low, which there is high-order. Two registers are read, so offset+1 must be inside
            /// buffer.
            /// </summary>
            public ModbusDoubleRegister SetDoubleRegister(ushort[] buffer, int offset, bool isLittleEndian = false)
            {
                if (BitConverter.IsLittleEndian == isLittleEndian)
                {
                    return Set(buffer[offset], buffer[offset + 1]);
                }
                else
                {
                    return Set(buffer[offset + 1], buffer[offset]);
                }
            }

            /// <summary>
            /// Uses the same word order as SetDoubleRegister, so a value written here and read back
            /// at the same offset yields the same bits.
            /// </summary>
            public void CopyDoubleRegisterTo(ushort[] buffer, int offset = 0, bool isLittleEndian = false)
            {
                if (BitConverter.IsLittleEndian == isLittleEndian)
                {
                    buffer[offset] = _low;
                    buffer[offset + 1] = _high;
                }
                else
                {
                    buffer[offset + 1] = _low;
                    buffer[offset] = _high;
                }
            }
        }
    }
}
