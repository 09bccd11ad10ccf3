/*
 * Wraps an RTU Modbus master from the ZenveTro library as a meter connection. Open creates and
 * configures the protocol object when none exists, opens the serial port and raises
 * ConnectionChanged on success. Read and Write split register ranges into requests of at most
 * MaxRequestLength registers. ReadInternal and WriteInternal add ReadOffset to the address and
 * turn non-success statuses into MbusOperationException through ValidateResult. Close drops the
 * protocol object, so the next Open builds a fresh one. The Task-returning methods do their work
 * synchronously.
 */
using ZenveTro.Modbus.Master;
using System;
using System.Threading.Tasks;
using Contracts = InstrumentManager.Contracts;
using RawModbusConnection = ZenveTro.Modbus.Master.MbusMasterFunctions;
using InstrumentManager.Core.Exceptions;

namespace InstrumentManager.Core.IO.Modbus
{
    public class ModbusConnection : Contracts.IMeterConnection, IDisposable
    {
        /// <summary>
        /// Used whenever the configured timeout converts to zero milliseconds; being a mutable
        /// static field, a change affects every instance.
        /// </summary>
        public static int DefaultTimeout = 1000;

        public ushort MaxRequestLength => 125;

        /// <summary>
        /// Added to the address of every read and write request, so with the default of 1 a
        /// caller's register 0 is sent as 1.
        /// </summary>
        public int ReadOffset { get; set; } = 1;

        /// <summary>
        /// Set only after a successful open; IsOpened and Close also require the library to report
        /// the port open.
        /// </summary>
        private bool _opened;

        private RawModbusConnection _connection;

        private readonly ModbusConnectionSettings _settings;

        public event EventHandler ConnectionChanged;

        public ModbusConnection(ModbusConnectionSettings settings)
        {
            _settings = settings;
        }

        public Task Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            // Ranges shorter than 125 go out as one request; exactly 125 takes the loop, which
            // sends one full chunk.
            if (length < MaxRequestLength)
            {
                ushort[] buf = new ushort[length];
                ReadInternal(slaveId, registerId, length, buf);
                Array.Copy(buf, 0, buffer, bufferStartIndex, length);
            }
            else
            {
                // Example: length 300 sends 125 registers at idx 0, 125 at idx 125, then 50 at idx
                // 250 after the resize.
                int idx = 0;
                ushort[] buf = new ushort[MaxRequestLength];
                while (idx < length)
                {
                    if (idx + buf.Length > length)
                    {
                        // Shrinks the last chunk so the request never covers registers past the
                        // requested range.
                        Array.Resize(ref buf, length - idx);
                    }

                    ReadInternal(slaveId, registerId + idx, buf.Length, buf);
                    Array.Copy(buf, 0, buffer, bufferStartIndex + idx, buf.Length);
                    idx += buf.Length;
                }
            }
            return Task.CompletedTask;
        }

        private void ReadInternal(ushort slaveId, int registerId, int length, ushort[] buffer)
        {
            // The library fills buffer in place, and the caller copies it out only after
            // ValidateResult has passed.
            int status = _connection.readMultipleRegisters(slaveId, registerId + ReadOffset, buffer, length);
            ValidateResult(status, nameof(_connection.readMultipleRegisters));
        }

