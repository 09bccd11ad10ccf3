namespace CYRORIX.Helper
{
    /// <summary>
    /// MODBUS_MAX_REGS_16BIT is also the length of ModbusReadHoldingMsg.ReadVals, so no single read
    /// may ask for more registers than this.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Most registers one "read holding registers" request may ask for
        /// </summary>
        public const ushort MODBUS_MAX_REGS_16BIT = 125;
    }
}
