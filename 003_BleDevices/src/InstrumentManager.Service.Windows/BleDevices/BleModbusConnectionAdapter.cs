/*
 * Implements the meter connection over Bluetooth LE by sending hand-built Modbus RTU frames
 * through a serial-style GATT service. Open resolves the device, session, service and both
 * characteristics, subscribes to notifications and only then marks the link open; Close releases
 * them all and can run at any time. Read and Write split requests into chunks, and each chunk
 * passes through Transact (retries), SendAndReceive (writes the frame in MTU-sized pieces and
 * waits) and ReplyPdu (checks the answer). A new transaction clears the shared receive buffer and
 * replaces the pending reply, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.IO.Modbus.ModbusAdapters;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BusProtocolErrors = ZenveTro.Modbus.Master.BusProtocolErrors;

[assembly: InternalsVisibleTo("InstrumentManager.Tests")]

namespace InstrumentManager.BleDevices
{
    /// <summary>
    /// Carries the program's Modbus requests (function codes 3, 16 and 7) over the meter's Bluetooth LE link.
    /// The adapter expects the meter to offer the Nordic UART Service, a serial-over-BLE service: every request goes
    /// as a Modbus RTU frame (slave id, PDU, CRC-16) to its RX characteristic, and the reply is collected from the
    /// notifications of its TX characteristic.
    /// </summary>
    public class BleModbusConnectionAdapter : IMeterConnection
    {
        public static readonly Guid SerialServiceUuid = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid RxCharacteristicUuid = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid TxCharacteristicUuid = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        /// <summary>
        /// Modbus limits: a function 3 read carries at most 125 registers and a function 16 write
        /// at most 123, so longer requests are split.
        /// </summary>
        private const int MaxReadLength = 125;
        private const int MaxWriteLength = 123;

        private readonly ModbusConnectionSettings _settings;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Bytes gathered from TX notifications for the current reply; the lock on this list also
        /// guards _reply.
        /// </summary>
        private readonly List<byte> _received = new List<byte>();
        private TaskCompletionSource<byte[]> _reply;
        private BluetoothLEDevice _device;
        private GattSession _session;
        private GattDeviceService _service;
        private GattCharacteristic _rx;
        private GattCharacteristic _tx;
        private bool _opened;

        public BleModbusConnectionAdapter(ModbusConnectionSettings settings, IDialogService dialogService)
        {
            _settings = settings;
            _dialogService = dialogService;
        }

        public event EventHandler ConnectionChanged;

        /// <summary>
        /// Needs both the flag set at the end of Open and a live connection. After the link drops
        /// this reads false while _opened stays true, and the next Open closes and reconnects.
        /// </summary>
        public bool IsOpened => _opened && _device?.ConnectionStatus == BluetoothConnectionStatus.Connected;

        public void Initialize()
        {
            if (string.IsNullOrWhiteSpace(_settings.BleDeviceId))
            {
                throw new MeterOperationException($"Wrong Bluetooth settings: {nameof(_settings.BleDeviceId)} required");
            }
        }

        public async Task Open()
        {
            if (IsOpened)
            {
                return;
            }

            Initialize();
            // Closing first drops whatever an earlier, lost link left behind before new handles
            // are taken.
            Close();
            try
            {
                _device = await BluetoothLEDevice.FromIdAsync(_settings.BleDeviceId).AsTask().ConfigureAwait(false)
                          ?? throw new MeterConnectionException($"Bluetooth LE device {_settings.BleDeviceId} is not found");
                _session = await GattSession.FromDeviceIdAsync(_device.BluetoothDeviceId).AsTask().ConfigureAwait(false);
                _session.MaintainConnection = true;

                var services = await _device.GetGattServicesForUuidAsync(SerialServiceUuid, BluetoothCacheMode.Uncached)
                    .AsTask().ConfigureAwait(false);
                _service = (services.Status == GattCommunicationStatus.Success ? services.Services.FirstOrDefault() : null)
                           ?? throw new MeterConnectionException(
                               $"Bluetooth LE device {_device.Name} does not offer the serial service ({services.Status})");
                _rx = await Characteristic(RxCharacteristicUuid).ConfigureAwait(false);
                _tx = await Characteristic(TxCharacteristicUuid).ConfigureAwait(false);

                // The handler is attached before notifications are enabled, so an early
                // notification is not missed.
                _tx.ValueChanged += OnValueChanged;
                var status = await _tx.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.Notify).AsTask().ConfigureAwait(false);
                if (status != GattCommunicationStatus.Success)
                {
                    throw new MeterConnectionException($"Bluetooth LE device {_device.Name} refuses notifications ({status})");
                }

                _device.ConnectionStatusChanged += OnConnectionStatusChanged;
                _opened = true;
            }
            catch
            {
                // Any failure releases the partly opened handles before rethrowing, so
                // ConnectionChanged is raised only after a complete open.
                Close();
                throw;
            }

            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            // Handlers come off before disposal; the null checks let Close run on an adapter that
            // is already closed or was never opened.
            if (_tx != null)
            {
                _tx.ValueChanged -= OnValueChanged;
            }

            if (_device != null)
            {
                _device.ConnectionStatusChanged -= OnConnectionStatusChanged;
            }

            _service?.Dispose();
            _session?.Dispose();
            _device?.Dispose();
            _service = null;
            _session = null;
            _device = null;
            _rx = _tx = null;
            _opened = false;
        }

        public async Task Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            // Example: 300 registers from register 1000 go as reads of 125 at 1000, 125 at 1125
            // and 50 at 1250, each filling its own part of buffer.
            for (int done = 0; done < length; done += MaxReadLength)
            {
                int count = Math.Min(MaxReadLength, length - done);
                var pdu = await Transact(ReadRequest((byte)slaveId, registerId + done, count), "readMultipleRegisters")
                    .ConfigureAwait(false);
                for (int i = 0; i < count; i++)
                {
                    // The reply PDU is the function code, the byte count, then two bytes per
                    // register with the high byte first, hence the offset of 2.
                    buffer[bufferStartIndex + done + i] = (ushort)(pdu[2 + 2 * i] << 8 | pdu[3 + 2 * i]);
                }
            }
        }

        public async Task Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            for (int done = 0; done < length; done += MaxWriteLength)
            {
                int count = Math.Min(MaxWriteLength, length - done);
                // Each chunk advances both the register address and the index into buffer by the
                // registers already sent.
                await Transact(WriteRequest((byte)slaveId, registerId + done, buffer, bufferStartIndex + done, count),
                    "writeMultipleRegisters").ConfigureAwait(false);
            }
        }

        public void Validate()
        {
            const string operation = "readExceptionStatus";
            // Blocks the caller until the transaction ends. The PDU is the function code followed
            // by one status byte, which must equal the library's success code or becomes the error
            // code.
            var pdu = Transact(ExceptionStatusRequest((byte)_settings.SlaveId), operation).GetAwaiter().GetResult();
            if (pdu[1] != BusProtocolErrors.FTALK_SUCCESS)
            {
                throw new MbusOperationException(pdu[1], operation);
            }
        }

        public void Dispose()
        {
            Close();
        }

        private async Task<GattCharacteristic> Characteristic(Guid uuid)
        {
            // Reads _service, so it works only during Open after the service is set; the first
            // characteristic with the UUID is taken.
            var result = await _service.GetCharacteristicsForUuidAsync(uuid, BluetoothCacheMode.Uncached)
                .AsTask().ConfigureAwait(false);
            return (result.Status == GattCommunicationStatus.Success ? result.Characteristics.FirstOrDefault() : null)
                   ?? throw new MeterConnectionException(
                       $"Bluetooth LE device {_device.Name} lacks the serial characteristic {uuid} ({result.Status})");
        }

        private async Task<byte[]> Transact(byte[] request, string operation)
        {
            // Time-outs and checksum errors are retried up to RetryPolicy more times, so 2 allows
            // at most 3 attempts; other exceptions, and a failed last attempt, reach the caller.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return ReplyPdu(request, await SendAndReceive(request, operation).ConfigureAwait(false), operation);
                }
                catch (MbusOperationException e) when (attempt < _settings.RetryPolicy &&
                                                       (e.ResultCode == BusProtocolErrors.FTALK_REPLY_TIMEOUT_ERROR ||
                                                        e.ResultCode == BusProtocolErrors.FTALK_CHECKSUM_ERROR))
                {
                }
            }
        }

        private async Task<byte[]> SendAndReceive(byte[] request, string operation)
        {
            // The local copy keeps the null check and the writes on the same reference even if
            // Close clears the field meanwhile.
            var rx = _rx;
            if (!IsOpened || rx == null)
            {
                throw new MeterConnectionException("The Bluetooth LE link to the meter is not open");
            }

            // RunContinuationsAsynchronously keeps the awaiting code from running inside the
            // notification handler while that handler holds the lock.
            var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_received)
            {
                // Clearing the buffer and installing the new reply together, before anything is
                // written, keeps bytes of an earlier reply out of this one.
                _received.Clear();
                _reply = reply;
            }

            // A zero or negative configured time-out falls back to the adapter's default.
            var timeout = _settings.Timeout > TimeSpan.Zero
                ? _settings.Timeout
                : TimeSpan.FromMilliseconds(ModbusConnectionAdapter.DefaultTimeout);
            // The timer starts before the first write, so the time-out covers sending as well as
            // waiting.
            var expired = Task.Delay(timeout);
            var option = rx.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write)
                ? GattWriteOption.WriteWithResponse
                : GattWriteOption.WriteWithoutResponse;
            // Each write carries at most MaxPduSize less the 3-byte ATT header, but never under 20
            // bytes. Example: at 23, the 255-byte frame of a 123-register write goes in twelve
            // pieces of 20 and one of 15.
            int chunk = Math.Max(20, _session.MaxPduSize - 3);
            for (int sent = 0; sent < request.Length; sent += chunk)
            {
                var status = await rx.WriteValueAsync(request.AsBuffer(sent, Math.Min(chunk, request.Length - sent)), option)
                    .AsTask().ConfigureAwait(false);
                if (status != GattCommunicationStatus.Success)
                {
                    throw new MeterConnectionException($"Writing to the Bluetooth LE device failed ({status})");
                }
            }

            // If the time-out wins, a later reply completes a task nobody awaits, and the next
            // request clears the buffer and installs a new one.
            if (await Task.WhenAny(reply.Task, expired).ConfigureAwait(false) != reply.Task)
            {
                throw new MbusOperationException(BusProtocolErrors.FTALK_REPLY_TIMEOUT_ERROR, operation, "Reply time-out");
            }

            // Result does not block here because WhenAny has already seen the reply task finish.
            return reply.Task.Result;
        }

        private void OnValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            lock (_received)
            {
                // A frame may arrive split over several notifications; bytes accumulate until
                // ReplyLength knows the full length and that many are present, and only that
                // prefix is handed on.
                _received.AddRange(args.CharacteristicValue.ToArray());
                int length = ReplyLength(_received);
                if (length > 0 && _received.Count >= length)
                {
                    // TrySetResult ignores further notifications once the reply is set; _reply is
                    // null before the first request.
                    _reply?.TrySetResult(_received.GetRange(0, length).ToArray());
                }
            }
        }

        private void OnConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // The user is told only of a disconnect, but every status change raises
            // ConnectionChanged so listeners can check IsOpened again.
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                _dialogService?.ShowNotification($"The Bluetooth LE link to {sender.Name} is lost", "Bluetooth LE");
            }

            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        // Modbus RTU framing: requests are 0-based register addresses, as on the wire.

        internal static byte[] ReadRequest(byte slaveId, int address, int count) =>
            Frame(slaveId, 3, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count);

        /// <summary>
        /// Function 16 PDU: address and register count high byte first, the byte count (two per
        /// register), then the values high byte first. Example: 2 registers at 10 give 16, 0, 10,
        /// 0, 2, 4 and four value bytes.
        /// </summary>
        internal static byte[] WriteRequest(byte slaveId, int address, ushort[] values, int start, int count)
        {
            var pdu = new byte[6 + 2 * count];
            pdu[0] = 16;
            pdu[1] = (byte)(address >> 8);
            pdu[2] = (byte)address;
            pdu[3] = (byte)(count >> 8);
            pdu[4] = (byte)count;
            pdu[5] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                pdu[6 + 2 * i] = (byte)(values[start + i] >> 8);
                pdu[7 + 2 * i] = (byte)values[start + i];
            }

            return Frame(slaveId, pdu);
        }

        internal static byte[] ExceptionStatusRequest(byte slaveId) => Frame(slaveId, 7);

        /// <summary>
        /// Layout: slave id, PDU, then the CRC over both, low byte first as Modbus RTU sends it; a
        /// 5-byte PDU makes an 8-byte frame.
        /// </summary>
        internal static byte[] Frame(byte slaveId, params byte[] pdu)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = slaveId;
            pdu.CopyTo(frame, 1);
            ushort crc = Crc16(frame, pdu.Length + 1);
            frame[pdu.Length + 1] = (byte)crc;
            frame[pdu.Length + 2] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// CRC-16/MODBUS starts at 0xFFFF and shifts each byte out bit by bit with the reflected
        /// polynomial 0xA001. Only the first count bytes count, so a reply can be checked without
        /// its trailing CRC.
        /// </summary>
        internal static ushort Crc16(IReadOnlyList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }

        /// <summary>The length of the reply frame the received bytes start with; 0 while it is not known yet.</summary>
        internal static int ReplyLength(IReadOnlyList<byte> received)
        {
            // The length is unknown until the third byte, which holds the byte count of a read
            // reply.
            if (received.Count < 3)
            {
                return 0;
            }

            byte function = received[1];
            // Exception and function 7 replies are slave id, function, one byte and CRC, 5 bytes.
            // A read reply adds its byte count (2 registers give 5 + 4 = 9), and a write echo is
            // 8. Any other function takes what has arrived so far.
            return (function & 0x80) != 0 || function == 7 ? 5
                : function == 3 ? 5 + received[2]
                : function == 16 ? 8
                : received.Count;
        }

        /// <summary>Checks a reply frame against its request and returns the reply's PDU (function code onwards).</summary>
        internal static byte[] ReplyPdu(byte[] request, byte[] reply, string operation)
        {
            // Five bytes is the shortest frame this accepts: slave id, function, one byte and the
            // two CRC bytes.
            if (reply.Length < 5)
            {
                throw new MbusOperationException(BusProtocolErrors.FTALK_INVALID_FRAME_ERROR, operation, "Invalid frame error");
            }

            // The CRC covers everything but its own two bytes and is compared low byte first.
            ushort crc = Crc16(reply, reply.Length - 2);
            if (reply[^2] != (byte)crc || reply[^1] != (byte)(crc >> 8))
            {
                throw new MbusOperationException(BusProtocolErrors.FTALK_CHECKSUM_ERROR, operation, "Checksum error");
            }

            var pdu = reply[1..^2];
            // An exception reply echoes the request's function code with the high bit set; codes 1
            // to 4 get their own result codes, others the generic one.
            if (reply[0] == request[0] && pdu[0] == (request[1] | 0x80))
            {
                int code = pdu[1];
                throw new MbusOperationException(
                    code is >= 1 and <= 4
                        ? BusProtocolErrors.FTALK_MBUS_EXCEPTION_RESPONSE + code
                        : BusProtocolErrors.FTALK_MBUS_EXCEPTION_RESPONSE,
                    operation, $"Modbus exception response {code:X2}");
            }

            // The reply must come from the addressed slave, echo the function and fit it. For a
            // read, request[5] is the low byte of the register count, so 3 registers need a 7-byte
            // PDU with byte count 6. A write must echo the address and count, and a function 7
            // reply carries one status byte.
            bool valid = reply[0] == request[0] && pdu[0] == request[1] && pdu[0] switch
            {
                3 => pdu.Length == 2 + 2 * request[5] && pdu[1] == 2 * request[5],
                16 => pdu.AsSpan(1).SequenceEqual(request.AsSpan(2, 4)),
                7 => pdu.Length == 2,
                _ => false
            };
            if (!valid)
            {
                throw new MbusOperationException(BusProtocolErrors.FTALK_INVALID_REPLY_ERROR, operation, "Invalid reply error");
            }

            return pdu;
        }
    }
}
