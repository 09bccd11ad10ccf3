namespace CYRORIX.Helper
{
    /// <summary>
    /// One element of a parameter waiting to be written to the meter.
    /// </summary>
    public class ModbusWriteHoldingMsg
    {
        /// <summary>
        /// Register of the element
        /// </summary>
        public ushort StartReg { get; set; }

        /// <summary>
        /// "D" float, "I" Int16, "UI" UInt16 or "X" hex
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Index of the meter (0 = DeviceId, 1 = SecondDeviceId)
        /// </summary>
        public int SlaveIndex { get; set; }

        /// <summary>
        /// The register of a 16 bit value
        /// </summary>
        public ushort[] UShortVal { get; set; }

        /// <summary>
        /// The value of a float, see ParamManager.FloatsToMBReg
        /// </summary>
        public float FloatVal { get; set; }

        /// <summary>
        /// The value of a 32 bit integer, see ParamManager.Int32ToMBReg
        /// </summary>
        public int Int32Val { get; set; }
    }
}
