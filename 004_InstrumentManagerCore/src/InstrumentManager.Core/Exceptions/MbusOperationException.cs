/*
 * Exception carrying the numeric result code and the name of a failed operation alongside its
 * message.
 */
using InstrumentManager.Core.Resources;

namespace InstrumentManager.Core.Exceptions
{
    public class MbusOperationException : MeterOperationException
    {
        public int ResultCode { get; set; }
        public string OperationName { get; set; }

        /// <summary>
        /// The message comes from a resource format string, with the operation name as argument 0
        /// and the code as argument 1.
        /// </summary>
        public MbusOperationException(int code, string operationName) : base(string.Format(ModbusResources.MbusOperationExceptionMessage, operationName, code))
        {
            ResultCode = code;
            OperationName = operationName;
        }

        public MbusOperationException(int code, string operationName, string message) : base(message)
        {
            ResultCode = code;
            OperationName = operationName;
        }
    }
}
