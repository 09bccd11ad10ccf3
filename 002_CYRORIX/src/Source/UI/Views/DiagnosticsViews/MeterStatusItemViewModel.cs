/*
 * Describes one row of a meter status display: its labels, a register id and a bit mask, plus a
 * predicate that tests a MeterState's register value against that mask.
 */
using System;
using System.Collections.ObjectModel;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    public class MeterStatusItemViewModel
    {
        #region Public Primitive Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Path { get; set; }
        public PathType? PathType { get; set; }
        public string Type { get; set; }

        public MeterStatusViewModel Source { get; set; }
        public bool IsVisible { get; set; } = true;

        #endregion
        #region Points Of Change

        public int RegisterId { get; set; }
        public long Filter { get; set; }
        public Type FilterType { get; set; }

        #endregion

        #region Collections
        public ObservableCollection<bool> Points { get; } = new ObservableCollection<bool>();

        /// <summary>
        /// Gives the timestamp of a MeterState, or null for any other object.
        /// </summary>
        public static Func<object, DateTime?> DefaultTimeConverter { get; } = o => (o as MeterState)?.StateTime;

        public Func<object, bool?> ValueFilter => GetValueFilter;

        public bool? GetValueFilter(object o)
        {
            // Returns null when the object is not a MeterState or the register holds no
            // NumericMeterValue; otherwise true only if every Filter bit is set. Example: value
            // 0b1101 with Filter 0b0101 gives 0b0101, so true; with Filter 0b0011 it gives 0b0001,
            // so false. A Filter of 0 always gives true.
            return (o as MeterState)?.TryGetValue<NumericMeterValue>(RegisterId) is NumericMeterValue value ? (value.ToInt64() & Filter) == Filter : null;
        }
        #endregion



    }
}
