/*
 * Flag bits for pressure and temperature status: zero is good, and bits 0x1 to 0x80 mark warnings,
 * spares and errors.
 */
using System;

namespace InstrumentManager.Core.Contracts.Meters
{
	[Flags]
	public enum PtzStatus
	{
		PTStatusGood = 0,
		PTStatusWarning = 0x0001,
		PTStatusError = 0x0002,
		Spare1 = 0x0004,
		Spare2 = 0x0008,
		TemperatureOutOfRangeError = 0x0010,
		PressureOutOfRangeError = 0x0020,
		PTReadTimeoutError = 0x0040,
		PTZInputsOutOfRangeError = 0x0080,
	}
}
