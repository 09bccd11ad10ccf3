namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// Mode of one communication port (register CommInterfaceMode, parameter version 3 and later).
    /// </summary>
    public enum CommInterfaceModeType
    {
        Off = 0,
        Console = 1,
        ModbusRtu = 2,
    }
}
