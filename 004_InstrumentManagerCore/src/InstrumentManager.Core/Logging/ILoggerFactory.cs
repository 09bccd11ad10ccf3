/*
 * Creates an ILogger associated with the Type passed in.
 */
using System;

namespace InstrumentManager.Core.Logging
{
	public interface ILoggerFactory
	{
		ILogger Create( Type model );
	}
}
