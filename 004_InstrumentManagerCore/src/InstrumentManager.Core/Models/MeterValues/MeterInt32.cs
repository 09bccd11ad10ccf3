/*
 * A signed 32-bit meter value occupying two registers. Set casts the double and drops any
 * fraction, e.g. 12.9 becomes 12. Narrowing conversions keep only the low bits: 70000 as ushort is
 * 4464, and -1 as uint is 4294967295. ToString formats with the UI culture.
 */
using InstrumentManager.Contracts.Conventions;
using System;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public class MeterInt32 : NumericMeterValue<int>
    {
        public override byte Size => 2;

        public MeterInt32()
        {
        }

        public MeterInt32(int registerId, int value = 0)
        {
            RegisterId = registerId;
            Value = value;
        }
        protected override double Get()
        {
            return Value;
        }

        protected override void Set(double value)
        {
            Value = (int)value;
        }

        public override string ToString()
        {
            return Value.ToString(Formatting.UiCulture);
        }

        public override ushort ToUint16()
        {
            return (ushort)Value;
        }

        public override short ToInt16()
        {
            return (short)Value;
        }

        public override int ToInt32()
        {
            return Value;
        }

        public override uint ToUint32()
        {
            return (uint)Value;
        }

        public override long ToInt64()
        {
            return Value;
        }

        public override ulong ToUint64()
        {
            return (ulong)Value;
        }
    }
}
