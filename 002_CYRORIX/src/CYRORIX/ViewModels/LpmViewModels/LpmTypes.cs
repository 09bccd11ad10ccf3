namespace CYRORIX.ViewModels.LpmViewModels
{
    /// <summary> Layout of the overview tab </summary>
    public enum ConnectionViewType
    {
        UimDefault,
        LpmDefault,
        LpmTechnician
    }

    /// <summary> State of the average performance against its UIM Care limits </summary>
    public enum PerformanceStateType
    {
        Good,
        Warning,
        Alarm
    }
}
