/*
 * Event signature carrying the source stream, the first register id and the register words moved.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public delegate void ConcurrentMeterStreamDelegate(IConcurrentMeterStream source, int firstRegisterId, ushort[] data);
}
