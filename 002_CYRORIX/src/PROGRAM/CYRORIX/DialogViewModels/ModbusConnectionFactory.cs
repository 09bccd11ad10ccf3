/*
 * Picks a meter connection adapter based on the settings' connection type string, then initializes
 * it before returning it. A null or empty type falls back to RTU, while "tcp" and "ble" select the
 * other adapters, and only the BLE adapter gets the dialog service.
 */
using System;
using InstrumentManager.Contracts;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.IO.Modbus.ModbusAdapters;
using InstrumentManager.BleDevices;

namespace CYRORIX.ViewModel
{
    public static class ModbusConnectionFactory
    {
        public static IMeterConnection Create(
            ModbusConnectionSettings settings, IDialogService dialogService)
        {
            IMeterConnection connection;

            // string.Equals here is ordinal and case-sensitive, so "RTU" or "Tcp" do not match and
            // end up at the exception below.
            if (string.IsNullOrEmpty(settings.ConnectionType) ||
                string.Equals(settings.ConnectionType, "rtu"))
            {
                connection = new RtuModbusConnectionAdapter(settings);
            }
            else if (string.Equals(settings.ConnectionType, "tcp"))
            {
                connection = new TcpModbusConnectionAdapter(settings);
            }
            else if (string.Equals(settings.ConnectionType, "ble"))
            {
                connection = new BleModbusConnectionAdapter(settings, dialogService);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Unknown connection type " + settings.ConnectionType);
            }

            // Initialize runs before the return, so callers always get an initialized adapter; if
            // it throws, no connection is returned.
            connection.Initialize();

            return connection;
        }
    }
}
