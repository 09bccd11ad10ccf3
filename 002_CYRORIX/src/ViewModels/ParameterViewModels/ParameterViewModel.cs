/*
 * Holds one displayed parameter: its name, raw value, error flag, a transformed value computed by
 * an optional callback, formatted text for both values, and a history of every value written.
 * Setting Value updates the error flag, notifies listeners and recomputes the transformed value.
 * Owning collections install the transformer and the formatter.
 */
using System;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Utilities;
using CYRORIX.ViewModels.TimeSeries;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    public class ParameterViewModel : BasicViewModel, IDisposable
    {
        public event Action<ParameterViewModel> ValueChanged;

        private string _name;
        private bool _isError;
        private double _value;
        private Func<ParameterViewModel, double> _valueTransformer;
        private double _transformed;

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public bool IsError
        {
            get { return _isError; }
            set { Set(ref _isError, value); }
        }


        public double Value
        {
            get { return _value; }
            set
            {
                // NaN is kept as it is, with IsError set. An infinity is stored as 0, also with
                // IsError set. Any finite value clears IsError.
                var toSet = value;
                if (double.IsNaN(toSet))
                {
                    IsError = true;
                }
                else if (double.IsInfinity(toSet))
                {
                    IsError = true;
                    toSet = 0;
                }
                else
                {
                    IsError = false;
                }
                // Notifications and the transform refresh happen only on a real change, but
                // History records every write, so writing 5 twice adds two entries.
                if (Set(ref _value, toSet))
                {
                    ValueChanged?.Invoke(this);
                    RaisePropertyChanged(nameof(FormattedValue));
                    UpdateTransformedValue();
                }
                History.Add(toSet);
            }
        }



        public Func<ParameterViewModel, double> ValueTransformer
        {
            get { return _valueTransformer; }
            set
            {
                _valueTransformer = value;
                UpdateTransformedValue();
            }
        }

        public double TransformedValue
        {
            get { return _transformed; }
            set
            {
                if (Set(ref _transformed, value))
                {
                    RaisePropertyChanged(nameof(FormattedTransformedValue));
                    RaisePropertyChanged(nameof(TransformedValueOrZero));
                }
            }
        }

        /// <summary>
        /// NaN and both infinities read as 0, such as a ratio divided by a zero total.
        /// </summary>
        public double TransformedValueOrZero => double.IsInfinity(_transformed) || double.IsNaN(_transformed) ? 0 : _transformed;


        private Func<double, string> _formater = DefaultFormatter;

        private static string DefaultFormatter(double value)
        {
            // Two decimals with group separators in the current culture; for example, 1234.5 gives
            // 1,234.50 under en-US.
            return value.ToString("N2");
        }

        public Func<double, string> Formater
        {
            get { return _formater; }
            set
            {
                _formater = value;
                // Only FormattedValue is announced here; FormattedTransformedValue picks up the
                // new formatter on its next change.
                RaisePropertyChanged(nameof(FormattedValue));
            }
        }

        public string FormattedValue
        {
            get
            {
                if (Formater != null)
                {
                    return Formater(Value);
                }
                return Value.ToString(Formatting.UiCulture);
            }
        }

        public string FormattedTransformedValue
        {
            get
            {
                if (Formater != null)
                {
                    return Formater(TransformedValue);
                }
                return TransformedValue.ToString(Formatting.UiCulture);
            }
        }

        public ParameterHistoryViewModel History { get; } = new ParameterHistoryViewModel();

        public ParameterViewModel()
        {
        }


        /// <summary>
        /// Writes the fields directly, so there are no change events, no History entry and no
        /// IsError update, even for a NaN value.
        /// </summary>
        public ParameterViewModel(string name, double value) : this()
        {
            _name = name;
            _value = value;
        }

        public void UpdateTransformedValue()
        {
            // Without a transformer, the raw Value is mirrored.
            TransformedValue = ValueTransformer?.Invoke(this) ?? Value;
        }

        public void Dispose()
        {
            ValueChanged = null;
        }
    }
}
