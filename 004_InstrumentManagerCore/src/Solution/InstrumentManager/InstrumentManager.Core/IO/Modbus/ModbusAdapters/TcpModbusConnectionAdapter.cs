/*
 * Modbus TCP variant of ModbusConnectionAdapter. It builds an MbusTcpMasterProtocol from the port
 * and host name in Settings, requires both of them, and opens the protocol. OpenInternal casts
 * Connection back to the TCP type, so Connection has to be the object built by CreateAndConfigure.
 */
using System.Runtime.ExceptionServices;
using ZenveTro.Modbus.Master;
using InstrumentManager.Core.Exceptions;

namespace InstrumentManager.Core.IO.Modbus.ModbusAdapters
{
    public class TcpModbusConnectionAdapter : ModbusConnectionAdapter
    {
        public TcpModbusConnectionAdapter(ModbusConnectionSettings settings) : base(settings)
        {
        }

        protected override MbusMasterFunctions CreateAndConfigure()
        {
            MbusTcpMasterProtocol tcpConnection = new MbusTcpMasterProtocol();

            // Port and host replace the library defaults only when they are supplied.
            if (Settings.TcpPort.HasValue)
            {
                tcpConnection.port = Settings.TcpPort.Value;
            }

            if (!string.IsNullOrWhiteSpace(Settings.Hostname))
            {
                tcpConnection.hostName = Settings.Hostname;
            }

            return tcpConnection;
        }

        /// <summary>
        /// On .NET Framework this attribute lets callers catch corrupted-state exceptions, such as
        /// access violations, raised during the open call.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override int OpenInternal()
        {
            // Returns the library's result code unchanged, casting through object to reach the TCP
            // type.
            return ((MbusTcpMasterProtocol)(object)Connection).openProtocol();
        }

        protected override void ValidateSettings()
        {
            // Each missing setting throws MeterOperationException naming that setting, with the
            // port checked before the host.
            if (!Settings.TcpPort.HasValue)
            {
                throw new MeterOperationException($"Wrong TCP settings: {nameof(Settings.TcpPort)} required");
            }

            if (string.IsNullOrWhiteSpace(Settings.Hostname))
            {
                throw new MeterOperationException($"Wrong TCP settings: {nameof(Settings.Hostname)} required");
            }
        }
    }
}
