/*
 * Binds single entries of a record's string value list to typed, editable properties. The base
 * class follows Record.ValueList, enables an item only when the list has a slot at Index, and
 * calls Reload when the list or its contents change. The generic class reads that slot into Value
 * through TryDeserialize and writes edits back through TrySerialize. Subclasses supply the
 * conversions: a selector that matches keys or numeric ids, a numeric text item, and an item whose
 * value is derived from three other parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Utilities;


namespace CYRORIX.ViewModels.ParameterItemViewModels
{
    public abstract class ParameterItemViewModel : ParameterObjectViewModel
    {
        private bool _isEnabled;
        private IList<string> _source;

        public int Index { get; }

        protected IList<string> Source
        {
            get => _source;
            // Moves the change subscription from the old list to the new one. It then runs the
            // handler once so that IsEnabled and Value reflect the new list at once, even if that
            // list raises no notices.
            private set
            {
                if (_source is INotifyCollectionChanged nc1)
                    nc1.CollectionChanged -= OnSourceCollectionChanged;
                _source = value;
                if (_source is INotifyCollectionChanged nc2)
                    nc2.CollectionChanged += OnSourceCollectionChanged;
                OnSourceCollectionChanged(null, null);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        #region Overrides
        /// <summary>
        /// A null Record gives a null Source, which disables the item. The Source setter also
        /// subscribes OnSourceCollectionChanged, so an observable list drives both handlers.
        /// </summary>
        protected override void OnRecordChanged()
        {
            var source = Record?.ValueList;
            // The same instance, including null to null, needs no rebinding. Without this check
            // the handlers would be attached a second time.
            if (ReferenceEquals(Source, source))
                return;
            if (Source is INotifyCollectionChanged nc1)
                nc1.CollectionChanged -= OnCollectionChanged;
            Source = source;
            if (Source is INotifyCollectionChanged nc2)
                nc2.CollectionChanged += OnCollectionChanged;
        }
        #endregion Overrides

        #region Constructors
        protected ParameterItemViewModel(ushort modbusId, int index) : base(modbusId)
        {
            Index = index;
        }
        #endregion Constructors

        #region Events
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Reload();
        }
        /// <summary>
        /// The Source setter also calls this directly with null sender and args, so neither
        /// argument may be read here.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshIsEnabled();
            Reload();
        }
        #endregion Events

        #region Methods
        protected virtual void RefreshIsEnabled()
        {
            IsEnabled = CalculateIsEnabled();
        }
        /// <summary>
        /// The item is enabled only when the list has an entry at Index; e.g. Index 3 needs a Count
        /// of at least 4. A null Source makes the lifted comparison false.
        /// </summary>
        protected virtual bool CalculateIsEnabled()
        {
            return Source?.Count > Index;
        }
        #endregion Methods

    }

    public abstract class ParameterItemViewModel<TValue> : ParameterItemViewModel
    {
        /// <summary>
        /// Blocks a Reload that would start while another is already running.
        /// </summary>
        private bool _isReloding;
        private TValue _value;
        /// <summary>
        /// Holds the last value read from the list. The Value setter compares against it so that a
        /// value just loaded is not written back.
        /// </summary>
        protected TValue _sourceValue;

        public TValue Value
        {
            get => _value;
            set
            {
                if (!Set(ref _value, value))
                    return;
#pragma warning disable 252,253
                if (_value == null)
                    return;
#pragma warning restore 252,253
                // Only values that differ from the last read are written; e.g. after Reload loads
                // "5", setting Value to "6" serializes "6" into Source[Index].
                if (!Equals(_value, _sourceValue))
                    TrySetSourceValue(_value);
            }
        }

        #region Constructors
        protected ParameterItemViewModel(ushort modbusId, int index) : base(modbusId, index)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Value changes only when the slot parses. A failed read leaves Value unchanged, but
        /// _sourceValue is set to default.
        /// </summary>
        protected override void Reload()
        {
            try
            {
                if (_isReloding)
                    return;
                _isReloding = true;
                if(TryGetSourceValue(out _sourceValue))
                    Value = _sourceValue;
            }
            finally
            {
                _isReloding = false;
            }
        }
        /// <summary>
        /// These convert between the list's text and TValue. Each returns false when its input
        /// cannot be converted.
        /// </summary>
        protected abstract bool TrySerialize(TValue value, out string text);
        protected abstract bool TryDeserialize(string text, out TValue value);
        #endregion Overrides

        #region Methods
        protected virtual bool TryGetSourceValue(out TValue value)
        {
            return TryGetSourceValue(out value, Index);
        }
        /// <summary>
        /// This overload lets a subclass read another slot. An index outside the list, or any
        /// exception from the conversion, gives false with value set to default.
        /// </summary>
        protected virtual bool TryGetSourceValue(out TValue value, int index)
        {
            try
            {
                if (Source?.Count > index)
                    return TryDeserialize(Source[index], out value);
            }
            catch
            {
                // ignored
            }
            value = default;
            return false;
        }
        protected virtual bool TrySetSourceValue(TValue value)
        {
            return TrySetSourceValue(value, Index);
        }
        /// <summary>
        /// The value is serialized first, so one that fails TrySerialize never touches the list.
        /// The write only replaces an existing slot and never appends, and any exception becomes
        /// false.
        /// </summary>
        protected virtual bool TrySetSourceValue(TValue value, int index)
        {
            try
            {
                string text;
                if(!TrySerialize(value, out text))
                    return false;
                if (Source?.Count > index)
                {
                    Source[index] = text;
                    return true;
                }
            }
            catch
            {
                // ignored
            }
            return false;
        }
        #endregion Methods

        public override string ToString()
        {
            return Value?.ToString() ?? "N/A";
        }
    }

    /// <summary>
    /// Represents one selector option. Id is set only when TryParseInt reads Key as an int; e.g.
    /// key "3" gives Id 3, while key "low" leaves Id null.
    /// </summary>
    public class ParameterItemKeyValue
    {
        #region Properties
        public int? Id { get; }
        public string Key { get; }
        public string Value { get; }
        #endregion Properties

        #region Constructors
        public ParameterItemKeyValue(string key, string value)
        {
            Key = key;
            Value = value;
            if(key.TryParseInt(out int outputIndex))
                Id = outputIndex;
        }
        #endregion Constructors

        public override string ToString()
        {
            return Value ?? "N/A";
        }
    }

    public class ParameterItemSelectorViewModel : ParameterItemViewModel<ParameterItemKeyValue>
    {
        #region Properties
        public IList<ParameterItemKeyValue> Items { get; set; }

        #endregion Properties

        #region Constructors
        public ParameterItemSelectorViewModel(ushort modbusId, int index, IList<ParameterItemKeyValue> items) : base(modbusId, index)
        {
            Items = items;
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Stores the option's Key, and a null option cannot be written.
        /// </summary>
        protected override bool TrySerialize(ParameterItemKeyValue value, out string text)
        {
            text = value?.Key;
            return value != null;
        }

        /// <summary>
        /// Tries an exact Key match first, then falls back to Id; e.g. text "03" that TryParseInt
        /// reads as 3 misses key "3" but finds the option with Id 3. If Items is null, the
        /// exception thrown here is absorbed by TryGetSourceValue.
        /// </summary>
        protected override bool TryDeserialize(string text, out ParameterItemKeyValue value)
        {
            value = Items.FirstOrDefault(x => x.Key == text);
            if (value == null && text.TryParseInt(out int intValue))
                value = Items.FirstOrDefault(x => x.Id == intValue);
            return value != null;
        }
        #endregion Overrides

    }

    public class NumiricParameterItemViewModel : ParameterItemViewModel<string>
    {
        #region Constructors
        public NumiricParameterItemViewModel(ushort modbusId, int index) : base(modbusId, index)
        {
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Keeps the text unchanged and accepts it only when TryParseNumeric reads a number, so
        /// non-numeric input leaves the list untouched.
        /// </summary>
        protected override bool TrySerialize(string value, out string text)
        {
            text = value;
            return value.TryParseNumeric(out double _);
        }
        /// <summary>
        /// Any stored text is accepted, numeric or not. Parsing happens in NumericValue.
        /// </summary>
        protected override bool TryDeserialize(string text, out string value)
        {
            value = text;
            return true;
        }
        #endregion Overrides
        /// <summary>
        /// Returns NaN for empty or unparsable text, so callers test the result with Double.IsNaN.
        /// </summary>
        public double NumericValue
        {
            get
            {
                if (string.IsNullOrEmpty(Value) || !Value.TryParseNumeric(out double value))
                    return Double.NaN;
                return value;
            }
        }
    }

    #region SpecialControls
    /// <summary>
    /// Shows a value computed from three other parameters instead of a list entry of its own:
    /// factor = maxHz * 3600 / span. Its own modbus id is 0, and the three sub items are exposed
    /// through enumeration.
    /// </summary>
    public class ParameterItemMeterFactorD0 : NumiricParameterItemViewModel, IEnumerable<ParameterItemViewModel>
    {
        private class MeterFactorD0SubItem : NumiricParameterItemViewModel
        {
            /// <summary>
            /// This is the owner's Reload. Any reload of mode, span or max Hz therefore recomputes
            /// the derived value.
            /// </summary>
            private Action _onReload;
            public MeterFactorD0SubItem(ushort modbusId, int index, Action onReload) : base(modbusId, index)
            {
                _onReload = onReload;
            }

            protected override void Reload()
            {
                base.Reload();
                _onReload?.Invoke();
            }
        }

        private readonly MeterFactorD0SubItem _mode;
        private readonly MeterFactorD0SubItem _span;
        private readonly MeterFactorD0SubItem _maxHz;

        public ParameterItemMeterFactorD0(ushort modeModbusId, ushort spanModbusId, ushort maxHzModbusId, int index) : base(0, index)
        {
            // Set directly because CalculateIsEnabled always returns true here. TryGetSourceValue
            // clears it again when the mode is 512 or 256.
            IsEnabled = true;
            _mode = new MeterFactorD0SubItem(modeModbusId, index, Reload);
            _span = new MeterFactorD0SubItem(spanModbusId, index, Reload);
            _maxHz = new MeterFactorD0SubItem(maxHzModbusId, index, Reload);
        }

        protected override bool CalculateIsEnabled()
        {
            return true;
        }

        protected override bool TrySetSourceValue(string value)
        {
            // Writes are refused for modes 512 and 256, the same values that disable the item on
            // read.
            var mode = (int)_mode.NumericValue;
            if (mode == 512 || mode == 256)
                return false;
            if (value.TryParseNumeric(out double d))
            {
                var maxHz = _maxHz.NumericValue;
                if (Double.IsNaN(maxHz))
                    return false;
                // This inverts the read formula: span = maxHz * 3600 / factor; e.g. maxHz 1000 and
                // factor 3600 give span 1000. A negative factor with a positive maxHz gives a
                // negative span, which the range check refuses.
                var span = maxHz / d * 3600d;
                if (span > Single.MaxValue || span < 0d)
                    return false;
                // The span is written through the span sub item's Value, which stores it in that
                // item's list.
                _span.Value = span.ToString(Conventions.Formatting.UiCulture);
                return true;
            }
            return false;
        }
        /// <summary>
        /// This never returns false. Unavailable inputs give "N/A" instead, so Reload always
        /// replaces Value, and every read also refreshes IsEnabled.
        /// </summary>
        protected override bool TryGetSourceValue(out string value)
        {
            var mode = (int)_mode.NumericValue;
            IsEnabled = mode != 512 && mode != 256;
            if (mode == 512 || mode == 256)
            {
                value = "N/A";
                return true;
            }
            var span = _span.NumericValue;
            var maxHz = _maxHz.NumericValue;
            if (Double.IsNaN(span) || Double.IsNaN(maxHz))
            {
                value = "N/A";
                return true;
            }
            // For example, maxHz 1000 and span 1000 give 1000 / (1000 / 3600) = 3600, shown with
            // up to six decimals.
            var factorD0 = maxHz / (span / 3600d);
            value = factorD0.ToString("0.######", Conventions.Formatting.UiCulture);
            return true;
        }

        /// <summary>
        /// The overridden one-argument TryGetSourceValue and TrySetSourceValue never reach these
        /// conversions, so calling them throws.
        /// </summary>
        protected override bool TrySerialize(string value, out string text)
        {
            throw new NotSupportedException();
        }
        protected override bool TryDeserialize(string text, out string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Yields span, then max Hz, then mode.
        /// </summary>
        public IEnumerator<ParameterItemViewModel> GetEnumerator()
        {
            yield return _span;
            yield return _maxHz;
            yield return _mode;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion SpecialControls
}
