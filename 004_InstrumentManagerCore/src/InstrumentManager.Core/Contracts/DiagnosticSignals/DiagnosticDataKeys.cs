/*
 * Settable static string keys, one per AB or BA diagnostic quantity. Most values equal names of
 * ModbusType members such as DemodTAB, SNR_AB and ZoomStartABRD. XInterceptAB/BA and PktSkipAB/BA
 * have no such member. Assigning a property changes the key for the whole process.
 */
namespace InstrumentManager.Core.Contracts.DiagnosticSignals
{
	public static class DiagnosticDataKeys
	{
		public static string ZoomStartAbRd { get; set; } = "ZoomStartABRD";
		public static string ZoomStartBaRd { get; set; } = "ZoomStartBARD";
		public static string DemodTAb { get; set; } = "DemodTAB";
		public static string DemodTBa { get; set; } = "DemodTBA";
		public static string DemodZCrossAb { get; set; } = "DemodZCrossAB";
		public static string DemodZCrossBa { get; set; } = "DemodZCrossBA";
		public static string XInterceptAb { get; set; } = "XInterceptAB";
		public static string XInterceptBa { get; set; } = "XInterceptBA";
		public static string DemodDtPtCorAb { get; set; } = "DemodDtPtCorAB";
		public static string DemodDtPtCorBa { get; set; } = "DemodDtPtCorBA";
		public static string SnrAb { get; set; } = "SNR_AB";
		public static string SnrBa { get; set; } = "SNR_BA";
		public static string EnvSlopeAb { get; set; } = "EnvSlopeAB";
		public static string EnvSlopeBa { get; set; } = "EnvSlopeBA";
		public static string PktSkipAb { get; set; } = "PktSkipAB";
		public static string PktSkipBa { get; set; } = "PktSkipBA";
	}
}
