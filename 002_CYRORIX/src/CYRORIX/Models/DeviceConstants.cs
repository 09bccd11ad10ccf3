using System.Collections.Generic;

namespace CYRORIX.Models
{
    /// <summary>
    /// One value of a meter register with its display name.
    /// </summary>
    public class DeviceRegisterValue
    {
        public int Value { get; }

        public string Name { get; }

        public DeviceRegisterValue(int value, string name)
        {
            Value = value;
            Name = name;
        }
    }

    /// <summary>
    /// The values a meter register may take, in display order.
    /// </summary>
    public class DeviceRegisterEnum : List<DeviceRegisterValue>
    {
        public void Add(int value, string name)
        {
            Add(new DeviceRegisterValue(value, name));
        }

        public bool TryGetValue(int value, out string name)
        {
            foreach (var item in this)
            {
                if (item.Value == value)
                {
                    name = item.Name;
                    return true;
                }
            }

            name = null;
            return false;
        }
    }

    /// <summary>
    /// Modes of the communication ports (register CommInterfaceMode).
    /// </summary>
    public static class CommInterfaceConstants
    {
        /// <summary>UIM before parameter version 3: one mode register for the meter.</summary>
        public static DeviceRegisterEnum UimModes { get; } = new DeviceRegisterEnum
        {
            { 0, "Modbus D1" },
            { 1, "USB Console" },
            { 2, "Modbus USB" },
        };

        /// <summary>UIM from parameter version 3: one mode per port.</summary>
        public static DeviceRegisterEnum UimModes3 { get; } = new DeviceRegisterEnum
        {
            { 0, "Off" },
            { 1, "Console" },
            { 2, "Modbus RTU" },
        };

        public static DeviceRegisterEnum LpmModes { get; } = new DeviceRegisterEnum
        {
            { 0, "RS485 Modbus RTU" },
            { 1, "Console USB" },
            { 2, "Modbus RTU USB" },
            { 3, "Bluetooth" },
        };

        /// <summary>The mode names the config report prints.</summary>
        public static DeviceRegisterEnum ReportUimModes { get; } = UimModes;
    }

    /// <summary>
    /// Register values of the meter's outputs and ports.
    /// </summary>
    public class DeviceConstants
    {
        public static DeviceConstants Singleton { get; } = new DeviceConstants();

        public OutputConstants AnalogOutputConstants { get; } = new OutputConstants
        {
            Mode = { { 0x0000, "Off" }, { 0x0001, "On" } },
            ErrorMode = { { 0x0000, "Hold last value" }, { 0x0001, "Error value" } },
        };

        public OutputConstants DigitalOutput { get; } = new OutputConstants
        {
            Mode = { { 0x0000, "Off" }, { 0x0001, "On" } },
            ErrorMode = { { 0x0000, "Hold last value" }, { 0x0001, "Error value" } },
        };

        public CommInterfaceValues CommInterface { get; } = new CommInterfaceValues();

        public class OutputConstants
        {
            public DeviceRegisterEnum Mode { get; } = new DeviceRegisterEnum();

            public DeviceRegisterEnum ErrorMode { get; } = new DeviceRegisterEnum();
        }

        public class CommInterfaceValues
        {
            public DeviceRegisterEnum CommModes { get; } = CommInterfaceConstants.UimModes;

            /// <summary>Baud rates as the meter stores them (in hundreds).</summary>
            public DeviceRegisterEnum BaudRates { get; } = new DeviceRegisterEnum
            {
                { 96, "9600" },
                { 192, "19200" },
                { 384, "38400" },
                { 576, "57600" },
                { 1152, "115200" },
            };
        }
    }
}
