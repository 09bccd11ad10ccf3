// Stand-in for a flow meter (a device), run on its own: starts the MeterStandIn Modbus slave on a parameter
// definition file, over Modbus TCP on 127.0.0.1 and/or Modbus RTU on a serial device, until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace InstrumentManager.StandIns
{
    public static class Program
    {
        private const string Usage =
            "usage: MeterStandIn --params <definition.xml> [--slave <id>] [--tcp <port>] [--serial <device> [--baud <rate>]]";

        public static int Main(string[] args)
        {
            string parameters = null, serial = null;
            int? tcpPort = null;
            int slaveId = 1, baudRate = 19200;
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--params": parameters = value; break;
                        case "--slave": slaveId = byte.Parse(value); break;
                        case "--tcp": tcpPort = int.Parse(value); break;
                        case "--serial": serial = value; break;
                        case "--baud": baudRate = int.Parse(value); break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                parameters = null;
            }

            if (parameters == null || (tcpPort == null && serial == null))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            MeterStandIn meter;
            using (var file = File.OpenRead(parameters))
            {
                meter = new MeterStandIn(file, (byte)slaveId);
            }

            using (meter)
            using (var stop = new ManualResetEventSlim())
            {
                if (tcpPort != null)
                {
                    Console.WriteLine($"Modbus TCP on 127.0.0.1:{meter.StartTcp(tcpPort.Value)}, slave {slaveId}");
                }
                if (serial != null)
                {
                    meter.StartSerial(serial, baudRate);
                    Console.WriteLine($"Modbus RTU on {serial} at {baudRate} baud, slave {slaveId}");
                }
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
