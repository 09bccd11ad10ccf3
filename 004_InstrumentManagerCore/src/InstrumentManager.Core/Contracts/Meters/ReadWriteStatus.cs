/*
 * Read-only or read-write access, serialized to XML as R and RW.
 */
using System.Xml.Serialization;

namespace InstrumentManager.Core.Contracts.Meters
{
	[System.Serializable]
	public enum ReadWriteStatus
	{
		[XmlEnum (Name = "R")]
		Read,
		[XmlEnum (Name = "RW")]
		ReadWrite
	}
}
