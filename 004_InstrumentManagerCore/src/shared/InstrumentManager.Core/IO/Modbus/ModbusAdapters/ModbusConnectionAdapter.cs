/*
 * Wraps a Modbus master protocol object behind the meter connection contract; subclasses build the
 * concrete protocol object, check settings and perform the raw open. Initialize creates and
 * configures the object once, and Open calls it when needed, opens the link and raises
 * ConnectionChanged. Close shuts the link and drops the object, so the next Open builds a fresh
 * one from the current settings. Read and Write split register ranges into requests of at most 125
 * registers and shift every address by ReadOffset, and each protocol status code goes through
 * ValidateResult.
 */
using System;
using System.Threading.Tasks;
using ZenveTro.Modbus.Master;
using IMeterConnection = InstrumentManager.Contracts.IMeterConnection;
using BusProtocolErrors = ZenveTro.Modbus.Master.BusProtocolErrors;
using MbusOperationException = InstrumentManager.Core.Exceptions.MbusOperationException;
using MeterOperationException = InstrumentManager.Core.Exceptions.MeterOperationException;

namespace InstrumentManager.Core.IO.Modbus.ModbusAdapters
{
    public abstract class ModbusConnectionAdapter : IMeterConnection, IDisposable
    {
        /// <summary>
        /// Fallback in milliseconds, used by Initialize when the configured timeout is zero or
        /// negative; as a static field, a change affects every adapter initialized afterwards.
        /// </summary>
        public static int DefaultTimeout = 1000;

        public ushort MaxRequestLength => 125;
        /// <summary>
        /// Added to the register number on every read and write request, so with the default of 1 a
        /// caller asking for register 100 puts 101 on the wire.
        /// </summary>
        public int ReadOffset { get; set; } = 1;

        /// <summary>
        /// Set only after a successful open; IsOpened and Close require both this flag and a live
        /// protocol object.
        /// </summary>
        private bool _opened;
        protected MbusMasterFunctions Connection;
        protected readonly ModbusConnectionSettings Settings;
        public event EventHandler ConnectionChanged;

        protected ModbusConnectionAdapter(ModbusConnectionSettings settings)
        {
            Settings = settings;
        }

        protected abstract MbusMasterFunctions CreateAndConfigure();

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected abstract int OpenInternal();
        /// <summary>
        /// Runs before any protocol object is created, so invalid settings never produce one.
        /// </summary>
        protected abstract void ValidateSettings();

