/*
 * Three-level overall meter status stored in a byte: good is 0, warning 1 and error 2.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public enum OverallMeterStatus : byte
	{
		OverallStatusGood,
		OverallStatusWarning,
		OverallStatusError
	}
}
