/*
 * Reads and writes length register words for a slave id and register id, to or from buffer
 * starting at bufferStartIndex. WriteAsync can verify the write. Cupture yields an exclusive
 * stream, and ValuesRead and ValuesWritten report each transfer.
 */
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Core.Contracts.Meters
{
	public interface IConcurrentMeterStream
	{
		event ConcurrentMeterStreamDelegate ValuesRead;
		event ConcurrentMeterStreamDelegate ValuesWritten;
		Task<IExclusiveConcurrentMeterStream> Cupture(CancellationToken token);
		Task ReadAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, CancellationToken token = default);
		Task WriteAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, bool verify, CancellationToken token);
	}
}
