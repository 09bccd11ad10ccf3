/*
 * One chartable trace. It takes the element at Index from a DynamicParameterCollectionViewModel,
 * listens to that parameter's history and value, and exposes the history as an IParameterHistory.
 * Changes flow from Source to ResetParameter to Parameter. The Parameter setter moves the event
 * handlers to the new parameter, raises a Reset and refreshes ParameterValue. History changes are
 * re-raised as this item's CollectionChanged, and the displayed value is updated on the UI
 * dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.HistoryModels;
using InstrumentManager.UI.Mvvm;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    public class TrendingNavigationParameterItem : BasicViewModel, IParameterHistory
    {
        /// <summary>
        /// Shown whenever no value is available, and also stored in place of null when null is
        /// assigned to ParameterValue.
        /// </summary>
        public const string NotAccessibleValue = "N/A";
        private ParameterViewModel _parameter;
        private DynamicParameterCollectionViewModel<string> _source;
        private string _parameterValue = NotAccessibleValue;
        private bool _isVisible = true;
        private bool _isEnabled = true;
        private PhysicalPropertyType _unit = PhysicalPropertyType.Unset;

        /// <summary>
        /// Leaves Index at 0, the first element.
        /// </summary>
        public TrendingNavigationParameterItem(string name)
        {
            Name = name;
        }

        public TrendingNavigationParameterItem(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public DynamicParameterCollectionViewModel<string> Source
        {
            get { return _source; }
            // Moves the CollectionChanged handler from the old source to the new one and then
            // selects the parameter again, so a change in the source list picks the element at
            // Index anew.
            set
            {
                if (_source != null)
                {
                    _source.CollectionChanged -= SourceOnCollectionChanged;
                }

                _source = value;

                if (_source != null)
                {
                    _source.CollectionChanged += SourceOnCollectionChanged;
                }

                ResetParameter();
            }
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            ResetParameter();
        }

        private void ResetParameter()
        {
            try
            {
                // Null when there is no source or Index is past the end; for example, Index 4 over
                // three elements gives null. Any exception during enumeration also gives null.
                Parameter = Source?.Skip(Index).FirstOrDefault();
            }
            catch
            {
                Parameter = null;
            }
        }

        public int Index { get; set; }

        public ParameterViewModel Parameter
        {
            get { return _parameter; }
            set
            {
                var previousParameter = _parameter;
                // Set returns false for the same parameter, which skips resubscribing and keeps
                // handlers from being attached twice.
                if (!Set(ref _parameter, value))
                {
                    return;
                }

                if (previousParameter != null)
                {
                    previousParameter.History.CollectionChanged -= OnCollectionChanged;
                    previousParameter.ValueChanged -= ParameterOnValueChanged;
                }

                if (_parameter != null)
                {
                    _parameter.History.CollectionChanged += OnCollectionChanged;
                    _parameter.ValueChanged += ParameterOnValueChanged;
                }

                // The Reset tells listeners to reload the whole history of the new parameter.
                OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                ParameterOnValueChanged(_parameter);
            }
        }

        
        /// <summary>
        /// Runs on the UI dispatcher, and with no parameter the previous text stays.
        /// DisplayConverter is used when set; otherwise NaN shows N/A and other values use a
        /// current-culture ToString.
        /// </summary>
        private void ParameterOnValueChanged(ParameterViewModel parameterViewModel)
        {
            WpfManager.UiDispatcher.InvokeAsync(() =>
            {
                if (Parameter != null)
                {
                    var value = Parameter.Value;
                    if (DisplayConverter != null)
                    {
                        ParameterValue = DisplayConverter(value);
                    }
                    else
                    {
                        ParameterValue = double.IsNaN(value) ? NotAccessibleValue : value.ToString();
                    }
                }
            });
        }

        public string ParameterValue
        {
            get { return _parameterValue; }
            set { Set(ref _parameterValue, value ?? NotAccessibleValue); }
        }


        #region Overrides of Object

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Implementation of IEnumerable

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        /// <filterpriority>1</filterpriority>
        public IEnumerator<ParameterTimePoint> GetEnumerator()
        {
            // No parameter gives an empty sequence instead of failing.
            return (Parameter == null)
                ? Enumerable.Empty<ParameterTimePoint>().GetEnumerator()
                : Parameter?.History.GetEnumerator();
        }

        /// <summary>
        ///     Collection name
        /// </summary>
        public string Name { get; set; }

        public int AxisNumber { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(ref _isEnabled, value); }
        }

        #endregion

        #region Implementation of INotifyCollectionChanged

        /// <summary>
        ///     Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        /// <summary>
        /// Re-raises the change with this item as sender, so listeners see the trace itself
        /// wherever the change started.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Reads through Parameter, so a parameter must be selected first.
        /// </summary>
        public Queue<ParameterTimePoint> History => Parameter.History.History;

        public bool IsStepLine { get; set; }
        public Func<double, double> Transformer { get; set; }
        /// <summary>
        /// Optional formatter for ParameterValue, used in place of the default formatting.
        /// </summary>
        public Func<double, string> DisplayConverter { get; set; }

        /// <summary>
        /// Stays Unset until the parameter collection's UpdateItems assigns the record's unit.
        /// </summary>
        public PhysicalPropertyType Unit
        {
            get { return _unit; }
            set { Set(ref _unit, value); }
        }
    }
}
