/*
 * String names for the signal types Zoom, Raw, D and DD; Envelope from SignalType has no entry
 * here.
 */
namespace InstrumentManager.Core
{
	public static class TimGlobal
	{
		public static class SignalTypes
		{
			public const string Zoom = "Zoom";
			public const string Raw = "Raw";
			public const string D = "D";
			public const string DD = "DD";
		}
	}
}
