/*
 * Covariant source of items, with an event raised when the collection changes.
 */
using System;
using System.Collections.Generic;

namespace InstrumentManager.Core.Utilities.FileWatchers
{
	public interface ICollectionProvider<out T>
	{
		IEnumerable<T> GetAll();
		event Action OnCollectionChanged;
	}
}
