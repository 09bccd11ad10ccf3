using System;
using System.Reflection;
using InstrumentManager.Core.Attributes;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.MesurementUnitProviders;

namespace InstrumentManager.Core.Extensions
{
    public static class MesurementUnitExtensions
    {
        /// <summary>
        /// Get unit as string of the mesurement selected
        /// </summary>
        /// <typeparam name="T">type of mesurement sytem</typeparam>
        /// <param name="unitType">name of mesurement unit</param>
        /// <returns>Unit name as string</returns>
        public static string ToUnitString<T>(this PhysicalPropertyType unitType)
            where T : MesurementSystemAttribute
        {
            // An undefined enum value yields a numeric name, so GetMember returns nothing and [0]
            // throws IndexOutOfRangeException rather than MeterException.
            var member = unitType.GetType().GetMember(unitType.ToString())[0];
            const bool inheritAttributes = true;
            // Attributes are looked up with inheritance, so a subclass of T also matches.
            var attribute = member.GetCustomAttribute<T>(inheritAttributes) as MesurementSystemAttribute;
            // ReSharper disable once AssignNullToNotNullAttribute
            var unit = attribute?.GetUnit(member.Name);
            // Also reached when the member has no T attribute.
            if (unit == null) throw new MeterException($"{unitType} does not support {typeof(T)}");
            return unit;
        }

        /// <summary>
        /// Get unit in default system (invariant)
        /// </summary>
        /// <param name="unitType">name of mesurement unit</param>
        /// <param name="defaultText">optional default text to return if the mesurement unit was not found</param>
        /// <returns></returns>
        public static string ToDefaultUnitString(this PhysicalPropertyType unitType, string defaultText = "")
        {
            // Any failure is written to the console and replaced by defaultText.
            try
            {
                return ToUnitString<InvariantSystemAttribute>(unitType);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return defaultText;
            }
        }

        /// <summary>
        /// Get unit in a mesurement System or default system (invariant or unknown) if the mesurement was not found
        /// </summary>
        /// <typeparam name="T">type of mesurement system</typeparam>
        /// <param name="unitType">name of mesurement system</param>
        /// <param name="defaultText">optional default text to return if the mesurement unit was not found</param>
        /// <returns>Text unit description</returns>
        public static string ToUnitStringOrDefault<T>(this PhysicalPropertyType unitType, string defaultText = "")
            where T : MesurementSystemAttribute
        {
            // Falls back to the invariant system, then to defaultText, so one call can log twice.
            try
            {
                return ToUnitString<T>(unitType);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return unitType.ToDefaultUnitString(defaultText);
            }
        }
        /// <summary>
        /// Get format provider from a mesurement system
        /// </summary>
        /// <param name="systemType">mesurement system</param>
        /// <param name="throwException">has to trhow  an exchange if not found</param>
        /// <returns>Formart provider instance</returns>
        public static IMesurementProvider ToFormatProvider(this MesurementSystemType systemType, bool throwException = false)
        {
            switch (systemType)
            {
                // Unknown is treated as Metric.
                case MesurementSystemType.Unknown:
                case MesurementSystemType.Metric:
                    return MetricSystemProvider.Singleton;
                case MesurementSystemType.UsCustomary:
                    return UsCustomarySystemProvider.Singleton;
                default:
                    {
                        // throwException affects only values outside the listed cases; otherwise
                        // the invariant provider is returned.
                        if (throwException) throw new MeterException($"Format provider not found for system '{systemType}'");
                        return InvariantSystemProvider.Singleton;
                    }
            }
        }
    }
}
