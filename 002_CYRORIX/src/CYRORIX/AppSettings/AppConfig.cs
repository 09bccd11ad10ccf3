using InstrumentManager.Core.Auth;

namespace CYRORIX.AppSettings
{
    /// <summary>
    /// Settings of the running application
    /// </summary>
    public class AppConfig
    {
        public static AppConfig Default { get; } = new AppConfig();

        public AccessSettings AccessSettings { get; } = new AccessSettings();
    }

    public class AccessSettings
    {
        /// <summary>
        /// Access level of the current user; the lowest one until a user logs in with a higher one
        /// </summary>
        public UserAccessLevel Current { get; set; } = new UserAccessLevel
        {
            Level = UserAccessLevelType.Default,
            Name = UserAccessLevel.User
        };
    }
}
