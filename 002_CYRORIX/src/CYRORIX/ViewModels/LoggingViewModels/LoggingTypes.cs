namespace CYRORIX.ViewModels.LoggingViewModels
{
    /// <summary>State of the device logging as shown to the user</summary>
    public enum LoggingStateType
    {
        Stopped,
        Running,
        Paused,
        Complete
    }

    /// <summary>How long a log runs; the value is in seconds (0 = until the disk is full)</summary>
    public enum LoggingDurationType
    {
        Unlimited = 0,
        M30 = 30 * 60,
        H1 = 60 * 60,
        H2 = 2 * 60 * 60,
        H6 = 6 * 60 * 60,
        H24 = 24 * 60 * 60
    }

    /// <summary>Time between two logged rows; the value is in seconds</summary>
    public enum LoggingIntervalType
    {
        S1 = 1,
        S2 = 2,
        S5 = 5,
        S10 = 10,
        S30 = 30,
        M1 = 60,
        M2 = 2 * 60,
        M5 = 5 * 60,
        M10 = 10 * 60
    }
}
