using System;

namespace InstrumentManager.Core.Contracts.Meters
{
	/// <summary>
	/// There is no zero member, so a parameter with no options prints as "0".
	/// </summary>
	[Flags]
	[Serializable]
	public enum ParameterOptions
	{
		/// <summary>
		/// Value of the parameter shouldn't be present in log
		/// </summary>
		DontLogValues = 0x0001,
		/// <summary>
		/// Parameter is available in modbus
		/// </summary>
		ModbusParam = 0x0002,
		/// <summary>
		/// Parameter is displayed in Diagnostic app
		/// </summary>
		DisplayParam = 0x0004,
		/// <summary>
		/// Units are specified in application based on selected engineering units
		/// </summary>
		SpecialUnit = 0x0008,
		/// <summary>
		/// Command parameter
		/// </summary>
		CommandParam = 0x0010,
		/// <summary>
		/// Parameter is not displayed in application
		/// </summary>
		DontDisplay = 0x0020,
		/// <summary>
		/// Parameter is included in Modbus output frame
		/// </summary>
		OutputParam = 0x0040,
		PanelDisplay = 0x0080,
		/// <summary>
		/// Parameter is 2 UInt16 interpreted as UInt32
		/// </summary>
		ModbusULong = 0x0100,
		/// <summary>
		/// Totalizer unit parameter, that affects totalizer value formatting
		/// </summary>
		TotalizerUnit = 0x0200,
		/// <summary>
		/// Parameter is present in log, but do not mess with Fiscal.LastAccessed (calib)
		/// </summary>
		NonFiscalParam = 0x0400,
		/// <summary>
		/// Exclude from Crc calculation in PC Application for TOTALS.DAT file
		/// </summary>
		NoCrcCalc = 0x0800,
		/// <summary>
		/// If in diagnostic app, display parameter with its value
		/// </summary>
		DiagDisplay = 0x1000,
		ReadWriteResultDisplay = 0x2000,
		DisplayDecimal = 0x4000,
		PtMassFlowDisplay = 0x8000,
		/// <summary>
		/// The first bit above 16, so the full set of options does not fit in a ushort.
		/// </summary>
		FpgaWriteOnly = 0x10000
	}
}
