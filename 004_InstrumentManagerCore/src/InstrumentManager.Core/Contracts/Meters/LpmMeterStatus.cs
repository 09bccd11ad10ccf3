/*
 * LPM status word held in a uint. Zero means good, and each named value from 0x0001 to 0x00010000
 * is a single bit. TotalTestMode is the top bit, and StatusBad sets all 32 bits.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public enum LpmMeterStatus : uint
	{
		OverallStatusGood = 0,
		Warning = 0x0001,
		Error = 0x0002,
		CalibrationSwitch = 0x0004,
		TamperInputTriggered = 0x0008,
		CalibrationModeActive = 0x0010,
		BatteryLow = 0x0020,
		BatteryEOL = 0x0040,
		BatteryFail = 0x0080,
		ProgramCRCError = 0x0100,
		FactoryDefaults = 0x0200,
		ParamCRCError = 0x0400,
		OptionBoardError = 0x0800,
		TestMode = 0x1000,
		DigOutOverflow = 0x2000,
		TotalStorageInitError = 0x4000,
		TotalPersistError = 0x8000,
		PTError = 0x00010000,
		TotalTestMode = 0x80000000,
		StatusBad = 0xFFFFFFFF,
	}
}
