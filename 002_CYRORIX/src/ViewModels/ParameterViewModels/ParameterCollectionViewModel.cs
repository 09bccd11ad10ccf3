/*
 * Base for a chartable group of parameters whose items the subclass supplies through
 * GetParameters. It gives every item a value transformer that returns the raw value, or in ratio
 * mode the value relative to the mean magnitude of the other items, and it chooses a number
 * formatter by mode. Subclasses call OnSourceValuesChanged after writing new values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using InstrumentManager.Contracts.Conventions;
using CYRORIX.ViewModels.ChartViewModels;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    public abstract class ParameterCollectionViewModel : BasicParameterChartViewModel, IEnumerable<ParameterViewModel>, IDisposable
    {
        public event Action<ParameterCollectionViewModel> ValuesChanged;

        private Func<double, string> _ratioFormatter = DefaultFormatter;
        private Func<double, string> _formatter = DefaultFormatter;

        private static string DefaultFormatter(double value)
        {
            // Up to four decimals with trailing zeros dropped: 1.234567 gives 1.2346 and 2.0 gives
            // 2.
            return value.ToString("0.####");
        }

        public Func<double, string> Formatter
        {
            // The setter only replaces the plain formatter; within this class the ratio formatter
            // stays the default.
            get { return IsRatio ? _ratioFormatter : _formatter; }
            set { Set(ref _formatter, value); }
        }


        public abstract ObservableCollection<ParameterViewModel> GetParameters();
        private FilteredCollection<ParameterViewModel, string> _labels;
        public virtual string[] Labels
        {
            get
            {
                if (_labels == null)
                {
                    // Created once, on first read, with Name as the selector; each read returns a
                    // new array.
                    _labels = new FilteredCollection<ParameterViewModel, string>(this, x => x.Name);
                }
                return _labels.ToArray();
            }
        }


        protected void OnSourceValuesChanged()
        {
            // Listeners run first. Then every item gets the transformer again, which recomputes
            // its TransformedValue, and finally the label bindings refresh.
            ValuesChanged?.Invoke(this);
            UpdateTransform();
            RaisePropertyChanged(nameof(Labels));
        }

        protected override void OnRatioUpdated()
        {
            RaisePropertyChanged(nameof(Formatter));
            UpdateTransform();
        }

        protected void UpdateTransform()
        {
            foreach (var parameter in this)
            {
                parameter.ValueTransformer = TransformValue;
            }
        }

        protected virtual double TransformValue(ParameterViewModel value)
        {
            var newValue = value.Value;
            if (IsRatio)
            {
                newValue = GetDefaultAverage(value);
            }
            return newValue;
        }

        protected virtual double GetDefaultAverage(ParameterViewModel value)
        {
            var avr = double.NaN;
            // A non-NaN result from GetAverageFunc takes precedence over the built-in ratio.
            if (GetAverageFunc != null)
                avr = GetAverageFunc(value);
            if (!double.IsNaN(avr))
            {
                return avr;
            }
            var totalAvr = 0.0;
            var j = 0;
            var value1 = value.Value;
            var all = this.ToArray();
            // Error or NaN items pass through unchanged.
            if (value.IsError || double.IsNaN(value.Value))
            {
                return value.Value;
            }
            foreach (var parameterViewModel in all)
            {
                if (!ReferenceEquals(parameterViewModel, value))
                    if (!parameterViewModel.IsError && !double.IsNaN(parameterViewModel.Value))
                    {
                        totalAvr += Math.Abs(parameterViewModel.Value);
                        j++;
                    }
            }
            if (j == 0)
            {
                return value1;
            }
            // Divides by the mean absolute value of the other valid items. For the value 2 among
            // 2, 4 and 6, the total is 10 and j is 2, so 2 / 10 * 2 = 0.4. With no valid others
            // the raw value is returned; if the others are all 0, the division gives infinity or
            // NaN.
            return value1 / totalAvr * j;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public virtual IEnumerator<ParameterViewModel> GetEnumerator()
        {
            return GetParameters().GetEnumerator();
        }

        public virtual void Dispose()
        {
            ValuesChanged = null;
        }
    }
}
