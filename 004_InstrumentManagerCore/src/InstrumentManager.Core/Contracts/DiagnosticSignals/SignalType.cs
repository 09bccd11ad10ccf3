/*
 * Diagnostic signal kinds stored as ushort, numbered 0 to 4 in declaration order.
 */
namespace InstrumentManager.Core.Contracts.DiagnosticSignals
{
	public enum SignalType : ushort
	{
		Zoom,
		Raw,
		Envelope,
		D,
		DD
	}
}
