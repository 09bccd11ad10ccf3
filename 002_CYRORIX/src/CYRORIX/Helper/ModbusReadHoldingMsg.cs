namespace CYRORIX.Helper
{
    /// <summary>
    /// One "read holding registers" request of the live-data loop and its result.
    /// </summary>
    public class ModbusReadHoldingMsg
    {
        public ushort SlaveID { get; set; }

        /// <summary>
        /// First register (the ModbusID of the parameter files)
        /// </summary>
        public ushort StartReg { get; set; }

        /// <summary>
        /// NumRegs counts registers, not values. A float or U32 takes two, so FloatVals and
        /// UInt32Vals get NumRegs / 2 entries. It must not exceed MODBUS_MAX_REGS_16BIT, the length
        /// of ReadVals.
        /// </summary>
        public ushort NumRegs { get; set; }

        /// <summary>
        /// How the registers are read: "D" float, "U16", "I16" or "U32"
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Read once: the message leaves the read queue after a successful read
        /// </summary>
        public bool DeQueue { get; set; }

        /// <summary>
        /// The registers as read, which are also the values of "I16" messages
        /// </summary>
        public short[] ReadVals { get; } = new short[Constants.MODBUS_MAX_REGS_16BIT];

        /// <summary>
        /// Filled by ParamManager from ReadVals only for a message of the matching DataType; for
        /// other types it stays null.
        /// </summary>
        public float[] FloatVals { get; set; }

        public ushort[] UInt16Vals { get; set; }

        public uint[] UInt32Vals { get; set; }
    }
}
