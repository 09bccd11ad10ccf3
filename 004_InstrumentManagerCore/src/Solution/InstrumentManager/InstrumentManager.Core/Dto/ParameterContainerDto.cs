/*
 * XML root of a parameter file, holding version and group count attributes, one ParameterGroup
 * element per group and an optional SiteInformation element.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace InstrumentManager.Core.Dto
{
    [System.Serializable]
    [XmlRoot("ParameterContainer")]
    public class ParameterContainerDto
    {
        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string GroupCount { get; set; }

        [XmlElement("ParameterGroup")]
        public List<ParameterGroupDto> ParameterGroups { get; set; }

        [XmlElement(nameof(SiteInformation))]
        public SiteInformation SiteInformation { get; set; }

        /// <summary>
        /// Reads the whole document with XmlSerializer. Disposing the StreamReader also closes the
        /// caller's stream, and malformed XML makes the serializer throw InvalidOperationException.
        /// </summary>
        public static ParameterContainerDto Deserialize(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return (ParameterContainerDto)new XmlSerializer(typeof(ParameterContainerDto)).Deserialize(reader);
            }
        }
    }
}