        public bool IsOpened
        {
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
            get
            {
                try
                {
                    return _opened && Connection != null && Connection.isOpen();
                }
                catch
                {
                    // If isOpen throws, the object is abandoned so the next Open creates and
                    // configures a new one; the attribute on the getter lets this catch also
                    // receive corrupted-state exceptions such as access violations where the
                    // runtime honors it.
                    Connection = null;
                    return false;
                }
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Initialize()
        {
            // Does nothing once a protocol object exists, so settings changed after that take
            // effect only after Close has dropped the object.
            if (Connection != null)
            {
                return;
            }

            ValidateSettings();
            
            Connection = CreateAndConfigure();

            int timeout = (int)Settings.Timeout.TotalMilliseconds;
            // A zero or negative timeout falls back to DefaultTimeout, e.g. TimeSpan.Zero gives
            // 1000 ms.
            if (timeout <= 0)
            {
                timeout = DefaultTimeout;
            }

            Connection.timeout = timeout;
            Connection.retryCnt = Settings.RetryPolicy;
        }

        /// <summary>
        /// Asks the slave at Settings.SlaveId for its exception status and throws if the request
        /// fails or the returned status byte differs from FTALK_SUCCESS; Connection must already
        /// exist, so Initialize or Open has to run first.
        /// </summary>
        public void Validate()
        {
            string opName = nameof(Connection.readExceptionStatus);
            ushort slaveId = Settings.SlaveId;
            var result = Connection.readExceptionStatus(slaveId, out byte exceptionStatus);
            if (result != BusProtocolErrors.FTALK_SUCCESS)
            {
                throw new MbusOperationException(result, opName);
            }

            if (exceptionStatus != BusProtocolErrors.FTALK_SUCCESS)
            {
                throw new MbusOperationException(exceptionStatus, opName);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public Task Open()
        {
            if (Connection == null)
            {
                Initialize();
            }

            // An already open link only sets the flag; ConnectionChanged is not raised in this
            // case.
            if (Connection.isOpen())
            {
                _opened = true;
                return Task.CompletedTask;
            }

            // Cleared before opening so that a failed attempt leaves IsOpened false and the
            // finally block raises no event.
            _opened = false;
            try
            {
                ValidateResult(OpenInternal(), "openProtocol");

                // Runs only after the open status has passed ValidateResult.
                Connection.configureSwappedFloats();
                _opened = true;
            }
            catch (AccessViolationException ex)
            {
                // Access violations from the native layer are rethrown as MbusOperationException
                // with code -1; any other exception leaves the method unchanged.
                throw new MbusOperationException(-1, nameof(Connection.closeProtocol),
                    "Access violation: " + ex.Message);
            }
            finally
            {
                if (_opened)
                {
                    ConnectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            return Task.CompletedTask;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Close()
        {
            // closeProtocol is called only for a link this adapter opened and that is still open;
            // otherwise the protocol object is kept and only the flag is cleared.
            if (_opened && Connection != null && Connection.isOpen())
            {
                try
                {
                    Connection.closeProtocol();
                    // Dropping the object makes the next Open run Initialize again with the
                    // current Settings.
                    Connection = null;
                }
                catch (AccessViolationException ex)
                {
                    throw new MbusOperationException(-1, nameof(Connection.closeProtocol),
                        "Access violation: " + ex.Message);
                }
            }

            _opened = false;
        }

        /// <summary>
        /// Fills buffer from bufferStartIndex with length registers starting at registerId; under
        /// 125 registers one request is made, otherwise 300 registers, for example, go as 125, 125
        /// and 50 to registerId, registerId+125 and registerId+250.
        /// </summary>
        public Task Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            if (length < MaxRequestLength)
            {
                var buf = new ushort[length];
                ReadInternal(slaveId, registerId, length, buf);
                Array.Copy(buf, 0, buffer, bufferStartIndex, length);
            }
            else
            {
                int idx = 0;
                var buf = new ushort[MaxRequestLength];
                while (idx < length)
                {
                    if (idx + buf.Length > length)
                    {
                        // Shrinks the scratch array for the final, shorter chunk so the request
                        // asks only for the remaining registers.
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
            ValidateResult(
                Connection.readMultipleRegisters(slaveId, registerId + ReadOffset, buffer, length),
                nameof(Connection.readMultipleRegisters));
        }

        /// <summary>
        /// Mirror of Read: copies the caller's registers from bufferStartIndex into a scratch array
        /// and writes them in one request, or in chunks of at most 125 with the same addressing as
        /// Read.
        /// </summary>
        public Task Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            if (length < MaxRequestLength)
            {
                var buf = new ushort[length];
                Array.Copy(buffer, bufferStartIndex, buf, 0, buf.Length);
                WriteInternal(slaveId, registerId, length, buf);
            }
            else
            {
                int idx = 0;
                var temp = new ushort[MaxRequestLength];
                while (idx < length)
                {
                    if (idx + temp.Length > length)
                    {
                        Array.Resize(ref temp, length - idx);
                    }

                    Array.Copy(buffer, bufferStartIndex + idx, temp, 0, temp.Length);
                    WriteInternal(slaveId, registerId + idx, temp.Length, temp);
                    idx += temp.Length;
                }
            }

            return Task.CompletedTask;
        }

        private void WriteInternal(ushort slaveId, int registerId, int length, ushort[] buffer)
        {
            ValidateResult(Connection.writeMultipleRegisters(slaveId, registerId + ReadOffset, buffer, length),
                nameof(Connection.writeMultipleRegisters));
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Returns on success; otherwise throws MbusOperationException with the code and operation
        /// name, adding the library's error text when it has one.
        /// </summary>
        private static void ValidateResult(int result, string operationName)
        {
            if (result == BusProtocolErrors.FTALK_SUCCESS)
            {
                return;
            }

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
    }
}
