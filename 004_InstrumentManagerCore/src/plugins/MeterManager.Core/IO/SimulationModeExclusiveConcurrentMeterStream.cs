/*
 * Stands in for an exclusive meter stream in simulation mode by sending reads and writes straight
 * to one shared SimulationModeConnection. Each completed operation raises an event carrying the
 * register and the buffer.
 */
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters;

namespace InstrumentManager.Core.IO
{
    public class SimulationModeExclusiveConcurrentMeterStream : IExclusiveConcurrentMeterStream
    {
        public event ConcurrentMeterStreamDelegate ValuesRead;
        public event ConcurrentMeterStreamDelegate ValuesWritten;

        protected SimulationModeConnection Connection { get; }

        public SimulationModeExclusiveConcurrentMeterStream(SimulationModeConnection connection)
        {
            Connection = connection;
        }

        public Task<IExclusiveConcurrentMeterStream> Cupture(CancellationToken token)
        {
            // Capture involves no locking or waiting. It returns a new wrapper over the same
            // connection, whose events are separate from this instance's events.
            return Task.FromResult<IExclusiveConcurrentMeterStream>(new SimulationModeExclusiveConcurrentMeterStream(Connection));
        }

        public async Task ReadAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, CancellationToken token)
        {
            await Connection.Read(slaveId, registerId, length, buffer, bufferStartIndex);
            // Handlers receive the whole caller buffer, not just the slice that was read.
            ValuesRead?.Invoke(this, registerId, buffer);
        }
        public async Task WriteAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, bool verify, CancellationToken token)
        {
            await Connection.Write(slaveId, registerId, length, buffer, bufferStartIndex);
            ValuesWritten?.Invoke(this, registerId, buffer);
        }

        /// <summary>
        /// The connection is not owned here, so disposing leaves it open.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
