/*
 * Queued job that writes a run of registers to one device. When asked to, it reads the registers
 * back and compares them with what was written. A mismatch fails the job.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Resources;
using InstrumentManager.Contracts;

namespace InstrumentManager.Core.IO.MeterRequests
{
    public class DeviceWriteRequestTask : DeviceTask
    {
        private readonly ushort _slaveId;
        private readonly int _registerId;
        private readonly int _length;
        private readonly ushort[] _buffer;
        private readonly int _bufferStartIndex;
        private readonly bool _verify;

        public DeviceWriteRequestTask(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, bool checkResult, CancellationToken token) : base(token)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer), $"Buffer is not set for {nameof(DeviceWriteRequestTask)}");

            if (buffer.Length < length)
                throw new IndexOutOfRangeException($"{nameof(DeviceWriteRequestTask)}: Size of buffer ({buffer.Length}) is less then expected ({length})");

            _slaveId = slaveId;
            _registerId = registerId;
            _length = length;
            _buffer = buffer;
            _bufferStartIndex = bufferStartIndex;
            _verify = checkResult;
        }

        protected override async Task Handle(IMeterConnection connection)
        {
            await connection.Write(_slaveId, _registerId, _length, _buffer, _bufferStartIndex);
            // With verification off, the job completes as soon as the write finishes.
            if (!_verify)
                return;

            // The read-back goes into a separate buffer starting at index 0, so the caller's data
            // is left unchanged for the comparison.
            var checkBuffer = new ushort[_length];
            await connection.Read(_slaveId, _registerId, _length, checkBuffer, 0);

            // Only the written slice is compared. For example, with bufferStartIndex 2 and length
            // 3, elements 2 to 4 of the caller's buffer are compared with checkBuffer 0 to 2. The
            // exception thrown here ends up on the job's Task.
            if (!_buffer.Skip(_bufferStartIndex).Take(_length).SequenceEqual(checkBuffer))
                throw new MeterOperationException(ModbusResources.WriteCheckFailed);
        }
    }
}
