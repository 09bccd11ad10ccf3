/*
 * A 32-bit float meter value in two registers. Setting it through Numeric narrows the double to
 * float, so digits beyond float precision are lost.
 */
using System;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public class MeterSingle : NumericMeterValue<float>
    {
        public override byte Size => 2;

        public MeterSingle()
        {
        }
        public MeterSingle(int registerId, float value = 0)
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
            Value = (float)value;
        }
    }
}
