/*
 * An unsigned 16-bit meter value held in one register. Set drops any fraction, e.g. 7.8 becomes 7.
 * ToInt16 reinterprets the bits, so 40000 reads as -25536, while the wider conversions return the
 * value unchanged.
 */
using InstrumentManager.Contracts.Conventions;
using System;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public class MeterUInt16 : NumericMeterValue<ushort>
    {
        public override byte Size => 1;

        public MeterUInt16()
        {
        }

        public MeterUInt16(int registerId, ushort value = 0)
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
            Value = (ushort)value;
        }

        public override ushort ToUint16()
        {
            return Value;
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
