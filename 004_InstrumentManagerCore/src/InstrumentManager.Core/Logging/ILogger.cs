/*
 * Logging sink with four levels; warnings and errors also take an optional exception.
 */
using System;

namespace InstrumentManager.Core.Logging
{
	public interface ILogger
	{
		void Dubug( string message );
		void Info( string message );
		void Warn( string message, Exception e = null );
		void Error( string message, Exception e = null );
	}
}
