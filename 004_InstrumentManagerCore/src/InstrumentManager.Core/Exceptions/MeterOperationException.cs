/*
 * MeterException subtype that only forwards its message; MbusOperationException derives from it.
 */
namespace InstrumentManager.Core.Exceptions
{
    public class MeterOperationException : MeterException
    {
        public MeterOperationException(string message) : base(message)
        {
        }
    }
}
