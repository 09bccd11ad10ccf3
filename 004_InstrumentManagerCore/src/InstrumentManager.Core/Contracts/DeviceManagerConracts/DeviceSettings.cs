/*
 * Reads and writes device connection and identity settings as child elements of one flat XML
 * element. DeviceSettings.LoadFrom creates the Mobdus section only when a non-empty ComPort
 * element exists, and the parameters section only when MeterType does. SaveTo writes whichever
 * sections are non-null back into the same element. Each section parses its own elements and
 * leaves a property at its default when the element is missing or empty.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace InstrumentManager.Core.Contracts.DeviceManagerConracts
{
	public class DeviceSettings
	{
		public MobdusSettings Mobdus { get; set; }
		public DeviceParameters Parameters { get; set; }

		public XmlSchema GetSchema()
		{
			return null;
		}

		public static DeviceSettings LoadFrom(XElement xml)
		{
			var result = new DeviceSettings();

			if (!string.IsNullOrEmpty(xml.XPathSelectElement("ComPort")?.Value))
				result.Mobdus = MobdusSettings.LoadFrom(xml);

			if (!string.IsNullOrEmpty(xml.XPathSelectElement("MeterType")?.Value))
				result.Parameters = DeviceParameters.LoadFrom(xml);

			return result;
		}

		public void SaveTo(XElement xml)
		{
			// A null section is skipped, which leaves any elements already present for it
			// unchanged.
			Mobdus?.SaveTo(xml);
			Parameters?.SaveTo(xml);
		}
	}

	public class MobdusSettings
	{
		[XmlElement] public string ComPort { get; set; }
		[XmlElement] public int BaudRate { get; set; }
		[XmlElement] public Parity Parity { get; set; }
		[XmlElement] public StopBits StopBits { get; set; }
		[XmlElement] public int Timeout { get; set; }
		[XmlElement] public ushort SlaveId { get; set; }


		public static MobdusSettings LoadFrom(XElement xml)
		{
			var result = new MobdusSettings();

			if (TryGetValue(xml, "ComPort", out var value))
				result.ComPort = value;

			// int.Parse throws FormatException on non-numeric text instead of skipping the
			// setting.
			if (TryGetValue(xml, "BaudRate", out value))
				result.BaudRate = int.Parse(value);

			// Names match ignoring case, and SaveTo writes the enum name, so a saved value
			// reloads.
			if (TryGetValue(xml, "Parity", out value))
				result.Parity = (Parity) Enum.Parse(typeof(Parity), value, true);

			// "1.5" is matched as text. Any other value is parsed as the StopBits number, so "2"
			// gives StopBits.Two, and non-numeric text throws.
			if (TryGetValue(xml, "StopBits", out value))
				result.StopBits = value == "1.5" ? StopBits.OnePointFive : (StopBits) int.Parse(value);

			if (TryGetValue(xml, "Timeout", out value))
				result.Timeout = int.Parse(value);

			// ushort.Parse throws OverflowException for values above 65535.
			if (TryGetValue(xml, "SlaveId", out value))
				result.SlaveId = ushort.Parse(value);

			return result;
		}

		public void SaveTo(XElement xml)
		{
			xml.SetElementValue("ComPort", ComPort);
			xml.SetElementValue("BaudRate", BaudRate);
			xml.SetElementValue("Parity", Parity);
			xml.SetElementValue("StopBits", StopBits == StopBits.OnePointFive ? "1.5" : ((int) StopBits).ToString());
			xml.SetElementValue("Timeout", Timeout);
			xml.SetElementValue("SlaveId", SlaveId);
		}

		/// <summary>
		/// An empty element counts as absent, so the property keeps its default.
		/// </summary>
		private static bool TryGetValue(XElement xml, string path, out string result)
		{
			result = xml.XPathSelectElement(path)?.Value;
			return !string.IsNullOrEmpty(result);
		}
	}

	public class DeviceParameters
	{
		public int MeterType { get; set; }
		public int MeterbodySerial { get; set; }
		public int ElectronicsSerial { get; set; }
		public int ParameterChecksum { get; set; }

		public static DeviceParameters LoadFrom(XElement xml)
		{
			var result = new DeviceParameters();

			if (TryGetValue(xml, "MeterType", out var value))
				result.MeterType = int.Parse(value);

			if (TryGetValue(xml, "MeterbodySerial", out value))
				result.MeterbodySerial = int.Parse(value);

			if (TryGetValue(xml, "ElectronicsSerial", out value))
				result.ElectronicsSerial = int.Parse(value);

			if (TryGetValue(xml, "ParameterChecksum", out value))
			{
				// Int32Converter accepts the "0x" prefix that SaveTo writes, so 255 saved as
				// "0xFF" reloads as 255; plain decimal text parses as well.
				var converter = new Int32Converter();
				result.ParameterChecksum = (int) converter.ConvertFromString(value);
			}

			return result;
		}

		public void SaveTo(XElement xml)
		{
			xml.SetElementValue("MeterType", MeterType);
			xml.SetElementValue("MeterbodySerial", MeterbodySerial);
			xml.SetElementValue("ElectronicsSerial", ElectronicsSerial);
			xml.SetElementValue("ParameterChecksum", $"0x{ParameterChecksum:X}");
		}

		private static bool TryGetValue(XElement xml, string path, out string result)
		{
			result = xml.XPathSelectElement(path)?.Value;
			return !string.IsNullOrEmpty(result);
		}
	}
}
