using System.Collections.Concurrent;
using InstrumentManager.Core.Resources;

namespace InstrumentManager.Core.Contracts.Meters
{
    /// <summary>
    /// Descriptions are built on first request and cached per value. Under contention GetOrAdd may
    /// run CreateDescription more than once for a value, but only one result is kept.
    /// </summary>
    public static class PtzStatusExtensions
    {
        /// <summary>
        /// Storage for description objects
        /// </summary>
        private static ConcurrentDictionary<PtzStatus, DeviceModelDescription> descriptions = new ConcurrentDictionary<PtzStatus, DeviceModelDescription>();

        /// <summary>
        /// Gets the short and long description of a diagnostic flag
        /// </summary>
        public static DeviceModelDescription GetDescription(this PtzStatus value)
        {
            return descriptions.GetOrAdd(value, CreateDescription);
        }

        /// <summary>
        /// Creates the model description object.
        /// </summary>
        private static DeviceModelDescription CreateDescription(PtzStatus value)
        {
            // "G" yields the member name, a comma list for combined flags, or the number for
            // undefined values. Only names like "Spare7" are folded to "Spare"; a suffix that is
            // not a number leaves the key as is.
            var key = value.ToString("G");
            // Handle Spare1, Spare2...
            if (key.StartsWith("Spare"))
            {
                // Maps names "Spare1..30" to "Spare"
                if (int.TryParse(key.Substring("Spare".Length), out int _))
                {
                    key = "Spare";
                }
            }

            // Sets IgnoreCase on the shared resource manager, so it affects every lookup through
            // it, not just this one.
            PtzStatusResources.ResourceManager.IgnoreCase = true;
            // GetString returns null for a missing key, which leaves FullName null; Description is
            // always null here.
            var name = PtzStatusResources.ResourceManager.GetString(key);

            return new DeviceModelDescription(key, name, null);
        }
    }
}
