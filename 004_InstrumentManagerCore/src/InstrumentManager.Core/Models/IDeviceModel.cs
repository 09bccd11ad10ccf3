/*
 * A device with a connection flag and a ConnectionChaged event, a name, a meter state container
 * and site information.
 */
using InstrumentManager.Core.Dto;
using System;

namespace InstrumentManager.Core.Models
{
	public interface IDeviceModel
	{
		event EventHandler ConnectionChaged;
		bool IsConnected { get; }

		String Name { get; }
		MeterStateContainer State { get; }
		SiteInformation SiteInformation { get; }
	}
}
