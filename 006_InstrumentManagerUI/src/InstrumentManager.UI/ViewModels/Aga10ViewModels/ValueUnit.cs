/*
 * Holds a number with the unit it is expressed in and converts the number when the unit changes.
 * Assigning Unit stores the new unit, then, if RecalculateValueForUnits is true, hands the current
 * Value and the previous unit to the subclass's Set, which converts it into the new unit. Velocity
 * and density convert between a metric and a US customary unit by a fixed factor; Z has no units.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;

namespace InstrumentManager.UI.ViewModels.Aga10ViewModels
{
    public abstract class ValueUnitViewModel : ViewModelBase
    {
        private double _value;
        private string _unit;

        public bool RecalculateValueForUnits { get; set; } = true;

        /// <summary>
        /// Takes value expressed in unit and stores it in Value expressed in the current Unit.
        /// </summary>
        public abstract void Set(double value, string unit);

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                Set(ref _value, value);
            }
        }

        public List<string> Units { get; }
        public string MetricUnit { get; }
        public string UsCustomaryUnit { get; }

        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (value == _unit)
                {
                    return;
                }

                // The previous unit is needed because Set(Value, prev) reads the number as being
                // in that unit.
                var prev = _unit;
                Set(ref _unit, value);
                if (RecalculateValueForUnits)
                {
                    Set(Value, prev);
                }
            }
        }

        protected ValueUnitViewModel(string metric, string usCustomary, List<string> units)
        {
            MetricUnit = metric;
            UsCustomaryUnit = usCustomary;
            Units = units;
            // Assigned to the field directly, so construction neither converts nor raises a change
            // notification.
            _unit = MetricUnit;
        }

        public void Reset(double value, string unit)
        {
            // Unit goes first so that the conversion it triggers is overwritten, leaving value
            // exactly as given.
            Unit = unit;
            Value = value;
        }

        public void SetMetric(object value)
        {
            var str = value.ToString();
            // value must not be null. Text that neither parser accepts becomes NaN; the result is
            // then converted from metric into the current Unit.
            if (!double.TryParse(str, out double v) && !StringFormatter.TryParseNumeric(str, out v))
            {
                v = double.NaN;
            }

            Set(v, MetricUnit);
        }

    }

    public class ZViewModel : ValueUnitViewModel
    {
        public ZViewModel()
            : base(null, null, null)
        {
        }

        /// <summary>
        /// Ignores unit, so a change of Unit never alters Value.
        /// </summary>
        public override void Set(double value, string unit)
        {
            Value = value;
        }
    }

    public class VelocityViewModel : ValueUnitViewModel
    {
        const double MeterToFeet = 3.280839895;
        private static List<string> CreateUnits()
        {
            return new List<string>
            {
                MetricSystemResources.Velocity,
                UsCustomarySystemResources.Velocity
            };
        }

        public VelocityViewModel()
            : base(MetricSystemResources.Velocity, UsCustomarySystemResources.Velocity, CreateUnits())
        {
        }

        public override void Set(double value, string unit)
        {
            if(unit == Unit)
            {
                Value = value;
                return;
            }

            // With two units, a value in the non-current one is converted: with Unit in US
            // customary, Set(10, metric) gives 32.80839895, stored as 32.808399.
            if (unit == MetricSystemResources.Velocity)
            {
                value *= MeterToFeet;
            }
            else if (unit == UsCustomarySystemResources.Velocity)
            {
                value /= MeterToFeet;
            }

            Value = Math.Round(value, 6);
        }

        public double GetMetricVelocity()
        {
            // Rounded to four places, while stored values keep six.
            return Math.Round(Unit == MetricUnit ? Value : Value / MeterToFeet, 4);
        }
        public double GetUsCustomary()
        {
            return Math.Round(Unit == MetricUnit ? (Value * MeterToFeet) : Value, 4);
        }
    }

    public class DensityViewModel : ValueUnitViewModel
    {
        private const double Kgm3ToFtcuft = 0.062427961;

        private static List<string> CreateUnits()
        {
            return new List<string>
            {
                MetricSystemResources.Density,
                UsCustomarySystemResources.Density
            };
        }

        public DensityViewModel()
            : base(MetricSystemResources.Density, UsCustomarySystemResources.Density, CreateUnits())
        {
        }

        public override void Set(double value, string unit)
        {
            var res = double.NaN;
            if (unit == Unit)
            {
                res = value;
            }
            else if (unit == MetricSystemResources.Density)
            {
                res = value * Kgm3ToFtcuft;
            }
            else if (unit == UsCustomarySystemResources.Density)
            {
                res = value / Kgm3ToFtcuft;
            }

            // A unit matching neither known unit nor the current Unit leaves res at NaN. Example:
            // 1000 metric into US customary gives 62.427961.
            Value = double.IsNaN(res) ? double.NaN : Math.Round(res, 6);

        }
    }

}
