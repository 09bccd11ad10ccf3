using GalaSoft.MvvmLight;
using InstrumentManager.Contracts;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// Exposes a rate derived from the first entries of MaxHz and Span, and writes a new Span back
    /// when Value is set. Only index 0 of each collection is ever read or written.
    /// </summary>
    public class MeterFactorD0ViewModel : BasicViewModel
    {
        private readonly CultureInfo _culture = Formatting.UiCulture;

        private ObservableCollection<string> _maxHz;
        private ObservableCollection<string> _mode;
        private ObservableCollection<string> _span;
        private double _value;

        public PhysicalPropertyType MeasureUnit { get; set; }

        public ObservableCollection<string> MaxHz
        {
            get => _maxHz;
            set
            {
                if (_maxHz != null)
                {
                    _maxHz.CollectionChanged -= SourceOnCollectionChanged;
                }

                _maxHz = value;
                if (_maxHz != null)
                {
                    _maxHz.CollectionChanged += SourceOnCollectionChanged;
                }
                // Re-derives Value right away so a new collection takes effect without a change
                // event. The handler ignores its arguments, so nulls are fine here.
                SourceOnCollectionChanged(null, null);
            }
        }

        public ObservableCollection<string> Mode
        {
            get => _mode;
            set
            {
                if (_mode != null)
                {
                    _mode.CollectionChanged -= SourceOnCollectionChanged;
                }

                _mode = value;
                if (_mode != null)
                {
                    _mode.CollectionChanged += SourceOnCollectionChanged;
                }

                SourceOnCollectionChanged(null, null);
            }
        }


        public ObservableCollection<string> Span
        {
            get => _span;
            set
            {
                if (_span != null)
                {
                    _span.CollectionChanged -= SourceOnCollectionChanged;
                }

                _span = value;
                if (_span != null)
                {
                    _span.CollectionChanged += SourceOnCollectionChanged;
                }

                SourceOnCollectionChanged(null, null);
            }
        }

        public double Value
        {
            get => _value;
            // Setting Value does not store it directly. It rewrites Span[0] and then re-derives
            // Value from that text, so the stored value can differ from what was assigned.
            set => RecalculateSpan(value);
        }

        public override string ToString()
        {
            return Value.ToString(_culture);
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RecalculateValue();
        }

        private void RecalculateValue()
        {

            // When inputs are missing or unparsable, Value keeps its previous number and no change
            // is raised.
            if (!TryGetValues(out _, out _, out var value))
            {
                return;
            }

            SetValue(value);
        }

        

        private void RecalculateSpan(double value)
        {
            if (!TryGetValues(out var maxHz, out var span, out var updatedValue))
            {
                return;
            }

            // A NaN MaxHz or a zero or negative target leaves Span untouched and restores the
            // derived Value.
            if (double.IsNaN(maxHz) || value <= float.Epsilon)
            {
                SetValue(updatedValue);
                return;
            }

            // Inverse of the formula in TryGetValues: maxHz 1000 and value 500 give span 7200.
            span = (maxHz / value) * 3600;

            if (TrySetSpan(span))
            {
                RecalculateValue();
                return;
            }

            SetValue(updatedValue);
        }

        private bool TryGetValues(out double maxHz, out double span, out double value)
        {
            const NumberStyles style = NumberStyles.Any;
            
            value = double.NaN;
            span = double.NaN;
            maxHz = double.NaN;


            if (MaxHz == null || MaxHz.Count == 0)
            {
                return false;
            }

            if (Span == null || Span.Count == 0)
            {
                return false;
            }

            if (Mode == null || Mode.Count == 0)
            {
                return false;
            }


            if (!StringFormatter.TryParseInt(Mode[0], out var mode))
            {
                return false;
            }

            // Modes 256 and 512 never yield a value.
            if (mode == 256 || mode == 512)
            {
                return false;
            }


            var r0 = double.TryParse(MaxHz[0], style, _culture, out maxHz);
            var r1 = double.TryParse(Span[0], style, _culture, out span);
            
            if (!r0 || !r1)
            {
                return false;
            }

            // Span is in seconds, so this is per hour: maxHz 1000 and span 7200 give 500. A span
            // of 0 gives Infinity, or NaN if maxHz is also 0.
            value = maxHz / ( span / 3600);

            return true;
        }

        private void SetValue(double value)
        {
            _value = value;
            RaisePropertyChanged(nameof(Value));
        }

        private bool TrySetSpan(double span)
        {
            try
            {
                // Negative spans or spans above float.MaxValue are refused. Any exception from
                // writing the collection also counts as failure.
                if (span > float.MaxValue || span < 0)
                {
                    return false;
                }
                Span[0] = span.ToString(_culture);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
