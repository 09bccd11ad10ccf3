/*
 * Device series codes stored as ushort: UIM is 1 and LPM is 16.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public enum DeviceSeriesType : ushort
	{
		UIM = 1,
		LPM = 16,
	}
}
