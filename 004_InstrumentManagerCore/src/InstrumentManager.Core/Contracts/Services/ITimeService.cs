/*
 * Supplies the current DateTime through an interface instead of a direct DateTime.Now call.
 */
using System;

namespace InstrumentManager.Core.Contracts.Services
{
	public interface ITimeService
	{
		DateTime GetCurrentTime();
	}
}
