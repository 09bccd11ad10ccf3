namespace InstrumentManager.Core.Contracts.Meters
{
	/// <summary>
	/// Meter status vector
	/// </summary>
	/// <seealso cref="System.Attribute" />
	[System.Flags]
	public enum MeterStatus : uint
	{
		/// <summary>
		/// Overall status: good operation. STATUS_OK is already inverted.
		/// </summary>
		OverallStatusGood = 0,
		/// <summary>
		/// Overall status: warning
		/// </summary>
		OverallStatusWarning = 0x00000001,
		/// <summary>
		/// Overall status: error
		/// </summary>
		OverallStatusError = 0x00000002,
		/// <summary>
		/// Calibration switch activated
		/// </summary>
		CalibrationSwitch = 0x00000004,
		/// <summary>
		/// System error
		/// </summary>
		SystemError = 0x00000008,
		/// <summary>
		/// FPGA error
		/// </summary>
		FpgaError = 0x00000010,
		/// <summary>
		/// Flash memory error
		/// </summary>
		FlashMemoryError = 0x00000020,
		/// <summary>
		/// Battery low or failed
		/// </summary>
		RtcBatteryFail = 0x00000040,
		/// <summary>
		/// Power spare
		/// </summary>
		PowerSpare = 0x00000080,
		/// <summary>
		/// Program is corrupted
		/// </summary>
		ProgramCrcError = 0x00000100,
		/// <summary>
		/// Factory default configuration
		/// </summary>
		FactoryDefaults = 0x00000200,
		/// <summary>
		/// Configuration parameter CRC error. User configuration not valid.
		/// </summary>
		ParamCrcError = 0x00000400,
		/// <summary>
		/// Option board is not installed. You need to open the meterbody and install option cards purchased together with meter.
		/// </summary>
		OptionBoardError = 0x00000800,
		/// <summary>
		/// Meter is going to production test mode or is in production test mode
		/// </summary>
		TestMode = 0x00001000,
		/// <summary>
		/// Calibration mode
		/// </summary>
		CalibrationMode = 0x00020000,
		/// <summary>
		/// Status bad
		/// </summary>
		StatusBad = 0xFFFFFFFF,
	}
}
