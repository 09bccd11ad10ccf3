/*
 * Serial RTU variant of the Modbus adapter: it requires port name, baud rate, data bits, stop bits
 * and parity before any protocol object is built, copies them onto an MbusRtuMasterProtocol and
 * opens it when the base Open asks.
 */
using System.IO.Ports;
using ZenveTro.Modbus.Master;
using InstrumentManager.Core.Exceptions;
using BusProtocolErrors = ZenveTro.Modbus.Master.BusProtocolErrors;


namespace InstrumentManager.Core.IO.Modbus.ModbusAdapters
{
    public class RtuModbusConnectionAdapter : ModbusConnectionAdapter
    {
        public RtuModbusConnectionAdapter(ModbusConnectionSettings settings) : base(settings)
        {

        }

        /// <summary>
        /// Copies only the settings that have values; because Initialize runs ValidateSettings
        /// first, all five are set on that path.
        /// </summary>
        protected override MbusMasterFunctions CreateAndConfigure()
        {
            var result = new MbusRtuMasterProtocol();
            if (!string.IsNullOrWhiteSpace(Settings.PortName))
            {
                result.portName = Settings.PortName;
            }

            if (Settings.BaudRate.HasValue)
            {
                result.baudRate = Settings.BaudRate.Value;
            }

            if (Settings.DataBits.HasValue)
            {
                result.dataBits = Settings.DataBits.Value;
            }

            if (Settings.StopBits.HasValue)
            {
                result.stopBits = Settings.StopBits.Value.ToModbus();
            }

            if (Settings.Parity.HasValue)
            {
                result.parity = Settings.Parity.Value.ToModbus();
            }

            return result;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override int OpenInternal()
        {
            // Builds the protocol object if it is missing, so the cast below sees an object
            // created by CreateAndConfigure.
            if (Connection == null)
            {
                Initialize();
            }

            // The status code is returned unchecked; the base Open validates it.
            return ((MbusRtuMasterProtocol)Connection).openProtocol();
        }
        /// <summary>
        /// Checks the settings in a fixed order and throws MeterOperationException naming the first
        /// one missing.
        /// </summary>
        protected override void ValidateSettings()
        {
            if (string.IsNullOrWhiteSpace(Settings.PortName))
            {
                throw new MeterOperationException("Wrong COM settings: PortName required");
            }
            if (!Settings.BaudRate.HasValue)
            {
                throw new MeterOperationException("Wrong COM settings: BaudRate required");
            }
            if (!Settings.DataBits.HasValue)
            {
                throw new MeterOperationException("Wrong COM settings: DataBits required");
            }
            if (!Settings.StopBits.HasValue)
            {
                throw new MeterOperationException("Wrong COM settings: StopBits required");
            }
            if (!Settings.Parity.HasValue)
            {
                throw new MeterOperationException("Wrong COM settings: Parity required");
            }
        }
    }
}
