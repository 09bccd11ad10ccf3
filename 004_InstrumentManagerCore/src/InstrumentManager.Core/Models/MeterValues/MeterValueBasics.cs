/*
 * Abstract base for every meter value: the register it sits at, when it was last updated, its size
 * in slots, and culture-aware formatting left to subclasses.
 */
using System;
using InstrumentManager.Contracts.Conventions;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public abstract class BasicMeterValue: IFormattable
    {
        public DateTime? LastUpdateTime { get; set; }

        public int RegisterId { get; set; }

        public abstract byte Size { get; }

        protected BasicMeterValue()
        {
        }

        public abstract string ToString(IFormatProvider formatProvider);

        public abstract string ToString(string format, IFormatProvider formatProvider);
    }
}
