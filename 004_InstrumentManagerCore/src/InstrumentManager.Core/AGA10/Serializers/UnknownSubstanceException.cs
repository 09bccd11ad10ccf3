/*
 * Carries the unrecognized substance name and an optional message. The constructors set only
 * SubstanceName; MolePercent is left for callers to assign.
 */
using System;

namespace InstrumentManager.Core.AGA10.Serializers
{
	public class UnknownSubstanceException : Exception
	{
		public string SubstanceName { get; set; }
		public string MolePercent { get; set; }

		public UnknownSubstanceException( string substanceName )
		{
			SubstanceName = substanceName;
		}

		public UnknownSubstanceException( string substanceName, string message )
			: base( message )
		{
			SubstanceName = substanceName;
		}

	}
}
