/*
 * Signed 16-bit meter value that occupies one slot. Get and Set bridge the shared double view to
 * the stored short, and the To* methods widen or cast it to the other integer types.
 */
using System;
using InstrumentManager.Contracts.Conventions;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public class MeterInt16 : NumericMeterValue<Int16>
    {
        public override byte Size => DeviceSlotSizes.Int16;

        public MeterInt16()
        {
        }

        public MeterInt16(int registerId, Int16 value = 0)
        {
            RegisterId = registerId;
            Value = value;
        }

        protected override double Get()
        {
            return Value;
        }

        /// <summary>
        /// Casting drops any fraction toward zero, so setting 7.9 stores 7 and setting -7.9 stores
        /// -7.
        /// </summary>
        protected override void Set(double value)
        {
            Value = (Int16)(value);
        }

        public override string ToString()
        {
            return Value.ToString(Formatting.UiCulture);
        }

        public override UInt16 ToUint16()
        {
            return (UInt16)Value;
        }

        public override short ToInt16()
        {
            return Value;
        }

        /// <summary>
        /// Widening conversions keep the sign, so -5 reads back as -5 from ToInt32 and ToInt64.
        /// </summary>
        public override int ToInt32()
        {
            return Value;
        }

        public override uint ToUint32()
        {
            return (uint)Value;
        }

        public override Int64 ToInt64()
        {
            return Value;
        }

        public override UInt64 ToUint64()
        {
            return (UInt64)Value;
        }
    }
}
