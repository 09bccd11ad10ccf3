/*
 * Builds a meter connection from settings, using the TCP adapter only when ConnectionType equals
 * its type string and RTU otherwise, then initializes it before returning.
 */
namespace InstrumentManager.Core.IO.Modbus.ModbusAdapters
{
    using System;

    using InstrumentManager.Core.Contracts.Meters;
    using InstrumentManager.Core.Exceptions;

    public static class ModbusConnectionFactory
    {
        public static IMeterConnection Create(ModbusConnectionSettings settings)
        {
            ModbusConnectionAdapter connection;

            // The static comparison is ordinal and case-sensitive, so "TCP", an empty string or a
            // null type all fall through to RTU.
            if (!string.Equals(settings.ConnectionType, TcpMudbusConnectionAdapter.Type))
                connection = new RtuModbusConnectionAdapter(settings);
          else
                connection = new TcpMudbusConnectionAdapter(settings);

            
            connection.Initialize();

            return connection;
        }
    }
}
