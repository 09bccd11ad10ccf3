/*
 * Meter exception for a failed command, built from a message and the exception that caused it.
 */
using System;

namespace InstrumentManager.Core.Exceptions
{
    public class MeterCommandException : MeterException
    {
        public MeterCommandException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
