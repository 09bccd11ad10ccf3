using System;

namespace InstrumentManager.Core.Exceptions
{
    [Serializable]
    public class MeterException : Exception
    {
        public MeterException(string message) : base(message)
        {
        }
    }
}
