/*
 * Meter exception that carries only a message, derived from MeterException.
 */
namespace InstrumentManager.Core.Exceptions
{
    public class MeterSerializationException : MeterException
    {
        public MeterSerializationException(string message) : base(message)
        {
        }
    }
}