        public Task Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            if (length < MaxRequestLength)
            {
                ushort[] buf = new ushort[length];
                // Copies the caller's slice so the library sees exactly length registers starting
                // at bufferStartIndex.
                Array.Copy(buffer, bufferStartIndex, buf, 0, buf.Length);
                WriteInternal(slaveId, registerId, length, buf);
            }
            else
            {
                int idx = 0;
                ushort[] temp = new ushort[MaxRequestLength];
                while (idx < length)
                {
                    if (idx + temp.Length > length)
                    {
                        Array.Resize(ref temp, length - idx);
                    }

                    // Chunks use the same split as Read: a full 125 registers each, with the final
                    // one shrunk to the remainder.
                    Array.Copy(buffer, bufferStartIndex + idx, temp, 0, temp.Length);
                    WriteInternal(slaveId, registerId + idx, temp.Length, temp);
                    idx += temp.Length;
                }
            }
            return Task.CompletedTask;
        }

        private void WriteInternal(ushort slaveId, int registerId, int length, ushort[] buffer)
        {
            int status = _connection.writeMultipleRegisters(slaveId, registerId + ReadOffset, buffer, length);
            ValidateResult(status, nameof(_connection.writeMultipleRegisters));
        }

        public void Dispose()
        {
            Close();
        }

		public bool IsOpened
        {
            // This attribute lets the catch below observe corrupted-state exceptions, such as
            // access violations, raised by the library.
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			get
			{
				try
				{
					return _opened && _connection?.isOpen() == true;
				}
				catch
				{
					// Discarding the object makes the next Open create and configure a new
					// protocol instance.
					_connection = null;
					return false;
				}
			}
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public Task Open()
        {
            if (string.IsNullOrEmpty(_settings.PortName))
            {
                throw new MeterOperationException("Invalid connection settings: PortName is wrong");
            }

            // Timeout and retry settings are applied only to a newly created object; an existing
            // one keeps its earlier values.
            if (_connection is null)
            {
                _connection = new MbusRtuMasterProtocol();
                int timeout = (int)_settings.Timeout.TotalMilliseconds;
                _connection.timeout = timeout == 0 ? DefaultTimeout : timeout;
                _connection.retryCnt = _settings.RetryPolicy;
            }

            // An already open port is only marked opened, without raising ConnectionChanged.
            if (_connection.isOpen())
            {
                _opened = true;
                return Task.CompletedTask;
            }

            _opened = false;
            try
            {
                // The cast is needed because the serial-port overload of openProtocol is taken
                // from the RTU type.
                var min = (MbusRtuMasterProtocol)_connection;

                // BaudRate, DataBits, StopBits and Parity must be set; a null value throws before
                // the port is touched.
                int ret = min.openProtocol(_settings.PortName,
                    _settings.BaudRate!.Value,
                    _settings.DataBits!.Value,
                    ((System.IO.Ports.StopBits)_settings.StopBits!.Value).ToModbus(),
                    ((System.IO.Ports.Parity)_settings.Parity!).ToModbus());

                ValidateResult(ret, nameof(min.openProtocol));

                _connection.configureSwappedFloats();
                // Reapplies the timeout after opening, using the same zero-to-default rule as
                // above.
                _connection.timeout = (int)_settings.Timeout.TotalMilliseconds == 0 ? DefaultTimeout : (int)_settings.Timeout.TotalMilliseconds;

                _opened = true;
            }
            catch (AccessViolationException ex)
            {
                throw new MbusOperationException(-1, nameof(_connection.closeProtocol), "Access violation: " + ex.Message);
            }
            finally
            {
                // A failed open leaves _opened false, so the event fires only on success.
                if (_opened)
                {
                    ConnectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            return Task.CompletedTask;
        }

        public void Close()
        {
            // When the library already reports the port closed, the object is kept and only the
            // flag is reset.
            if (_opened && _connection?.isOpen() == true)
            {
                try
                {
                    _connection.closeProtocol();
                    _connection = null;
                }
                catch (AccessViolationException ex)
                {
                    throw new MbusOperationException(-1, nameof(_connection.closeProtocol), "Access violation: " + ex.Message);
                }
            }

            _opened = false;
        }

        private void ValidateResult(int result, string operationName)
        {
            if (result == BusProtocolErrors.FTALK_SUCCESS)
            {
                return;
            }

            // Uses the library's text for the code when it has one, otherwise reports only the
            // numeric code.
            string definition = BusProtocolErrors.getBusProtocolErrorText(result);
            if (!string.IsNullOrEmpty(definition))
            {
                throw new MbusOperationException(result, operationName, definition);
            }
            else
            {
                throw new MbusOperationException(result, operationName);
            }
        }

        /// <summary>
        /// Requires a prior Open because _connection is used without a null check. Fails on a bad
        /// call status or a non-zero device exception status.
        /// </summary>
        public void Validate()
        {
            string opName = nameof(_connection.readExceptionStatus);
            ushort slaveId = _settings.SlaveId;
            int ret = _connection.readExceptionStatus(slaveId, out byte exceptionStatus);
            if (ret != BusProtocolErrors.FTALK_SUCCESS)
            {
                throw new MbusOperationException(ret, opName);
            }

            if (exceptionStatus != BusProtocolErrors.FTALK_SUCCESS)
            {
                throw new MbusOperationException(exceptionStatus, opName);
            }
        }

        /// <summary>
        /// Intentionally empty; all setup happens in Open.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
