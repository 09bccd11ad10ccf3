/*
 * Records timestamped values of a single parameter in a queue for charting. Near-duplicate samples
 * are skipped. Old points are trimmed in batches, and Remove and Add collection events are raised
 * for each change. Times come from the ITimeService resolved from SimpleIoc. Add(double) stamps
 * the value with that service's current time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Contracts.Services;
using InstrumentManager.Core.Models.HistoryModels;

namespace CYRORIX.ViewModels.TimeSeries
{
    public class ParameterHistoryViewModel : ParameterHistoryBase
    {
        private static readonly TimeSpan _lokerTimeout = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// The default is one hour and one second.
        /// </summary>
        public static TimeSpan MaxHistoryPeriod { get; set; } = new TimeSpan(1,0,1);

        private List<ParameterTimePoint> removed = new List<ParameterTimePoint>();
        private List<ParameterTimePoint> added = new List<ParameterTimePoint>();
        private string _name;
        private int _axisNumber;
        private double _lastValue = double.NaN;
        private DateTime _lastTime = DateTime.MinValue;

        public ITimeService TimeService => SimpleIoc.Default.GetInstance<ITimeService>();
        public override string Name { get => _name; set => Set(ref  _name, value); }

        public override int AxisNumber { get => _axisNumber; set => Set(ref _axisNumber, value);}

        public TimeSpan LastUpdate => TimeService.GetCurrentTime() - _lastTime;

        public double LastValue => _lastValue;

        /// <summary>
        /// A sample with the same value as the last accepted one, within 1e-300, is skipped if it
        /// arrives less than 3 seconds after the last accepted time. Trimming starts only when the
        /// oldest point is more than twice MaxHistoryPeriod old, that is, more than 2h0m2s with the
        /// default. It then removes every point older than MaxHistoryPeriod, so removals come in
        /// batches rather than one per sample. A NaN value still updates the last value and time
        /// and can trigger trimming, but it is not added to the queue.
        /// </summary>
        public void Add(DateTime time, double value)
        {
            DateTime now = TimeService.GetCurrentTime();
            if (!Double.IsNaN(_lastValue) && Math.Abs(value - _lastValue) < 1e-300)
            {
                if ((time - _lastTime).TotalSeconds < 3.0)
                {
                    return;
                }
            }

            _lastValue = value;
            _lastTime = time;
            // The removed and added lists are reused on each call and cleared at the start, so the
            // event args refer to lists that the next Add will change.
            removed.Clear();
            if (History.Count > 0)
            {
                if ((now - History.Peek().Time).TotalSeconds > MaxHistoryPeriod.TotalSeconds*2.0)
                    while (History.Count>0 && now - History.Peek().Time > MaxHistoryPeriod)
                    {
                        removed.Add(History.Dequeue());
                    }
            }

            if (removed.Count > 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            }

            if (Double.IsNaN(value))
                return;

            added.Clear();
            ParameterTimePoint time_point = new ParameterTimePoint(value, time);
            added.Add(time_point);
            History.Enqueue(time_point);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
        }

        public void Add(double value)
        {
            bool gotLock = false;
            var timer = TimeService;
            try
            {
                // The TimeService instance is used as the lock object, with a one-second timeout.
                Monitor.TryEnter(timer, ParameterHistoryViewModel._lokerTimeout, ref gotLock);
                Add(TimeService.GetCurrentTime(), value);
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(timer);
            }
        }

        public void Clear()
        {
            // Clearing raises a single Reset instead of a Remove for each point. The last value
            // and last time are kept, so the deduplication check still applies to the next sample.
            History.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public override IEnumerator<ParameterTimePoint> GetEnumerator()
        {
            return History.GetEnumerator();
        }
    }
}
