/*
 * MeterException subtype that adds nothing beyond passing its message to the base.
 */
namespace InstrumentManager.Core.Exceptions
{
    public class MeterConnectionException : MeterException
    {
        public MeterConnectionException(string message) : base(message)
        {
        }
    }
}
