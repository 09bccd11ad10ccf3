/*
 * Value types of a parameter. XmlEnum maps each one to a short XML code, such as D for Double and
 * UI for UInt.
 */
using System.Xml.Serialization;

namespace InstrumentManager.Core.Contracts.Meters
{
	public enum ParameterType
	{
		[XmlEnum (Name = "D")]
		Double,
		[XmlEnum (Name = "I")]
		Int,
		[XmlEnum (Name = "X")]
		Hex,
		[XmlEnum (Name = "U")]
		Unsigned,
		[XmlEnum (Name = "UI")]
		UInt,
		[XmlEnum (Name = "F")]
		Single,
		[XmlEnum (Name = "S")]
		String
	}
}
