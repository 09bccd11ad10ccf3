/*
 * Free-text description of the meter's site, stored as plain string elements in the parameter
 * container and passed through unchanged by the DTO conversions.
 */
using System;
using System.Xml.Serialization;

namespace InstrumentManager.Core.Dto
{
    [Serializable, XmlRoot(nameof(SiteInformation))]
    public class SiteInformation
    {
        public string SiteOrStationName { get; set; }
        public string MeterName { get; set; }
        public string Description { get; set; }
        public string Company { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
    }
}
