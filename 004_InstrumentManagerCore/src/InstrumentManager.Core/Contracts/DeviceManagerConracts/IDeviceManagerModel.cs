/*
 * Holds the device catalog, untyped preferences and the selected device model, all settable.
 */
using InstrumentManager.Core.Models;
using System;

namespace InstrumentManager.Core.Contracts.DeviceManagerConracts
{
	public interface IDeviceManagerModel
	{
		IDeviceCatalog Catalog { get; set; }
		Object Preferences { get; set; }
		IDeviceModel SelectedDevice { get; set; }
	}
}
