/*
 * Velocity chart series whose axis range is derived from a rolling window of recent non-zero
 * values. Each source update appends the current values to a queue limited to 30 readings per
 * parameter. Roughly the 90th-percentile values at each end of that window, padded by 0.5, set
 * SlidingMaxValue and MinValue. Ratio mode, or an empty window, removes these limits.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;
using System.Linq;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class VoSViewModel : FourParametersViewModel
    {
        /// <summary>
        /// Rolling window of recent non-zero parameter values, shared across all parameters; its
        /// length never exceeds 30 times the parameter count.
        /// </summary>
        private ConcurrentQueue<double> _lastValues = new ConcurrentQueue<double>();
        
        public override double ErrorMinValue { get; set; } = 9999.999;

        public VoSViewModel(IEnumerable<string> source) : base(source)
        {
        }

        protected override void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // IMPORTANT
            base.OnSourceCollectionChanged(sender, notifyCollectionChangedEventArgs);
            // minValue starts at +∞ so that the first non-zero value replaces it; if every current
            // value is zero, it stays +∞ and the window alone decides MinValue.
            double maxValue = 0, minValue = double.PositiveInfinity;


            var p = _params.Count;
            
            foreach (var par in _params)
            {
                // Zero readings are neither counted in the current extremes nor added to the
                // window.
                if (par.Value == 0) continue;
                if (maxValue < par.Value) maxValue = par.Value;
                if (minValue > par.Value) minValue = par.Value;

                _lastValues.Enqueue(par.Value);
                while (_lastValues.Count > 30 * p)
                {
                    _lastValues.TryDequeue(out _);
                }
            }

            var magnitude = _lastValues.Count;
            if (IsRatio || magnitude == 0)
            {
                SlidingMaxValue = null;
                MinValue = double.NaN;
                return;
            }

            // With 4 parameters and a full window of 120 values, count is 108, so lastMax is the
            // 109th smallest value and lastMin is the 109th largest.
            var count = (int) (magnitude * 0.9);
            var lastMax = _lastValues.OrderBy(x => x).Skip(count).First();
            var lastMin = _lastValues.OrderByDescending(x => x).Skip(count).First();
            // The limit is padded by 0.5 but never falls below the current maximum, so the latest
            // readings always stay on scale.
            SlidingMaxValue = Math.Max(lastMax + 0.5, maxValue);
            MinValue = Math.Min(lastMin - 0.5, minValue);
        }


    }
}
