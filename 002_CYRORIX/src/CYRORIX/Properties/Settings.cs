using System.Configuration;

namespace CYRORIX.Properties
{
    /// <summary>
    /// Application settings (defaults of a new device's connection settings are read from here by name)
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());
    }
}
