/*
 * Scaled 16-bit value: the stored short counts lots, and the double view multiplies by LotSize on
 * read and divides and rounds on write.
 */
using System;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public class MeterShortFloat2F: MeterInt16
    {
        public double LotSize { get; }

        public override byte Size => DeviceSlotSizes.Float2F;

        public MeterShortFloat2F(double lotSize)
        {
            LotSize = lotSize;
        }

        public MeterShortFloat2F(double lotSize, int registerId, Int16 value = 0)
            : this(lotSize)
        {
            RegisterId = registerId;
            Value = value;
        }

        protected override double Get()
        {
            return Value * LotSize;
        }

        /// <summary>
        /// With LotSize 0.5, setting 3.2 gives 6.4, which rounds to 6 and reads back as 3.0.
        /// </summary>
        protected override void Set(double value)
        {
            Value = (Int16)Math.Round(value / LotSize);
        }
    }
}
