/*
 * Checks whether an input can be converted, then converts it to the output type.
 */
using System;

namespace InstrumentManager.Core.Utilities.FileWatchers
{
	public interface IConverter<in TInput, out TOutput>
	{
		bool CanConvert( TInput source );

		TOutput Convert( TInput source );
	}
}
