namespace InstrumentManager.Core.Contracts.DiagnosticSignals
{
	/// <summary>
	/// Meter diagnostic states
	/// </summary>
	/// <seealso cref="System.Attribute" />
	/// <seealso cref="System.IFormattable" />
	[System.Flags]
	public enum MeterDiagnosticState
	{
		/// <summary>
		/// Diagnose A-B
		/// </summary>
		Ab = 1,
		/// <summary>
		/// Diagnose B-A
		/// </summary>
		Ba = 2,
		/// <summary>
		/// Diagnose Flags mask A-B a B-A
		/// </summary>
		AbBa = 3,
		/// <summary>
		/// Request to fill diagnostic data detection buffers
		/// </summary>
		DetectionDataRequested = 0x4,
		/// <summary>
		/// Diagnostic data detection buffers are filled
		/// </summary>
		DetectionDataReady = 0x8
	}
}
