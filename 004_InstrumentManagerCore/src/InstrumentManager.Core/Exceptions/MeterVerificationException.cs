/*
 * Serializable MeterException subtype with settable expected and actual objects; the constructor
 * sets only the message, so both start null.
 */
using System;

namespace InstrumentManager.Core.Exceptions
{
    [Serializable]
    public class MeterVerificationException : MeterException
    {
        public object ExpectedObject { get; set; }
        public object ActualObject { get; set; }

        public MeterVerificationException(string message) : base(message)
        {

        }
    }
}
