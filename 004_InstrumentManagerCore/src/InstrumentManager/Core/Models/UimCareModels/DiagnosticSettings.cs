/*
 * Holds one serializable settings bundle: a version, an AGA10 speed of sound value, forward and
 * reverse reference value collections, and a ReferenceCase of limits. Name is excluded from JSON,
 * so a deserialized instance has no name until one is assigned.
 */
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using Newtonsoft.Json;
using System;

namespace InstrumentManager.Core.Models.UimCareModels
{
    public class DiagnosticSettings
    {
        public const string DefaultSettingsName = "Default";

        public static DiagnosticSettings CreateDefault()
        {
            var settings = new DiagnosticSettings() { Name = DefaultSettingsName };
            // Initialize sets VosAga10 to 0 and replaces both collections and Limits. Calling it
            // on an existing instance therefore discards any loaded values.
            settings.Initialize();
            return settings;
        }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonIgnore]
        public string Name { get; set; }

        [JsonProperty("vosAga10")]
        public double VosAga10 { get; set; }

        [JsonProperty("forward")]
        public DiagnosticReferenceValueCollection ForwardFlowReferenceValues { get; set; }

        [JsonProperty("reverse")]
        public DiagnosticReferenceValueCollection ReverseFlowReferenceValues { get; set; }

        public void Initialize()
        {
            VosAga10 = 0;
            ForwardFlowReferenceValues = new DiagnosticReferenceValueCollection();
            ReverseFlowReferenceValues = new DiagnosticReferenceValueCollection();
            // The parameterless ReferenceCase constructor copies the UimCareKeys.Defaults entries
            // and sets VoG to 0, so Limits starts with the default thresholds.
            Limits = new ReferenceCase();
        }

        [JsonProperty("limits")]
        public ReferenceCase Limits { get; set; } = new ReferenceCase();
    }
}
