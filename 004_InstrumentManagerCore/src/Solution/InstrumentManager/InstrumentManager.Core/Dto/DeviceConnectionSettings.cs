/*
 * Holds serial-line connection settings for one device, for Newtonsoft JSON and for XML under the
 * root name InstrumentConnectionSettingsViewModel. All values except Timeout are kept as strings.
 * The five properties marked JsonRequired make JSON deserialization throw when they are absent or
 * null.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace InstrumentManager.Core.Dto
{
    [Serializable]
    [XmlRoot("InstrumentConnectionSettingsViewModel")]
    public class DeviceConnectionSettings
    {
        [JsonProperty("comPort"), JsonRequired]
        public string ComPort { get; set; }

        [JsonProperty("baudRate"), JsonRequired]
        public string BaudRate { get; set; }

        [JsonProperty("parity"), JsonRequired]
        public string Parity { get; set; }

        [JsonProperty("stopBits"), JsonRequired]
        public string StopBits { get; set; }

        [JsonProperty("deviceId"), JsonRequired]
        public string DeviceId { get; set; }

        [JsonProperty("meterType")]
        public string MeterType { get; set; }

        [JsonProperty("meterbodySerial")]
        public string MeterbodySerial { get; set; }

        [JsonProperty("electronicsSerial")]
        public string ElectronicsSerial { get; set; }

        [JsonProperty("parameterChecksum")]
        public string ParameterChecksum { get; set; }

        /// <summary>
        /// A JSON document without a timeout keeps the initializer value 1000.
        /// </summary>
        [JsonProperty("timeout")]
        public int Timeout { get; set; } = 1000;
    }
}
