/*
 * Collects the string keys shared between diagnostic tests, settings and reference data. These are
 * limit keys, reference keys, display test names, and a table of default limit values. Nested
 * static classes group the test name and limit keys for each test. The limit keys double as rule
 * names, so they appear as result messages and log lines. Changing a string changes both lookups
 * and displayed text.
 */
using InstrumentManager.Core.Contracts.Meters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace InstrumentManager.Core.Models.UimCareModels.DiagnosticTests
{
    public static class UimCareKeys
    {
        /// <summary>
        /// Used as a rule name, so it appears as the Error message when no reference value can be
        /// computed.
        /// </summary>
        public const string InvalidReferenceCase = "Invalid reference case";
        public const string CreatedDateKey = "createdDate";
        public const string FlowcellTypeKey = "flowcellType";
        public const string DescriptionKey = "description";
        #region limits

        /// <summary>
        /// Appears in log and Ignore messages. The same text is also the first key of Defaults,
        /// written there as a literal.
        /// </summary>
        public const string TimCareVogMin = "TIMCare_vog_min";
        public const string VogKey = "VoG";
        public const string VosAga10Key = "VoS_AGA10";

        /// <summary>
        /// Lists the reference keys in a fixed order: three scalar keys, then the VoG ratio and VoS
        /// ratio keys for each PathType value in enum order, and finally VoS_AGA10. The count is
        /// therefore 4 plus twice the number of PathType values. Per-path ratio keys come from
        /// ReferenceCase, not from the ReferenceKey constants of VogRatio and VosRatio.
        /// </summary>
        public static IEnumerable<string> GetReferenceKeys()
        {
            yield return "VoS_reference";
            yield return "profile_factor_reference";
            yield return "symmetry_factor_reference";

            foreach (var path in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                yield return ReferenceCase.GetVogRatioKey(path);
                yield return ReferenceCase.GetVosRatioKey(path);
            }

            yield return VosAga10Key;
        }

        /// <summary>
        /// Read-only fallback limits keyed by the same strings as the limit constants below. Only
        /// keys listed here have a default. The table is built once, when the class is first used.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, double> Defaults =
            new ReadOnlyDictionary<string, double>(new Dictionary<string, double>
            {
                { "TIMCare_vog_min", 0.5 },
                { "VoS_warning_min", 0.15 },
                { "VoS_warning_max", 0.15 },
                { "VoS_alarm_min", 0.30 },
                { "VoS_alarm_max", 0.30 },
                { "performance_warning_min", 30 },
                { "performance_alarm_min", 10 },
                { "VoS_ratio_warning_min", 0.001 },
                { "VoS_ratio_warning_max", 0.001 },
                { "VoS_ratio_alarm_min", 0.0015 },
                { "VoS_ratio_alarm_max", 0.0015 },
                { "profile_factor_warning_min", 1.05 },
                { "profile_factor_warning_max", 1.25 },
                { "profile_factor_alarm_min", 0.975 },
                { "profile_factor_alarm_max", 1.35 },
                { "symmetry_factor_warning_min", 0.975 },
                { "symmetry_factor_warning_max", 1.025 },
                { "symmetry_factor_alarm_min", 0.9 },
                { "symmetry_factor_alarm_max", 1.1 },
                { "VoG_ratio_alarm_min", 0.02 },
                { "VoG_ratio_alarm_max", 0.02 },
                { "GAIN_level_warning_max", 70 },
                { "GAIN_level_alarm_max", 78 },
                { "SNR_warning_min", 30 },
                { "SNR_alarm_min", 20 },
                { "GAIN_AB_level_warning_min", 0.66 },
                { "GAIN_AB_level_warning_max", 1.5 },
                { "GAIN_AB_level_alarm_min", 0.5 },
                { "GAIN_AB_level_alarm_max", 2 },
                { "relative_timing_alarm_min", 5 },
                { "relative_timing_alarm_max", 5 },
                { "turbulence_high_flow_alarm_min", 0.1 },
                { "turbulence_high_flow_alarm_max", 2 },
                { "turbulence_low_flow_alarm_min", 0.1 },
                { "turbulence_low_flow_alarm_max", 2 },
                { "turbulence_low_flow_max", 3 },
            });

        #endregion

        #region diagnostic tests

        /// <summary>
        /// Test name and the four ratio limit keys for the AB/BA gain mismatch test. The limit keys
        /// are also that test's rule names.
        /// </summary>
        public static class GainMismatch
        {
            public const string TestName = "Gain A vs B";
            public const string WarningMin = "GAIN_AB_level_warning_min";
            public const string WarningMax = "GAIN_AB_level_warning_max";
            public const string AlarmMin = "GAIN_AB_level_alarm_min";
            public const string AlarmMax = "GAIN_AB_level_alarm_max";
        }

        /// <summary>
        /// Two test names share one pair of limit keys, so the AB and BA gain tests use the same
        /// thresholds.
        /// </summary>
        public static class GainLevel
        {
            public const string GainAbTestName = "Gain AB";
            public const string GainBaTestName = "Gain BA";
            public const string WarningMax = "GAIN_level_warning_max";
            public const string AlarmMax = "GAIN_level_alarm_max";
        }

        /// <summary>
        /// Lower limits only, with separate names for the single-value test and the averaged test.
        /// </summary>
        public static class Performance
        {
            public const string AverageTestName = "Performance AVE";
            public const string TestName = "Performance";
            public const string WarningMin = "performance_warning_min";
            public const string AlarmMin = "performance_alarm_min";
        }

        /// <summary>
        /// Besides its limit keys, the profile factor has a LimitKey and a ReferenceKey. The
        /// ReferenceKey is passed to GetReferenceValue to pick the reference column.
        /// </summary>
        public static class ProfileFactor
        {
            public const string LimitKey = "ProfileFactor";
            public const string TestName = "Flow profile factor";
            public const string ReferenceKey = "profile_factor_reference";
            public const string WarningMin = "profile_factor_warning_min";
            public const string WarningMax = "profile_factor_warning_max";
            public const string AlarmMin = "profile_factor_alarm_min";
            public const string AlarmMax = "profile_factor_alarm_max";
        }

        /// <summary>
        /// Alarm limits only, with no warning level.
        /// </summary>
        public static class RelativeTiming
        {
            public const string TestName = "Peak skip/transit time";
            public const string AlarmMin = "relative_timing_alarm_min";
            public const string AlarmMax = "relative_timing_alarm_max";
        }

        /// <summary>
        /// Two test names share one pair of lower limits.
        /// </summary>
        public static class Snr
        {
            public const string SnrAbTestName = "SNR AB";
            public const string SnrBaTestName = "SNR BA";
            public const string WarningMin = "SNR_warning_min";
            public const string AlarmMin = "SNR_alarm_min";
        }

        /// <summary>
        /// Same layout as ProfileFactor, with its own limit key, reference key and four bounds.
        /// </summary>
        public static class SymmetryFactor
        {
            public const string LimitKey = "SymmetryFactor";
            public const string TestName = "Symmetry factor";
            public const string ReferenceKey = "symmetry_factor_reference";
            public const string WarningMin = "symmetry_factor_warning_min";
            public const string WarningMax = "symmetry_factor_warning_max";
            public const string AlarmMin = "symmetry_factor_alarm_min";
            public const string AlarmMax = "symmetry_factor_alarm_max";
        }

        /// <summary>
        /// Low-flow and high-flow variants have separate alarm bounds. LowFlowMax is a separate key
        /// from those alarm limits.
        /// </summary>
        public static class Turbulence
        {
            public const string TestLowFlowName = "Turbulence low flow";
            public const string TestHighFlowName = "Turbulence high flow";
            public const string TestName = "Turbulence";
            public const string LowFlowMax = "turbulence_low_flow_max";
            public const string LowFlowAlarmMin = "turbulence_low_flow_alarm_min";
            public const string LowFlowAlarmMax = "turbulence_low_flow_alarm_max";
            public const string HighFlowAlarmMin = "turbulence_high_flow_alarm_min";
            public const string HighFlowAlarmMax = "turbulence_high_flow_alarm_max";
        }

        /// <summary>
        /// Reference key and four bound keys for the VoG ratio test.
        /// </summary>
        public static class VogRatio
        {
            public const string TestName = "VoG ratio";
            public const string ReferenceKey = "VoG_ratio_reference";
            public const string AlarmMin = "VoG_ratio_alarm_min";
            public const string AlarmMax = "VoG_ratio_alarm_max";
            public const string WarningMin = "VoG_ratio_warning_min";
            public const string WarningMax = "VoG_ratio_warning_max";
        }

        public static class Vos
        {
            public const string TestName = "VoS";
            public const string ReferenceKey = "VoS_reference";
            public const string WarningMin = "VoS_warning_min";
            public const string WarningMax = "VoS_warning_max";
            public const string AlarmMin = "VoS_alarm_min";
            public const string AlarmMax = "VoS_alarm_max";
        }

        /// <summary>
        /// Reference key and four bound keys for the VoS ratio test.
        /// </summary>
        public static class VosRatio
        {
            public const string TestName = "VoS ratio";
            public const string ReferenceKey = "VoS_ratio_reference";
            public const string WarningMin = "VoS_ratio_warning_min";
            public const string WarningMax = "VoS_ratio_warning_max";
            public const string AlarmMin = "VoS_ratio_alarm_min";
            public const string AlarmMax = "VoS_ratio_alarm_max";
        }

        #endregion
    }

}
