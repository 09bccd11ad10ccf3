/*
 * Defines the numeric result codes of the Modbus master library and turns a code into readable
 * text through a native call. Codes fall into numeric classes: general results below 64, I/O
 * errors offset from 64, bus protocol errors offset from 128, and Modbus exception responses
 * offset from 160. The class cannot be instantiated, so it is used only through its constants and
 * its one static method.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenveTro.Modbus.Master
{
    /// <summary>
    /// ZenveTro(tm) Modbus(tm) master protocol error texts and codes.
    /// </summary>
    public class BusProtocolErrors
    {
        /// <summary>
        /// Zero means success; the general argument, state and evaluation results take 1 to 3.
        /// </summary>
        public const int FTALK_SUCCESS = 0;
        public const int FTALK_ILLEGAL_ARGUMENT_ERROR = 1;
        public const int FTALK_ILLEGAL_STATE_ERROR = 2;
        public const int FTALK_EVALUATION_EXPIRED = 3;

        /// <summary>
        /// Each I/O error is this base plus an offset, so FTALK_OPEN_ERR is 64 + 2 = 66.
        /// </summary>
        public const int FTALK_IO_ERROR_CLASS = 64;
        public const int FTALK_IO_ERROR = (FTALK_IO_ERROR_CLASS + 1);
        public const int FTALK_OPEN_ERR = (FTALK_IO_ERROR_CLASS + 2);
        public const int FTALK_PORT_ALREADY_OPEN = (FTALK_IO_ERROR_CLASS + 3);
        public const int FTALK_TCPIP_CONNECT_ERR = (FTALK_IO_ERROR_CLASS + 4);
        public const int FTALK_CONNECTION_WAS_CLOSED = (FTALK_IO_ERROR_CLASS + 5);
        public const int FTALK_SOCKET_LIB_ERROR = (FTALK_IO_ERROR_CLASS + 6);
        public const int FTALK_PORT_ALREADY_BOUND = (FTALK_IO_ERROR_CLASS + 7);
        public const int FTALK_LISTEN_FAILED = (FTALK_IO_ERROR_CLASS + 8);
        public const int FTALK_FILEDES_EXCEEDED = (FTALK_IO_ERROR_CLASS + 9);
        public const int FTALK_PORT_NO_ACCESS = (FTALK_IO_ERROR_CLASS + 10);
        public const int FTALK_PORT_NOT_AVAIL = (FTALK_IO_ERROR_CLASS + 11);

        /// <summary>
        /// Each protocol error is this base plus an offset, so FTALK_CHECKSUM_ERROR is 128 + 1 =
        /// 129.
        /// </summary>
        public const int FTALK_BUS_PROTOCOL_ERROR_CLASS = 128;
        public const int FTALK_CHECKSUM_ERROR = (FTALK_BUS_PROTOCOL_ERROR_CLASS + 1);
        public const int FTALK_INVALID_FRAME_ERROR = (FTALK_BUS_PROTOCOL_ERROR_CLASS + 2);
        public const int FTALK_INVALID_REPLY_ERROR = (FTALK_BUS_PROTOCOL_ERROR_CLASS + 3);
        public const int FTALK_REPLY_TIMEOUT_ERROR = (FTALK_BUS_PROTOCOL_ERROR_CLASS + 4);
        public const int FTALK_SEND_TIMEOUT_ERROR = (FTALK_BUS_PROTOCOL_ERROR_CLASS + 5);
        /// <summary>
        /// Base 128 + 32 = 160; the offsets 1 to 4 that follow match the standard Modbus exception
        /// codes, so a slave failure reply maps to 164.
        /// </summary>
        public const int FTALK_MBUS_EXCEPTION_RESPONSE = (FTALK_BUS_PROTOCOL_ERROR_CLASS + 32);
        public const int FTALK_MBUS_ILLEGAL_FUNCTION_RESPONSE = (FTALK_MBUS_EXCEPTION_RESPONSE + 1);
        public const int FTALK_MBUS_ILLEGAL_ESS_RESPONSE = (FTALK_MBUS_EXCEPTION_RESPONSE + 2);
        public const int FTALK_MBUS_ILLEGAL_VALUE_RESPONSE = (FTALK_MBUS_EXCEPTION_RESPONSE + 3);
        public const int FTALK_MBUS_SLAVE_FAILURE_RESPONSE = (FTALK_MBUS_EXCEPTION_RESPONSE + 4);

        /// <summary>
        /// The native library returns a pointer to a UTF-16 text for the given code.
        /// </summary>
        [DllImport("mbusmaster.net.dll")]
        static private extern IntPtr mbusMaster_getErrorText(int errCode);

        private BusProtocolErrors()
        {
        }

        
        /// <summary>
        /// Gets a static text that describes the numeral error code.
        /// </summary>
        /// 
        /// <param name="errCode">numeral error code</param>
        /// 
        /// <returns>error descriptive text</returns>
        static public string getBusProtocolErrorText(int errCode)
        {
            // PtrToStringUni reads up to the terminating null character, and returns null if the
            // native call gives a zero pointer.
            return Marshal.PtrToStringUni(mbusMaster_getErrorText(errCode));
        }
    }
}
