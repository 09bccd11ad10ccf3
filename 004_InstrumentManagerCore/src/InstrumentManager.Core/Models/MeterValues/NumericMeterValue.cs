/*
 * NumericMeterValue exposes every meter value as a double through Numeric, which subclasses back
 * with Get and Set. All conversions and explicit casts are built on Numeric. NumericMeterValue<T>
 * stores the typed Value and stamps LastUpdateTime from TimeService.Default on each assignment,
 * including assignments made through Numeric.
 */
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using System;

namespace InstrumentManager.Core.Models.MeterValues
{
    [Serializable]
    public abstract class NumericMeterValue : BasicMeterValue
    {
        protected abstract void Set(double value);

        protected abstract double Get();

        public double Numeric
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// A reading counts as an error when it is NaN, infinite or above ModbusType.ErrorMaxLevel.
        /// </summary>
        public bool HasError()
        {
            var value = Numeric;
            return double.IsNaN(value) || double.IsInfinity(value) || value > ModbusType.ErrorMaxLevel;
        }

        /// <summary>
        /// The format argument is ignored here; only the provider is applied.
        /// </summary>
        public override string ToString(string format, IFormatProvider formatProvider)
        {
            return Numeric.ToString(formatProvider);
        }

        public override string ToString()
        {
            return Numeric.ToString(Formatting.UiCulture);
        }

        public override string ToString(IFormatProvider formatProvider)
        {
            return Numeric.ToString(formatProvider);
        }
        
        public virtual double ToDouble() => Numeric;

        public virtual decimal ToDecimal() => (decimal)Numeric;

        public virtual long ToInt64() => (long)Numeric;

        public virtual ulong ToUint64() => (ulong)Numeric;

        public virtual int ToInt32() => (int)Numeric;

        public virtual uint ToUint32() => (uint)Numeric;

        public virtual short ToInt16() => (short)Numeric;

        public virtual ushort ToUint16() => (ushort)Numeric;

        public virtual byte ToByte() => (byte) Numeric;

        /// <summary>
        /// Null converts to NaN. The other casts call a method on the value, so null throws
        /// NullReferenceException.
        /// </summary>
        public static explicit operator double(NumericMeterValue value) => value?.ToDouble()?? Double.NaN;

        public static explicit operator decimal(NumericMeterValue value) => value.ToDecimal();

        public static explicit operator long(NumericMeterValue value) => value.ToInt64();

        public static explicit operator ulong(NumericMeterValue value) => value.ToUint64();

        public static explicit operator int(NumericMeterValue value) => value.ToInt32();

        public static explicit operator uint(NumericMeterValue value) => value.ToUint32();

        public static explicit operator ushort(NumericMeterValue value) => value.ToUint16();

        public static explicit operator short(NumericMeterValue value) => value.ToInt16();

        public static explicit operator byte(NumericMeterValue value) => value.ToByte();

        /// <summary>
        /// Casts Numeric directly, since there is no ToSByte method for subclasses to override.
        /// </summary>
        public static explicit operator sbyte(NumericMeterValue value) => (sbyte) value.Numeric;
    }

    [Serializable]
    public abstract class NumericMeterValue<T> : NumericMeterValue
    {
        private T _value;

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                LastUpdateTime = Utilities.TimeService.Default.GetCurrentTime();
            }
        }

        /// <summary>
        /// Uses the format when T is IFormattable, e.g. 1.5f with "0.00" and the invariant culture
        /// gives "1.50". Otherwise it falls back to the form that ignores the format.
        /// </summary>
        public override string ToString(string format, IFormatProvider formatProvider)
        {
            return ((Value as IFormattable)?.ToString(format, formatProvider)) ?? base.ToString(format, formatProvider);
        }

        public override string ToString(IFormatProvider formatProvider)
        {
            // Convert.ToString applies the provider to the boxed T.
            return Convert.ToString(Value, formatProvider);
        }
    }
}
