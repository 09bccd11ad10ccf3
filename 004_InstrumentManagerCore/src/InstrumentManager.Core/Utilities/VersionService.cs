/*
 * Supplies the application version, by default the entry assembly's. SetVersion installs a
 * delegate and returns a handle whose disposal restores the default.
 */
using System;
using System.Reflection;

namespace InstrumentManager.Core.Utilities
{
    public class VersionService
    {
        private class CustomVersion: IDisposable
        {
            private Func<Version> _getVersion;

            public CustomVersion WithCustom(Func<Version> getVersion)
            {
                _getVersion = getVersion;
                return this;
            }

            public void Dispose()
            {
                _getVersion = null;
            }

            public Version GetVersion()
            {
                // Falls back to the entry assembly when no delegate is set or it returns null.
                return _getVersion?.Invoke() ?? Assembly.GetEntryAssembly().GetName().Version;
            }
        }
        private readonly CustomVersion _customVersion = new CustomVersion();

        public static VersionService Default { get; } = new VersionService();

        /// <summary>
        /// Every call returns the same object, so a later call replaces the delegate and disposing
        /// any handle clears it.
        /// </summary>
        public IDisposable SetVersion(Func<Version> getVersion)
        {
            return _customVersion.WithCustom(getVersion);
        }

        public Version GetAppVersion()
        {
            return _customVersion.GetVersion();
        }
    }
}
