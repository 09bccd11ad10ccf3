/*
 * XML form of a named parameter group, with count, id and type attributes and its parameters as
 * repeated Parameter elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace InstrumentManager.Core.Dto
{
    [System.Serializable]
    [XmlRoot("ParameterGroup")]
    public class ParameterGroupDto
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ParameterCount { get; set; }

        [XmlAttribute("GroupID")]
        public string GroupId { get; set; }

        [XmlAttribute]
        public string GroupType { get; set; }

        [XmlElement("Parameter")]
        public List<ParameterDto> Parameters { get; set; }

        public override string ToString()
        {
            // Reads Count from Parameters, so the list must be set before this is called.
            return $"ParameterGroup '{Name}'[{Parameters.Count}]";
        }
    }
}
