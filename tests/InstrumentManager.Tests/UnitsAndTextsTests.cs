/*
 * Checks the texts the core gives for units, PT status bits and the meter status. Unit strings
 * come from one format provider per measurement system and are compared with the system name
 * placed first. Strict and defaulting unit lookups are tried on edge types. Status texts are read
 * from every non-zero PtzStatus value and from a state whose MeasStatus parameter has been set.
 */
using System;
using System.Linq;
using InstrumentManager.Core.Attributes;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Extensions;
using Xunit;

namespace InstrumentManager.Tests
{
    public class UnitsAndTextsTests
    {
        /// <summary>
        /// The order of these types matches the order of the expected unit strings below.
        /// </summary>
        private static readonly PhysicalPropertyType[] Units =
        {
            PhysicalPropertyType.Velocity, PhysicalPropertyType.VolumetricFlowRate, PhysicalPropertyType.Pressure,
            PhysicalPropertyType.Temperature, PhysicalPropertyType.Density, PhysicalPropertyType.Percent,
        };

        [Fact]
        public void UnitStringsOfMetricAndUsCustomarySystems()
        {
            var metric = MesurementSystemType.Metric.ToFormatProvider();
            var us = MesurementSystemType.UsCustomary.ToFormatProvider();
            // Prepend puts the provider's Name first, so one comparison covers both the system
            // name and its units.
            Assert.Equal(new[] { "Metric", "m/s", "m³/h", "bar", "°C", "kg/m³", "%" }, Units.Select(metric.ConvertToMesurementUnit).Prepend(metric.Name));
            Assert.Equal(new[] { "US Customary", "ft/s", "ft³/h", "psia", "°F", "lb/ft³", "%" }, Units.Select(us.ConvertToMesurementUnit).Prepend(us.Name));

            // Percent is invariant: the providers above fell back to it; asked strictly, a system raises.
            // A type with no unit in any system gives the default text.
            Assert.Throws<MeterException>(() => PhysicalPropertyType.Percent.ToUnitString<UsCustomaryAttribute>());
            Assert.Equal("?", PhysicalPropertyType.Unset.ToUnitStringOrDefault<MetricSystemAttribute>("?"));
        }

        [Fact]
        public void PtzAndMeterStatusDescriptions()
        {
            // every PT status bit the meter information screen lists has a text
            var ptz = Enum.GetValues(typeof(PtzStatus)).OfType<PtzStatus>().Where(s => s != 0).Select(s => s.GetDescription().FullName);
            Assert.Equal(new[] { "Pt-Status is reporting warnings", "Pt-Status is reporting errors", "Spare", "Spare",
                "Temperature value is out of the measurement range", "Pressure value is out of the measurement range",
                "Timeout for read PT-status", "Pressure or Temperature values are out of the measurement range" }, ptz);

            var state = TestData.Definition().FromDto();
            // Setting the MeasStatus value is expected to make MeterStatus read as ParamCRC_Error,
            // with both its short and long texts.
            state.Parameter("MeasStatus").Values[0].Numeric = 0x400;
            Assert.Equal(("ParamCRC_Error", "Parameter checksum error"), (state.MeterStatus.GetShortDescription(), state.MeterStatus.GetLongDescription()));
        }
    }
}
