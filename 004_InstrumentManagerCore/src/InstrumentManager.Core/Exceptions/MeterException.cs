/*
 * Base exception for meter failures; the command and serialization exceptions derive from it, so
 * one catch covers them.
 */
using System;

namespace InstrumentManager.Core.Exceptions
{
    [Serializable]
    public class MeterException : Exception
    {
        public MeterException(string message) : base(message)
        {
        }

        public MeterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
