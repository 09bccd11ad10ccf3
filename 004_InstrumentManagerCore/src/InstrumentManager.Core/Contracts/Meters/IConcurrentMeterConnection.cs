/*
 * A meter stream that can also be validated, opened, and closed with an optional timeout. It
 * reports IsOpened and raises ConnectionChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Core.Contracts.Meters
{
	public interface IConcurrentMeterConnection : IConcurrentMeterStream, IDisposable
	{
		event EventHandler ConnectionChanged;
		Task Validate(CancellationToken token);
		Task Open();
		Task Close(TimeSpan? timeout = null);
		bool IsOpened { get; }
	}
}
