/*
 * Contracts for a device catalog that lists items and raises CatalogChanged. Each item exposes
 * logs with a LogsChanged event, reads and saves DeviceSettings, and converts itself to an
 * IDeviceModel.
 */
using InstrumentManager.Core.Models;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace InstrumentManager.Core.Contracts.DeviceManagerConracts
{
	public interface IDeviceCatalog
	{
		IEnumerable<IDeviceCatalogItem> GetDevices();
		event Action CatalogChanged;
	}

	public interface IDeviceCatalogItem
	{
		string Name { get; }
		IEnumerable<IDeviceLog> GetLogs();
		event Action LogsChanged;

		DeviceSettings GetSettings();

		void SaveSettings(DeviceSettings settings);

		IDeviceModel ToDeviceModel();
	}

	public interface IDeviceLog
	{
		string Name { get; }
	}
}
