/*
 * XML shape of a single parameter, also exposed through IParameter. Name, read/write mode, array
 * and element count are attributes, while type, ids, addressing fields and the value are child
 * elements. Value holds every element value in one comma-separated string, which DtoExtensions
 * splits and joins.
 */
using System;
using System.Xml.Serialization;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;

namespace InstrumentManager.Core.Dto
{
    [Serializable]
    [XmlRoot("Parameter")]
    public class ParameterDto : IParameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("RW")]
        public ReadWriteStatus ReadWriteStatus { get; set; }

        [XmlAttribute]
        public string Array { get; set; }

        [XmlAttribute]
        public int Elements { get; set; }

        [XmlElement]
        public ParameterType Type { get; set; }

        [XmlElement]
        public double? LotSize { get; set; }

        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement]
        public string Value { get; set; }

        [XmlElement]
        public string Page { get; set; }

        [XmlElement]
        public string Offset { get; set; }

        [XmlElement]
        public string Mask { get; set; }

        [XmlElement]
        public string Family { get; set; }

        [XmlElement]
        public int Source { get; set; }

        [XmlElement]
        public int Unit { get; set; }

        [XmlElement]
        public int Options { get; set; }

        [XmlElement]
        public string DisplayFormat { get; set; }

        [XmlElement("ModbusID")]
        public int ModbusId { get; set; }

        /// <summary>
        /// Only Read counts as read-only, and any other ReadWriteStatus value is treated as
        /// writable. XmlIgnore keeps this derived value out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool IsReadOnly => ReadWriteStatus == ReadWriteStatus.Read;

        /// <summary>
        /// The explicit interface member casts the stored integer to ParameterOptions, so
        /// IParameter users get flags while the XML keeps a plain number.
        /// </summary>
        ParameterOptions IParameter.Options => (ParameterOptions)Options;

        public override string ToString()
        {
            // The G format prints the enum member name, or the number when no member matches.
            return $"{ModbusId}, {Name}, count:{Elements}, type:{Type:G}";
        }
    }
}
