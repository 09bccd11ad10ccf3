namespace InstrumentManager.Core.Contracts.DiagnosticSignals
{
	/// <summary>
	/// Transducer type, a -> b or b -> a
	/// </summary>
	/// <seealso cref="System.Attribute" />
	public enum TransducerType
	{
		/// <summary>
		/// a -> b
		/// </summary>
		AB = 0,
		/// <summary>
		/// b -> a
		/// </summary>
		BA = 1,
	}
}
