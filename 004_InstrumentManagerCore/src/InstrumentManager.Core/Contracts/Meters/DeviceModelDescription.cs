/*
 * Holder for a short name, a full name and a description, stored as given (null allowed) and
 * unchanged after construction.
 */
using System.Collections.Concurrent;
using InstrumentManager.Core.Resources;

namespace InstrumentManager.Core.Contracts.Meters
{
    public class DeviceModelDescription
	{
		public string ShortName { get; }
		public string FullName { get; }
		public string Description { get; }

		public DeviceModelDescription(string shortName, string fullName, string description)
		{
			ShortName = shortName;
			FullName = fullName;
			Description = description;
		}
    }
}
