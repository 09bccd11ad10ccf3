/*
 * Provides the TCP variant of the Modbus connection adapter by overriding its steps to create and
 * configure the protocol, open it, and check that port and host are given.
 */
namespace InstrumentManager.Core.IO.Modbus.ModbusAdapters
{
    using System;
    using System.IO.Ports;
    using System.Runtime.ExceptionServices;

    using ZenveTro.Modbus.Master;

    using InstrumentManager.Core.Exceptions;

    public class TcpMudbusConnectionAdapter : ModbusConnectionAdapter
    {
        public const string Type = "tcp";

        public TcpMudbusConnectionAdapter(ModbusConnectionSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// An unset port or a blank hostname leaves the protocol's own value in place instead of
        /// failing here; missing values are rejected in ValidateSettings.
        /// </summary>
        protected override MbusMasterFunctions CreateAndConfigure()
        {
            var protocol = new MbusTcpMasterProtocol();
            
            if (this.Settings.TcpPort.HasValue)
                protocol.port = this.Settings.TcpPort.Value;

            if (!string.IsNullOrWhiteSpace(this.Settings.Hostname))
                protocol.hostName = this.Settings.Hostname;

            return protocol;
        }

        /// <summary>
        /// On .NET Framework this attribute lets corrupted-state exceptions, such as access
        /// violations, be handled within this method.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override int OpenInternal()
        {
            // The cast requires Connection to be the object built by CreateAndConfigure, and the
            // integer status code is returned to the caller as is.
            return ((MbusTcpMasterProtocol)this.Connection).openProtocol();
        }

        /// <summary>
        /// The port is checked first, so when neither is set, only the port message is thrown.
        /// </summary>
        protected override void ValidateSettings()
        {
            if (!this.Settings.TcpPort.HasValue)
                throw new MeterOperationException("Wrong TCP settings: TcpPort required");

            if (string.IsNullOrWhiteSpace(this.Settings.Hostname))
                throw new MeterOperationException("Wrong TCP settings: Hostname required");
        }
    }
}
