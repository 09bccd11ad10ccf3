/*
 * Holds one titled numeric input and its unit, raising a change notification on each set. Reset
 * assigns the value before the unit, so listeners see two separate changes.
 */
using GalaSoft.MvvmLight;

namespace InstrumentManager.UI.ViewModels.Aga10ViewModels
{
    public class InputValue<TUnit> : ViewModelBase
    {
        private TUnit _unit;
        private double _value;

        public string Title { get; set; }

        public double Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        public virtual TUnit Unit
        {
            get => _unit;
            set => Set(ref _unit, value);
        }

        public void Reset(double value, TUnit unit)
        {
            Value = value;
            Unit = unit;
        }
    }
}
