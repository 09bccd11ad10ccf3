// Stands in for a flow meter (a device) on the Modbus side: a Modbus slave whose register image is seeded
// from a parameter definition file the way the core reads one (ParameterContainerDto -> MeterState ->
// ModbusMeterSerializer). It answers function codes 3 (read holding registers), 16 (write multiple registers)
// and 7 (read exception status) for its own slave id only, over Modbus TCP on 127.0.0.1 and over Modbus RTU
// on a serial device. Registers that the definition file does not hold give exception 02 (illegal address).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.IO.Modbus;

namespace InstrumentManager.StandIns
{
    public sealed class MeterStandIn : IDisposable
    {
        private readonly ushort[] _registers = new ushort[0x10000];
        private readonly bool[] _defined = new bool[0x10000];
        private readonly byte _slaveId;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private TcpListener _listener;
        private SerialPort _serial;

        public MeterStandIn(Stream definition, byte slaveId)
        {
            _slaveId = slaveId;
            var serializer = new ModbusMeterSerializer();
            var values = ParameterContainerDto.Deserialize(definition).FromDto().ParameterGroups
                .SelectMany(g => g.Parameters).Where(p => p.ModbusId > 0).SelectMany(p => p.Values);
            foreach (var value in values)
            {
                serializer.Serialize(value, _registers, value.RegisterId);
                Array.Fill(_defined, true, value.RegisterId, value.Size);
            }
        }

        /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (0: any free port); returns the port.</summary>
        public int StartTcp(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = AcceptClients();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void StartSerial(string portName, int baudRate = 19200)
        {
            _serial = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One) { ReadTimeout = 50 };
            _serial.Open();
            new Thread(ServeSerial) { IsBackground = true, Name = "MeterStandIn RTU" }.Start();
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener?.Stop();
            _serial?.Close();
        }

        /// <summary>Answers one request PDU; null when the request is not for this slave.</summary>
        public byte[] Answer(byte slaveId, byte[] pdu)
        {
            if (slaveId != _slaveId || pdu.Length == 0)
            {
                return null;
            }

            byte fc = pdu[0];
            if (fc == 7)
            {
                return pdu.Length == 1 ? new byte[] { 7, 0 } : ExceptionReply(fc, 3);
            }
            if (fc != 3 && fc != 16)
            {
                return ExceptionReply(fc, 1);
            }

            int address = pdu.Length >= 5 ? Word(pdu, 1) : -1, count = pdu.Length >= 5 ? Word(pdu, 3) : 0;
            bool wellFormed = fc == 3
                ? pdu.Length == 5 && count >= 1 && count <= 125
                : pdu.Length >= 6 && count >= 1 && count <= 123 && pdu[5] == 2 * count && pdu.Length == 6 + 2 * count;
            if (!wellFormed)
            {
                return ExceptionReply(fc, 3);
            }

            lock (_registers)
            {
                if (address + count > _defined.Length || Array.IndexOf(_defined, false, address, count) >= 0)
                {
                    return ExceptionReply(fc, 2);
                }

                if (fc == 16)
                {
                    for (int i = 0; i < count; i++)
                    {
                        _registers[address + i] = (ushort)Word(pdu, 6 + 2 * i);
                    }
                    return pdu.Take(5).ToArray();
                }

                var answer = new byte[2 + 2 * count];
                answer[0] = 3;
                answer[1] = (byte)(2 * count);
                for (int i = 0; i < count; i++)
                {
                    answer[2 + 2 * i] = (byte)(_registers[address + i] >> 8);
                    answer[3 + 2 * i] = (byte)_registers[address + i];
                }
                return answer;
            }
        }

        private async Task AcceptClients()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = ServeTcp(client);
            }
        }

        // Modbus TCP: MBAP header (transaction, protocol 0, length, unit id) and the PDU.
        private async Task ServeTcp(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var header = new byte[7];
                try
                {
                    while (true)
                    {
                        await stream.ReadExactlyAsync(header, _stop.Token).ConfigureAwait(false);
                        int length = Word(header, 4);
                        if (Word(header, 2) != 0 || length < 2 || length > 254)
                        {
                            return;
                        }
                        var pdu = new byte[length - 1];
                        await stream.ReadExactlyAsync(pdu, _stop.Token).ConfigureAwait(false);
                        var answer = Answer(header[6], pdu);
                        if (answer == null)
                        {
                            continue;
                        }
                        var reply = new byte[7 + answer.Length];
                        Array.Copy(header, reply, 4);
                        reply[4] = (byte)((answer.Length + 1) >> 8);
                        reply[5] = (byte)(answer.Length + 1);
                        reply[6] = header[6];
                        answer.CopyTo(reply, 7);
                        await stream.WriteAsync(reply, _stop.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {
                    // the master closed the connection, or the stand-in stops
                }
            }
        }

        // Modbus RTU: slave id, PDU, CRC-16 (low byte first); a pause in the traffic ends a partial frame.
        private void ServeSerial()
        {
            var frame = new List<byte>();
            var buffer = new byte[512];
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    int n = _serial.Read(buffer, 0, buffer.Length);
                    frame.AddRange(buffer.Take(n));
                }
                catch (TimeoutException)
                {
                    frame.Clear();
                    continue;
                }
                catch (Exception)
                {
                    return;
                }

                while (frame.Count >= 4)
                {
                    int length = frame[1] switch
                    {
                        3 => 8,
                        7 => 4,
                        16 => frame.Count >= 7 ? 9 + frame[6] : int.MaxValue,
                        _ => frame.Count,
                    };
                    if (frame.Count < length)
                    {
                        break;
                    }

                    var request = frame.Take(length).ToArray();
                    frame.RemoveRange(0, length);
                    if (Crc16(request, length - 2) != (request[length - 2] | request[length - 1] << 8))
                    {
                        frame.Clear();
                        break;
                    }

                    var answer = Answer(request[0], request.Skip(1).Take(length - 3).ToArray());
                    if (answer != null)
                    {
                        var reply = new byte[answer.Length + 3];
                        reply[0] = _slaveId;
                        answer.CopyTo(reply, 1);
                        int crc = Crc16(reply, reply.Length - 2);
                        reply[reply.Length - 2] = (byte)crc;
                        reply[reply.Length - 1] = (byte)(crc >> 8);
                        _serial.Write(reply, 0, reply.Length);
                    }
                }
            }
        }

        private static int Crc16(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        private static byte[] ExceptionReply(byte fc, byte code) => new byte[] { (byte)(fc | 0x80), code };

        private static int Word(byte[] data, int index) => data[index] << 8 | data[index + 1];
    }
}
