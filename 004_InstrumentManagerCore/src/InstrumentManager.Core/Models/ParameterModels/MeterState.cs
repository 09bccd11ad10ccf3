/*
 * Root container of a meter's parameter groups. It answers lookups by Modbus id over parameters
 * and by register id over every value in every group, each as a linear scan in group order where
 * the first match wins. The flat parameter collection and the signal detection data are built
 * lazily and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.ParameterModels
{
    /// <summary>
    /// Container for all parameters, organized by groups
    /// </summary>
    [Serializable]
    public partial class MeterState
    {
        /// <summary>
        /// These caches are filled on first use and not refreshed if ParameterGroups is later
        /// replaced. Because they are non-serialized, a deserialized instance starts with null and
        /// rebuilds them.
        /// </summary>
        [NonSerialized]
        private ParameterModel[] _detectionData;

        [NonSerialized]
        private ParameterCollection _parameters;

        public string Version { get; set; }

        public DateTime? StateTime { get; set; }

        public List<ParameterGroupModel> ParameterGroups { get; set; }

        /// <summary>
        /// Information about the site extracted from Modbus parameters
        /// </summary>
        public SiteInformation SiteInformation { get; set; }

        public ParameterCollection Parameters
        {
            get { return _parameters ?? (_parameters = new ParameterCollection(ParameterGroups.SelectMany(p => p.Parameters))); }
        }

        public ParameterModel[] DetectionData => _detectionData ?? (_detectionData = BuildSignalDetectionData());

        public override string ToString()
        {
            return $"{nameof(MeterState)} groups: {ParameterGroups?.Count}";
        }

        public BasicMeterValue TryGetValue(int registerId)
        {
            return GetRegisters().FirstOrDefault(r => r.RegisterId == registerId);
        }

        /// <summary>
        /// A match of the wrong type yields null, not the next match of type T.
        /// </summary>
        public T TryGetValue<T>(int registerId)
            where T : BasicMeterValue
        {
            return GetRegisters().FirstOrDefault(r => r.RegisterId == registerId) as T;
        }

        public double TryGetNumericValue(int registerId, double defaultValue = double.NaN)
        {
            return TryGetValue<NumericMeterValue>(registerId)?.Numeric ?? defaultValue;

        }

        /// <summary>
        /// Throwing counterpart of TryGetValue, for callers that require the register.
        /// </summary>
        public BasicMeterValue GetValue(int registerId)
        {
            var value = TryGetValue(registerId);
            if (value != null)
                return value;
            throw new MeterException($"Device vlue with register ID {registerId} not found");
        }

        /// <summary>
        /// Unlike GetRegisters, this does not skip a null ParameterGroups or null group lists;
        /// either one makes it throw.
        /// </summary>
        public ParameterModel TryGetParameter(int modbusId)
        {
            return ParameterGroups.SelectMany(p => p.Parameters).FirstOrDefault(p => p.ModbusId == modbusId);
        }

        public MeterState Clone()
        {
            return CloningService.Clone(this);
        }

        private ParameterModel[] BuildSignalDetectionData()
        {
            // Takes the first group named like the SignalProc group (First throws if there is
            // none) and clones its read-only parameters that have exactly four elements, so the
            // copies can change without touching the live state.
            return ParameterGroups.First(g => g.Name == ModbusGroupId.SignalProc.Name)
                .Parameters.Where(parameter => parameter.IsReadOnly && parameter.Elements == 4)
                .Select((parameter, order) => CloningService.Clone(parameter)).ToArray();
        }

        private IEnumerable<BasicMeterValue> GetRegisters()
        {
            // Null group lists and uninitialized parameters with null Values are skipped; a null
            // ParameterGroups gives an empty sequence.
            return ParameterGroups?
                .Where(g => g.Parameters != null)
                .SelectMany(g => g.Parameters)
                .Where(p => p.Values != null)
                .SelectMany(p => p.Values)
                ?? Enumerable.Empty<BasicMeterValue>();
        }
    }
}
