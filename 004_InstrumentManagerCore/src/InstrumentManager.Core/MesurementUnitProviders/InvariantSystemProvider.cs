/*
 * Maps physical property types to unit strings for a measurement system. Each concrete provider is
 * a singleton built on a generic base that looks the unit up through the attribute type T and
 * caches the answer per property. The invariant provider forwards every call to a replaceable
 * default provider and falls back to the metric provider when that default is null.
 */
using InstrumentManager.Core.Attributes;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Localization;
using System.Collections.Generic;

namespace InstrumentManager.Core.MesurementUnitProviders
{
    public class InvariantSystemProvider : IMesurementProvider
    {
        /// <summary>
        /// Starts out forwarding to the metric provider until DefaultProvider is reassigned.
        /// </summary>
        public static InvariantSystemProvider Singleton { get; } = new InvariantSystemProvider(MetricSystemProvider.Singleton);

        private IMesurementProvider _defaultProvider;

        public IMesurementProvider DefaultProvider
        {
            // Assigning null is allowed; reads then fall back to the metric singleton.
            get => _defaultProvider ?? MetricSystemProvider.Singleton;
            set => _defaultProvider = value;
        }

        private InvariantSystemProvider(IMesurementProvider defaultProvider)
        {
            _defaultProvider = defaultProvider;
        }

        public string ConvertToMesurementUnit(PhysicalPropertyType physicalProperty) => DefaultProvider.ConvertToMesurementUnit(physicalProperty);

        public string Name => DefaultProvider.Name;
    }

    public abstract class MesurementProvider<T> : IMesurementProvider
        where T : MesurementSystemAttribute
    {
        public abstract string Name { get; }
        /// <summary>
        /// Being static in a generic class, there is one cache per closed type, so metric and US
        /// customary results never mix.
        /// </summary>
        private static readonly Dictionary<PhysicalPropertyType, string> Cache = new Dictionary<PhysicalPropertyType, string>();

        public string ConvertToMesurementUnit(PhysicalPropertyType unitType)
        {
            if (Cache.TryGetValue(unitType, out var result))
            {
                return result;
            }
            else
            {
                // Whatever this returns, including the empty-string default, is stored, so later
                // calls for the same property skip the lookup.
                result = unitType.ToUnitStringOrDefault<T>("");
                Cache[unitType] = result;
                return result;
            }
        }
    }

    public class UsCustomarySystemProvider : MesurementProvider<UsCustomaryAttribute>
    {
        private UsCustomarySystemProvider()
        {

        }

        public static UsCustomarySystemProvider Singleton { get; } = new UsCustomarySystemProvider();

        public override string Name => UsCustomarySystemResources.Name;
    }

    public class MetricSystemProvider : MesurementProvider<MetricSystemAttribute>
    {
        private MetricSystemProvider()
        {
        }

        public static MetricSystemProvider Singleton { get; } = new MetricSystemProvider();

        public override string Name => MetricSystemResources.Name;
    }
}
