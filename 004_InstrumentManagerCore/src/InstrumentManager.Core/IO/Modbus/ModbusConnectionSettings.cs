/*
 * Holds serial, TCP and Bluetooth connection options in one type. ConnectionType selects which
 * group applies; the factory treats only its TCP type string as TCP. The parameterless form leaves
 * the nullable fields null, while the full constructor fills both serial and TCP groups.
 */
namespace InstrumentManager.Core.IO.Modbus
{
    using System;
    using System.IO.Ports;

    public class ModbusConnectionSettings
    {
        public string ConnectionType { get; set; }

        /// <summary>
        /// Defaults to 2 in both constructors unless a different value is passed.
        /// </summary>
        public int RetryPolicy { get; set; } = 2;
        public ushort SlaveId { get; set; }

        public string PortName { get; set; }

        /// <summary>
        /// These nullable serial options stay null unless the full constructor or a setter assigns
        /// them.
        /// </summary>
        public int? BaudRate { get; set; }
        public int? DataBits { get; set; }
        public Parity? Parity { get; set; }
        public StopBits? StopBits { get; set; }

        /// <summary>
        /// Zero when built with the parameterless constructor and never set.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        public string Hostname { get; set; }
        public short? TcpPort { get; set; }

        public string BleDeviceId { get; set; }


        public ModbusConnectionSettings()
        {
        }

        public ModbusConnectionSettings(string connectionType,TimeSpan timeout, ushort slaveId, string portName, int baudRate, int dataBits = 8,
            Parity parity = System.IO.Ports.Parity.None, StopBits stopBits = System.IO.Ports.StopBits.One,
            // tcp
            string tcpHostname = "127.0.0.1", short tcpPort = 502,
            int retryPolicy = 2)
        {
            this.ConnectionType = connectionType;
            this.SlaveId = slaveId;
            this.PortName = portName;
            this.BaudRate = baudRate;
            this.DataBits = dataBits;
            this.Parity = parity;
            this.StopBits = stopBits;
            this.Timeout = timeout;
            this.RetryPolicy = retryPolicy;

            
            // The TCP host and port are assigned even for serial settings, so a TCP adapter built
            // from these values passes its own checks.
            this.Hostname = tcpHostname;
            this.TcpPort = tcpPort;
        }


    }
}
