/*
 * Marks a member with a minimum version. Version.Parse throws on malformed text such as "2.0.x"
 * when the attribute is constructed.
 */
using System;

namespace InstrumentManager.Core.Attributes
{
	public class ParameterVersionAttribute : Attribute
	{
		public const string Version2 = "2.0.0.0";

		public ParameterVersionAttribute(string minVersion)
		{
			this.MinVersion = Version.Parse(minVersion);
		}

		public Version MinVersion { get; set; }
		public string Name { get; set; }
	}
}
