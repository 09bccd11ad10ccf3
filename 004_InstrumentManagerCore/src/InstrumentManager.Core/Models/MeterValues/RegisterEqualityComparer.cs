/*
 * Treats two meter values as equal when both are null or when they share a RegisterId, whatever
 * their type or value. The hash is the RegisterId itself, so sets and dictionaries using this
 * comparer key values by register.
 */
using System.Collections.Generic;

namespace InstrumentManager.Core.Models.MeterValues
{
    public class RegisterEqualityComparer<T> : IEqualityComparer<T> where T : BasicMeterValue
    {
        public bool Equals(T x, T y)
        {
            if (x == null)
            {
                return y == null;
            }
            if (y == null)
            {
                return false;
            }
            return x.RegisterId == y.RegisterId;
        }

        public int GetHashCode(T obj)
        {
            return obj.RegisterId;
        }
    }
}
