/*
 * Turns a source sequence of T into ParameterViewModel items. Each time the source raises
 * CollectionChanged, GetDouble converts every element, and the results are written in order into
 * Values, adding items named P1, P2 and so on as needed. Changes to Values are re-raised to this
 * object's listeners on the UI dispatcher, and every such event rebuilds the set of items whose
 * PropertyChanged is watched. A FormattedValue change on any watched item recomputes the
 * transformed value of every item, because in ratio mode each value is relative to the others.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    public class DynamicParameterCollectionViewModel<T> : ParameterCollectionViewModel, INotifyCollectionChanged

    {
        private List<NamedCommandViewModel> _commands;

        /// <summary>
        /// Built once on first read, so HasRatio is consulted only then. With ratio support, the
        /// list holds the absolute and ratio toggles and a null entry ahead of the two scale
        /// commands.
        /// </summary>
        public override IEnumerable<NamedCommandViewModel> Commands
        {
            get
            {
                if (_commands == null)
                {
                    _commands = new List<NamedCommandViewModel>();
                    if (HasRatio)
                    {
                        _commands.Add(IsAbsoluteCommand);
                        _commands.Add(IsRatioCommand);
                        _commands.Add(null);
                    }
                    _commands.Add(AutoScaleCommand);
                    _commands.Add(ManualScaleCommand);
                }
                return _commands;
            }
        }


        protected virtual bool HasRatio => true;
        public event NotifyCollectionChangedEventHandler CollectionChanged;


        private IEnumerable<T> _source;

        public IEnumerable<T> Source
        {
            get { return _source; }

            set
            {
                // The old source is unhooked before the swap and the new one hooked after it, so
                // only the current source feeds updates. This setter clears each item's history
                // but does not refill Values; new values arrive only with the source's next
                // CollectionChanged.
                if (!ReferenceEquals(_source, value))
                {
                    if (_source is INotifyCollectionChanged oc)
                    {
                        oc.CollectionChanged -= OnSourceCollectionChanged;
                    }
                    Set(ref _source, value);
                    oc = _source as INotifyCollectionChanged;
                    if (oc != null) { oc.CollectionChanged += OnSourceCollectionChanged; }
                    foreach (var p in this)
                    {
                        p.History.Clear();
                    }
                    RaiseCollectionChanged();

                    SourceChanged();
                }
            }
        }

        protected virtual void SourceChanged()
        {
        }

        public Func<T, double> SourceToDoubleConverter { get; set; }

        public virtual double ErrorMinValue { get; set; } = double.NaN;

        protected ObservableCollection<ParameterViewModel> Values = new ObservableCollection<ParameterViewModel>();

        /// <summary>
        /// Source is assigned before both handlers are attached, so the Reset raised by that first
        /// assignment reaches neither of them. Values already exists at this point because field
        /// initializers run first.
        /// </summary>
        public DynamicParameterCollectionViewModel(IEnumerable<T> source)
        {
            Source = source;
            Values.CollectionChanged += ValuesOnCollectionChanged;
            CollectionChanged += OnCollectionChanged;

        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Re-subscribes from scratch: every old subscription is dropped, then each current
            // item is hooked once, with the HashSet preventing duplicates. Any exception is logged
            // and the whole pass is retried, up to ten attempts.
            var repeat = true;
            for (var i = 0; i < 10 && repeat; i++)
                try
                {
                    foreach (var item in _trakedItems)
                    {
                        item.PropertyChanged -= ItemOnPropertyChanged;
                    }
                    _trakedItems.Clear();
                    foreach (var item in this.ToArray())
                    {
                        if (_trakedItems.Add(item))
                        {
                            item.PropertyChanged += ItemOnPropertyChanged;
                        }

                    }
                    repeat = false;

                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
        }

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(ParameterViewModel.FormattedValue))
                return;
            foreach (var param in this)
            {
                param.UpdateTransformedValue();
            }
        }

        private readonly HashSet<ParameterViewModel> _trakedItems = new HashSet<ParameterViewModel>();

        protected virtual void OnSourceCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            IList<T> source;
            try
            {
                // A source that is not an IList is copied into a list once. If enumerating it
                // fails, the error is logged and this update is abandoned.
                source = Source as IList<T> ?? Source.ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }

            var count = GetParameters().Count;
            // Values only grows. With 3 items and 5 source elements, P4 and P5 are added; with 2
            // elements, P3 keeps its old value.
            if (count < source.Count)
            {
                for (int i = count; i < source.Count; i++)
                {
                    GetParameters().Add(new ParameterViewModel($"P{i + 1}", 0));
                }
            }
            var index = 0;
            foreach (var v in source)
            {
                GetParameters()[index++].Value = GetDouble(v);
            }
            RaisePropertyChanged(nameof(Labels));

            OnSourceValuesChanged();
        }

        protected virtual void RaiseCollectionChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected double GetDouble(T value)
        {
            try
            {

                // Null, empty or all-blank text gives NaN, which ParameterViewModel.Value turns
                // into an error flag.
                var o = value?.ToString().Trim();
                if (string.IsNullOrEmpty(o))
                    return double.NaN;
                var v = 0d;
                // A converter set by the caller wins. Otherwise text starting with lowercase "0x"
                // is read as hexadecimal (0x1F gives 31), and anything else goes through
                // TryParseNumeric, giving 0 when that fails.
                if (SourceToDoubleConverter != null)
                {
                    v = SourceToDoubleConverter(value);
                }
                else if (o.StartsWith("0x"))
                {
                    v = (int)new Int32Converter().ConvertFromString(o);
                }
                else
                {
                    v = StringFormatter.TryParseNumeric(value, out var d) ? d : 0d;
                }
                // Values above ErrorMinValue become NaN; for example, 1500 with a limit of 1000.
                // With the default NaN the comparison is false, so nothing is rejected. Any
                // exception during conversion also yields NaN.
                if (v > ErrorMinValue)
                    return double.NaN;
                return v;
            }
            catch
            {
                return double.NaN;
            }
        }

        public override ObservableCollection<ParameterViewModel> GetParameters()
        {
            return Values;
        }

        protected override void OnRatioUpdated()
        {
            base.OnRatioUpdated();
            // Keeps the two toggles' check marks in step with the mode, after the base has
            // refreshed the formatter and the transforms.
            IsAbsoluteCommand.IsChecked = !IsRatio;
            IsRatioCommand.IsChecked = IsRatio;
        }

        protected virtual void ValuesOnCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs args)
        {

            // Every item gets the current Formatter, which is the ratio formatter while IsRatio is
            // true. BeginInvoke re-raises the event later on the UI thread, not inside the change
            // itself.
            foreach (var parameterViewModel in Values)
            {
                parameterViewModel.Formater = Formatter;
            }
            DispatcherHelper.UIDispatcher.BeginInvoke(new Action(() =>
                CollectionChanged?.Invoke(this, args)));
        }

        public override bool Contains(ParameterViewModel parameter)
        {
            return GetParameters().Contains(parameter);
        }

        /// <summary>
        /// Setting Source to null unhooks the source. Values is cleared while its handler is still
        /// attached, but the forward queued by that clear reads CollectionChanged only when it
        /// runs, after the event has been set to null.
        /// </summary>
        public override void Dispose()
        {
            foreach (var parameterViewModel in _trakedItems)
            {
                parameterViewModel.PropertyChanged -= ItemOnPropertyChanged;
            }
            _trakedItems.Clear();

            Source = null;
            Values.Clear();
            Values.CollectionChanged -= ValuesOnCollectionChanged;
            CollectionChanged = null;
            base.Dispose();
        }
    }
}
