/*
 * Keeps a rolling window of timestamped values in a queue, with the oldest first. Add appends a
 * point, drops points older than MaxHistoryPeriod measured from the current clock, and then raises
 * a Reset change. A bound view then re-reads the whole series by enumerating the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using InstrumentManager.Core.Models.HistoryModels;
using InstrumentManager.Core.Models.ManagerModels.DataModes;
using InstrumentManager.Core.Models.ManagerModels.ProfileModels;
using InstrumentManager.Localization;


namespace CYRORIX.ViewModels.DataHistoryViewModels
{
    public class ParameterTimeSeriesViewModel : BasicViewModel, System.Collections.Generic.IEnumerable<ParameterTimePoint>, System.Collections.IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// The default is five minutes. Points whose Time is further than this behind DateTime.Now
        /// are removed on the next Add.
        /// </summary>
        public TimeSpan MaxHistoryPeriod { get; set; } = new TimeSpan(0, 5, 0);
        public string CollectionName { get; set; }

        private int _axisNumber;

		public int AxisNumber
		{
			get => _axisNumber; 
            set => Set(ref _axisNumber, value);
		}

		private readonly Queue<ParameterTimePoint> _queue = new Queue<ParameterTimePoint>();
        #region Constructors
        public ParameterTimeSeriesViewModel()
        {
        }
        public ParameterTimeSeriesViewModel(string collectionName)
        {
            CollectionName = collectionName;
        }

        #endregion Constructors

        public void Add(DateTime time, double value)
        {
            _queue.Enqueue(new ParameterTimePoint(value, time));
            // Age is measured against DateTime.Now, not against the new point's time; e.g. with
            // the default, a point stamped 10:00:00 is dropped by any Add made after 10:05:00.
            // Trimming stops at the first point still inside the window.
            while (_queue.Count > 0 && DateTime.Now - _queue.Peek().Time > MaxHistoryPeriod)
                _queue.Dequeue();
            
            // Reset is raised instead of Add or Remove because one call may enqueue a point and
            // remove several others.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public IEnumerator<ParameterTimePoint> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
