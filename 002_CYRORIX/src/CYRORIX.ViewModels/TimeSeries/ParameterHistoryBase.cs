/*
 * Abstract base for one parameter series over time. It holds the series' visibility (on by
 * default), enabled state, path index, a per-instance queue of time points, an optional value
 * transformer and a step-line flag. Derived classes supply Name, AxisNumber and the point
 * enumerator, and they announce changes to listeners by calling OnCollectionChanged.
 */
using InstrumentManager.Core.Models.HistoryModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CYRORIX.ViewModels.TimeSeries
{
    public abstract class ParameterHistoryBase : BasicViewModel, IParameterHistory
    {
        private bool _isVisible = true;
        private bool _isEnabled;
        public abstract string Name { get; set; }
        public abstract int AxisNumber { get; set; }
        public int PathIndex { get; set; }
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

        public abstract IEnumerator<ParameterTimePoint> GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Each instance gets its own empty queue; the property is virtual, so a derived class may
        /// supply a different one.
        /// </summary>
        public virtual Queue<ParameterTimePoint> History { get; } = new Queue<ParameterTimePoint>();
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// The only way to raise CollectionChanged. Nothing in this class calls it, so notification
        /// depends on derived classes.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e) => CollectionChanged?.Invoke(this, e);

        public virtual bool IsStepLine { get; set; }
        /// <summary>
        /// Null unless a caller or derived class assigns one.
        /// </summary>
        public virtual Func<double, double> Transformer { get; set; }
    }
}
