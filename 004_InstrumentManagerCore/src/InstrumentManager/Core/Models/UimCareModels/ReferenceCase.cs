/*
 * Stores a reference record as a case-insensitive string-to-double dictionary, with typed
 * properties that read and write fixed keys. A missing key reads as NaN. Per-path VoG and VoS
 * ratio values use keys suffixed with the path index plus one. FromState builds a case from a live
 * MeterState, and GetAverage merges several cases into one. IsValid and GetReferenceKeys look only
 * at paths covered by the case's FlowcellType. VosAga10 is serialized as its own field rather than
 * in Items, and the exact key "VoS_AGA10" reads that field.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.Core.Models.UimCareModels
{
    [Serializable]
    public class ReferenceCase
    {
        /// <summary>
        /// The result holds every default entry, with VoG then overwritten by vog.
        /// </summary>
        public static ReferenceCase CreateDefault(double vog = 0) => new ReferenceCase().InitializeWithDefaults(vog);

        /// <summary>
        /// The constructor first loads the defaults. The initializer then sets VoG and zeroes the
        /// four scalar references, and WithVogAndVosRatios zeroes both ratio keys for every
        /// PathType. The result is a zeroed accumulator, so GetAverage can add into it without
        /// starting from NaN.
        /// </summary>
        public static ReferenceCase CreateEmpty(double vog = 0) => new ReferenceCase
        {
            VoG = vog,
            VosReference = 0,
            ProfileFactorReference = 0,
            SymmetryFactorReference = 0
        }.WithVogAndVosRatios(0, 0);

        /// <summary>
        /// Returns null when the corrected VoG reading is missing or NaN. Otherwise it copies the
        /// flowcell type and the four scalar references, and computes both ratios for each active
        /// path. All other items keep the defaults loaded by the constructor.
        /// </summary>
        public static ReferenceCase FromState(MeterState model)
        {
            // If TryGetValue yields null, the null-conditional makes the whole expression null,
            // and ?? turns that into NaN. The following check then returns null.
            var vog = model.TryGetValue<NumericMeterValue>(Contracts.Meters.ModbusGroups.Velocity.VOGCor)?.Numeric ?? double.NaN;
            if (double.IsNaN(vog))
                return null;

            // These are fresh test instances used only for their GetValue calculations. They are
            // not the ones held in any UimCare Tests array.
            var vogRatioRule = new VogRatioDiagnosticTest();
            var vosRatioRule = new VosRatioDiagnosticTest();

            var referenceCase = new ReferenceCase
            {
                FlowcellType = model.Flowcell,
                VoG = vog,
                VosReference = model.VosAvg,
                ProfileFactorReference = model.Profile,
                SymmetryFactorReference = model.Symmetry
            };

            // Example: if ToPathCount returns 4, lastActivePathIndex is 3. Only PathType values
            // with ToIndex 0 to 3 get ratio entries from the loop.
            var lastActivePathIndex = referenceCase.FlowcellType.ToPathCount() - 1;

            foreach (var p in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                if (p.ToIndex() > lastActivePathIndex)
                    continue;

                var vosRatio = vosRatioRule.GetValue(model, p);
                referenceCase.SetVosRatio(p, vosRatio);

                var vogRatio = vogRatioRule.GetValue(model, p);
                referenceCase.SetVogRatio(p, vogRatio);
            }

            return referenceCase;
        }

        /// <summary>
        /// Scalar references are summed only over cases that pass IsValid, and count is the number
        /// of those cases. The per-path ratio loops go over every case in cases and skip only NaN
        /// values. The scalars are divided by count only when more than one case is valid.
        /// </summary>
        public static ReferenceCase GetAverage(ICollection<ReferenceCase> cases)
        {
            var averageCase = CreateEmpty();

            int count = 0;

            foreach (var item in cases)
            {
                if (!item.IsValid()) continue;
                count++;

                averageCase.VoG += item.VoG;
                // VosAga10 is accumulated too. It starts at 0 because CreateEmpty never sets it.
                averageCase.VosAga10 += item.VosAga10;
                averageCase.VosReference += item.VosReference;
                averageCase.ProfileFactorReference += item.ProfileFactorReference;
                averageCase.SymmetryFactorReference += item.SymmetryFactorReference;
            }

            // Thrown both when cases is empty and when no case passes IsValid.
            if (count <= 0)
                throw new MeterException("Failed to create reference case: No valid cases exist");

            // Min compares the FlowcellType values through the enum's default comparison, over all
            // cases, not only valid ones. The chosen type decides which paths receive averaged
            // ratios.
            averageCase.FlowcellType = cases.Select(x => x.FlowcellType).OrderBy(x => x.ToPathCount()).Min();
            var lastActivePathIndex = averageCase.FlowcellType.ToPathCount() - 1;
            foreach (var p in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                if (p.ToIndex() > lastActivePathIndex)
                    continue;      

                // Example: ratios 1.0, NaN and 1.00004 give sum 2.00004 over 2 cases, which is
                // 1.00002. If no case has a value for the path, the 0 written by CreateEmpty
                // stays.
                var validCases = 0;
                var sum = 0.0;
                foreach (var item in cases)
                {
                    var vog = item.GetVogRatio(p);
                    if (double.IsNaN(vog))
                        continue;
                    sum += vog;
                    validCases++;
                }
                if (validCases > 0)
                    averageCase.SetVogRatio(p, Math.Round(sum / validCases, 5));


                validCases = 0;
                sum = 0.0;
                foreach (var item in cases)
                {
                    var vos = item.GetVosRatio(p);
                    if (double.IsNaN(vos))
                        continue;

                    sum += vos;
                    validCases++;
                }
                if (validCases > 0)
                    averageCase.SetVosRatio(p, Math.Round(sum / validCases, 5));
            }

            // With one valid case, the sums are already the values. They are returned unrounded
            // and CreatedDate stays null. Ratios were already rounded above.
            if (count == 1)
                return averageCase;


            // Example: VoG values 10.004 and 10.010 over two cases give 10.007, which rounds to
            // 10.01. VosAga10 is divided but not rounded.
            averageCase.VoG /= count;
            averageCase.VosAga10 /= count;
            averageCase.VosReference /= count;
            averageCase.ProfileFactorReference /= count;
            averageCase.SymmetryFactorReference /= count;

            averageCase.ProfileFactorReference = Math.Round(averageCase.ProfileFactorReference, 4);
            averageCase.SymmetryFactorReference = Math.Round(averageCase.SymmetryFactorReference, 4);
            averageCase.VoG = Math.Round(averageCase.VoG, 2);
            averageCase.VosReference = Math.Round(averageCase.VosReference, 3); 
            // DateTime.Now is local time, not UTC.
            averageCase.CreatedDate = DateTime.Now;

            return averageCase;
        }

        public ReferenceCase()
        {
            // New instances therefore carry every default key, with VoG set to 0.
            InitializeWithDefaults(0);
        }

        /// <summary>
        /// The given dictionary is used as it is, so its own key comparer applies. The defaults and
        /// the case-insensitive dictionary from the initializer are both dropped.
        /// </summary>
        public ReferenceCase(Dictionary<string, double> values)
        {
            Items = values;
        }

        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }

        [JsonProperty("flowcellType")]
        public FlowcellType FlowcellType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// OrdinalIgnoreCase makes "vog" and "VoG" the same entry.
        /// </summary>
        [JsonProperty("items")]
        public Dictionary<string, double> Items { get; set; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This value lives outside Items. Writing it never changes Items, and setting an Items
        /// entry never changes it.
        /// </summary>
        [JsonProperty("VoS_AGA10")]
        public double VosAga10 { get; set; }

        [JsonIgnore]
        public double VoG
        {
            // Reading VoG returns NaN if the key is absent. Setting it adds the key or overwrites
            // it.
            get => TryGetValue("VoG");
            set => Items["VoG"] = value;
        }

        [JsonIgnore]
        public double VosReference
        {
            get => TryGetValue("VoS_reference");
            set => Items["VoS_reference"] = value;
        }
        /// <summary>
        /// Each warning and alarm bound works the same way: it reads as NaN when absent, and
        /// setting it adds or overwrites one Items entry.
        /// </summary>
        [JsonIgnore]
        public double VosWarningMin
        {
            get => TryGetValue("VoS_warning_min");
            set => Items["VoS_warning_min"] = value;
        }
        [JsonIgnore]
        public double VosWarningMax
        {
            get => TryGetValue("VoS_warning_max");
            set => Items["VoS_warning_max"] = value;
        }
        [JsonIgnore]
        public double VosAlarmMin
        {
            get => TryGetValue("VoS_alarm_min");
            set => Items["VoS_alarm_min"] = value;
        }
        [JsonIgnore]
        public double VosAlarmMax
        {
            get => TryGetValue("VoS_alarm_max");
            set => Items["VoS_alarm_max"] = value;
        }

        [JsonIgnore]
        public double PerformanceWarningMin
        {
            get => TryGetValue("performance_warning_min");
            set => Items["performance_warning_min"] = value;
        }
        [JsonIgnore]
        public double PerformanceAlarmMin
        {
            get => TryGetValue("performance_alarm_min");
            set => Items["performance_alarm_min"] = value;
        }

        /// <summary>
        /// The key has no path suffix, so it is separate from the per-path keys such as
        /// "VoS_ratio_reference1" used by GetVosRatio and SetVosRatio.
        /// </summary>
        [JsonIgnore]
        public double VosRatioReference
        {
            get => TryGetValue("VoS_ratio_reference");
            set => Items["VoS_ratio_reference"] = value;
        }
        [JsonIgnore]
        public double VosRatioWarningMin
        {
            get => TryGetValue("VoS_ratio_warning_min");
            set => Items["VoS_ratio_warning_min"] = value;
        }
        [JsonIgnore]
        public double VosRatioWarningMax
        {
            get => TryGetValue("VoS_ratio_warning_max");
            set => Items["VoS_ratio_warning_max"] = value;
        }
        [JsonIgnore]
        public double VosRatioAlarmMin
        {
            get => TryGetValue("VoS_ratio_alarm_min");
            set => Items["VoS_ratio_alarm_min"] = value;
        }
        [JsonIgnore]
        public double VosRatioAlarmMax
        {
            get => TryGetValue("VoS_ratio_alarm_max");
            set => Items["VoS_ratio_alarm_max"] = value;
        }

        /// <summary>
        /// The key has no suffix, unlike the per-path keys used by GetVogRatio and SetVogRatio.
        /// </summary>
        [JsonIgnore]
        public double VogRatioReference
        {
            get => TryGetValue("VoG_ratio_reference");
            set => Items["VoG_ratio_reference"] = value;
        }
        [JsonIgnore]
        public double VogRatioWarningMin
        {
            get => TryGetValue("VoG_ratio_warning_min");
            set => Items["VoG_ratio_warning_min"] = value;
        }
        [JsonIgnore]
        public double VogRatioWarningMax
        {
            get => TryGetValue("VoG_ratio_warning_max");
            set => Items["VoG_ratio_warning_max"] = value;
        }
        [JsonIgnore]
        public double VogRatioAlarmMin
        {
            get => TryGetValue("VoG_ratio_alarm_min");
            set => Items["VoG_ratio_alarm_min"] = value;
        }
        [JsonIgnore]
        public double VogRatioAlarmMax
        {
            get => TryGetValue("VoG_ratio_alarm_max");
            set => Items["VoG_ratio_alarm_max"] = value;
        }

        [JsonIgnore]
        public double ProfileFactorReference
        {
            get => TryGetValue("profile_factor_reference");
            set => Items["profile_factor_reference"] = value;
        }
        [JsonIgnore]
        public double ProfileFactorWarningMin
        {
            get => TryGetValue("profile_factor_warning_min");
            set => Items["profile_factor_warning_min"] = value;
        }
        [JsonIgnore]
        public double ProfileFactorWarningMax
        {
            get => TryGetValue("profile_factor_warning_max");
            set => Items["profile_factor_warning_max"] = value;
        }
        [JsonIgnore]
        public double ProfileFactorAlarmMin
        {
            get => TryGetValue("profile_factor_alarm_min");
            set => Items["profile_factor_alarm_min"] = value;
        }
        [JsonIgnore]
        public double ProfileFactorAlarmMax
        {
            get => TryGetValue("profile_factor_alarm_max");
            set => Items["profile_factor_alarm_max"] = value;
        }

        [JsonIgnore]
        public double SymmetryFactorReference
        {
            get => TryGetValue("symmetry_factor_reference");
            set => Items["symmetry_factor_reference"] = value;
        }
        [JsonIgnore]
        public double SymmetryFactorWarningMin
        {
            get => TryGetValue("symmetry_factor_warning_min");
            set => Items["symmetry_factor_warning_min"] = value;
        }
        [JsonIgnore]
        public double SymmetryFactorWarningMax
        {
            get => TryGetValue("symmetry_factor_warning_max");
            set => Items["symmetry_factor_warning_max"] = value;
        }
        [JsonIgnore]
        public double SymmetryFactorAlarmMin
        {
            get => TryGetValue("symmetry_factor_alarm_min");
            set => Items["symmetry_factor_alarm_min"] = value;
        }
        [JsonIgnore]
        public double SymmetryFactorAlarmMax
        {
            get => TryGetValue("symmetry_factor_alarm_max");
            set => Items["symmetry_factor_alarm_max"] = value;
        }

        [JsonIgnore]
        public double GainLevelWarningMax
        {
            get => TryGetValue("GAIN_level_warning_max");
            set => Items["GAIN_level_warning_max"] = value;
        }
        [JsonIgnore]
        public double GainLevelAlarmMax
        {
            get => TryGetValue("GAIN_level_alarm_max");
            set => Items["GAIN_level_alarm_max"] = value;
        }

        [JsonIgnore]
        public double SnrWarningMin
        {
            get => TryGetValue("SNR_warning_min");
            set => Items["SNR_warning_min"] = value;
        }
        [JsonIgnore]
        public double SnrAlarmMin
        {
            get => TryGetValue("SNR_alarm_min");
            set => Items["SNR_alarm_min"] = value;
        }

        /// <summary>
        /// The gain mismatch bounds are stored under "GAIN_AB_level_*" keys, not "GAIN_mismatch"
        /// names.
        /// </summary>
        [JsonIgnore]
        public double GainMismatchWarningMin
        {
            get => TryGetValue("GAIN_AB_level_warning_min");
            set => Items["GAIN_AB_level_warning_min"] = value;
        }
        [JsonIgnore]
        public double GainMismatchWarningMax
        {
            get => TryGetValue("GAIN_AB_level_warning_max");
            set => Items["GAIN_AB_level_warning_max"] = value;
        }
        [JsonIgnore]
        public double GainMismatchAlarmMin
        {
            get => TryGetValue("GAIN_AB_level_alarm_min");
            set => Items["GAIN_AB_level_alarm_min"] = value;
        }
        [JsonIgnore]
        public double GainMismatchAlarmMax
        {
            get => TryGetValue("GAIN_AB_level_alarm_max");
            set => Items["GAIN_AB_level_alarm_max"] = value;
        }

        [JsonIgnore]
        public double RelativeTimingAlarmMin
        {
            get => TryGetValue("relative_timing_alarm_min");
            set => Items["relative_timing_alarm_min"] = value;
        }
        [JsonIgnore]
        public double RelativeTimingAlarmMax
        {
            get => TryGetValue("relative_timing_alarm_max");
            set => Items["relative_timing_alarm_max"] = value;
        }

        [JsonIgnore]
        public double TurbulenceLowFlowMax
        {
            get => TryGetValue("turbulence_low_flow_max");
            set => Items["turbulence_low_flow_max"] = value;
        }
        [JsonIgnore]
        public double TurbulenceLowFlowAlarmMax
        {
            get => TryGetValue("turbulence_low_flow_alarm_max");
            set => Items["turbulence_low_flow_alarm_max"] = value;
        }
        [JsonIgnore]
        public double TurbulenceLowFlowAlarmMin
        {
            get => TryGetValue("turbulence_low_flow_alarm_min");
            set => Items["turbulence_low_flow_alarm_min"] = value;
        }
        [JsonIgnore]
        public double TurbulenceHighFlowAlarmMin
        {
            get => TryGetValue("turbulence_high_flow_alarm_min");
            set => Items["turbulence_high_flow_alarm_min"] = value;
        }
        [JsonIgnore]
        public double TurbulenceHighFlowAlarmMax
        {
            get => TryGetValue("turbulence_high_flow_alarm_max");
            set => Items["turbulence_high_flow_alarm_max"] = value;
        }

        [JsonIgnore]
        public double TimCareVogMin
        {
            get => TryGetValue("TIMCare_vog_min");
            set => Items["TIMCare_vog_min"] = value;
        }

        /// <summary>
        /// Returns false both when the key is absent and when the stored value is NaN.
        /// </summary>
        public bool TryGetValue(string key, out double value)
        {
            value = TryGetValue(key);
            return !double.IsNaN(value);
        }

        double TryGetValue(string key)
        {
            // string.Equals here is ordinal and case-sensitive. Only this exact spelling reaches
            // the field; any other casing falls through to the case-insensitive Items lookup.
            if (string.Equals(key, "VoS_AGA10"))
                return VosAga10;
            if (!Items.TryGetValue(key, out var value))
                return double.NaN;

            return value;
        }

        /// <summary>
        /// Returns NaN when the path's key is absent, which GetAverage treats as "no value" for
        /// that path.
        /// </summary>
        public double GetVosRatio(PathType path) => TryGetValue(GetVosRatioKey(path));
        public double GetVogRatio(PathType path) => TryGetValue(GetVogRatioKey(path));


        /// <summary>
        /// Reads go through TryGetValue, so absent keys give NaN. Writes go straight into Items.
        /// </summary>
        public double this[string key]
        {
            get => TryGetValue(key);
            set => Items[key] = value;
        }

        public void SetVosRatio(PathType path, double value) => this[GetVosRatioKey(path)] = value;

        public void SetVogRatio(PathType path, double value) => this[GetVogRatioKey(path)] = value;



        /// <summary>
        /// Checks Items only, so the VosAga10 field never makes this true.
        /// </summary>
        public bool ContainsKey(string key) => Items.ContainsKey(key);

        /// <summary>
        /// Returns false when any of the four scalar references is absent or NaN. Per-path ratios
        /// fail the check only when the key exists and holds NaN; a missing ratio key passes.
        /// </summary>
        public bool IsValid()
        {
            if (double.IsNaN(VoG) ||
                double.IsNaN(VosReference) ||
                double.IsNaN(ProfileFactorReference) ||
                double.IsNaN(SymmetryFactorReference))
                return false;

            // Paths whose ToIndex is at or beyond the flowcell's path count are skipped, so values
            // left on unused paths never invalidate a case.
            var pathCount = FlowcellType.ToPathCount();
            foreach (var p in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                if (p.ToIndex() >= pathCount)
                    continue;

                if (Items.TryGetValue(GetVogRatioKey(p), out var value) && double.IsNaN(value))
                    return false;

                if (Items.TryGetValue(GetVosRatioKey(p), out value) && double.IsNaN(value))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Yields the four scalar keys first. Then, for each active path, it yields the VoG ratio
        /// key followed by the VoS ratio key.
        /// </summary>
        public IEnumerable<string> GetReferenceKeys()
        {
            yield return "VoG";
            yield return "VoS_reference";
            yield return "profile_factor_reference";
            yield return "symmetry_factor_reference";

            var pathCount = FlowcellType.ToPathCount();
            foreach (var path in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                // Enum.GetValues returns values ordered by their underlying value. The loop stops
                // at the first path outside the flowcell instead of skipping it.
                if (path.ToIndex() >= pathCount)
                    break;

                yield return GetVogRatioKey(path);
                yield return GetVosRatioKey(path);
            }
        }

        /// <summary>
        /// Example: a path whose ToIndex is 0 with key "VoG_ratio_reference" gives
        /// "VoG_ratio_reference1".
        /// </summary>
        static string GetPathSpecificKey(string key, PathType path) => key + (path.ToIndex() + 1);

        public static string GetVogRatioKey(PathType path) => GetPathSpecificKey("VoG_ratio_reference", path);

        public static string GetVosRatioKey(PathType path) => GetPathSpecificKey("VoS_ratio_reference", path);

        /// <summary>
        /// Every default entry overwrites any existing value with the same key. VoG is set
        /// afterwards, so the vog argument wins over any default VoG.
        /// </summary>
        ReferenceCase InitializeWithDefaults(double vog)
        {
            foreach (var item in UimCareKeys.Defaults)
                Items[item.Key] = item.Value;
            VoG = vog;
            return this;
        }

        /// <summary>
        /// Writes both ratio keys for every PathType, including paths a flowcell may not use.
        /// </summary>
        ReferenceCase WithVogAndVosRatios(double vogRatio, double vosVatio)
        {
            foreach (var p in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                Items[GetVogRatioKey(p)] = vogRatio;
                Items[GetVosRatioKey(p)] = vosVatio;
            }
            return this;
        }

    }
}
