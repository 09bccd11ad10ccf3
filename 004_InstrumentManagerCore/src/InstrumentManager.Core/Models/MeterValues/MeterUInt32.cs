/*
 * An unsigned 32-bit meter value whose register count comes from DeviceSlotSizes.UInt32. Set casts
 * through long before the unchecked uint cast, so negative input wraps: -1.0 becomes 4294967295.
 * Narrowing conversions keep the low bits, e.g. 3000000000 as int gives -1294967296.
 */
using System;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public class MeterUInt32 : NumericMeterValue<uint>
    {
        public override byte Size => DeviceSlotSizes.UInt32;

        public MeterUInt32()
        {
        }
        public MeterUInt32(int registerId, uint value = 0)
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
            Value = unchecked((uint)(long)value);
        }

        public override string ToString()
        {
            return Value.ToString();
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
            return (int)Value;
        }

        public override uint ToUint32()
        {
            return Value;
        }

        public override long ToInt64()
        {
            return Value;
        }

        public override ulong ToUint64()
        {
            return Value;
        }
    }
}
