/*
 * Message-only exception that the TCPL reader throws when the header or the MolPct column is
 * missing.
 */
using System;

namespace InstrumentManager.Core.AGA10.Serializers
{
	public class GasCompositionSerializerException : Exception
	{
		public GasCompositionSerializerException( string message )
			: base( message )
		{
		}
	}
}
