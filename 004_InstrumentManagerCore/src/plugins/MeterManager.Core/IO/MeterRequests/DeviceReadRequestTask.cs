/*
 * Queued job that reads a run of registers from one device into a buffer the caller supplies. The
 * constructor checks the buffer. When DeviceTask runs the job, it passes the values straight
 * through to the connection's Read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Contracts;

namespace InstrumentManager.Core.IO.MeterRequests
{
    public class DeviceReadRequestTask : DeviceTask
    {
        private readonly ushort _slaveId;
        private readonly int _registerId;
        private readonly int _length;
        private readonly ushort[] _buffer;
        private readonly int _bufferStartIndex;

        public DeviceReadRequestTask(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, CancellationToken token) : base(token)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer), $"Buffer is not set for {nameof(DeviceReadRequestTask)}");

            // Only the requested length is checked against the whole buffer length, so the check
            // does not take bufferStartIndex into account.
            if (buffer.Length < length)
                throw new IndexOutOfRangeException($"{nameof(DeviceReadRequestTask)}: Size of buffer ({buffer.Length}) is less then expected ({length})");

            _slaveId = slaveId;
            _registerId = registerId;
            _length = length;
            _buffer = buffer;
            _bufferStartIndex = bufferStartIndex;
        }

        protected override Task Handle(IMeterConnection connection)
        {
            // The values land in the caller's buffer; DeviceTask awaits this task before it
            // completes the job's public Task.
            return connection.Read(_slaveId, _registerId, _length, _buffer, _bufferStartIndex);
        }
    }
}
