/*
 * Keeps a time-ordered queue of cloned meter states and trims it by count and by age on every Add;
 * Add runs under a lock, while enumeration takes none.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.PreferencesModels;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models
{
    public class MeterStateHistory : IEnumerable<MeterState>
    {
        readonly ConcurrentQueue<MeterState> _queue = new ConcurrentQueue<MeterState>();

        public int Count => _queue.Count;

        /// <summary>
        /// Set only when Add stamps a state that had no time; states that arrive with a StateTime
        /// leave it unchanged.
        /// </summary>
        public DateTime? LastState { get; private set; }


        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<MeterState> GetEnumerator()
        {
            // ConcurrentQueue enumerates a moment-in-time snapshot, so callers can iterate while
            // Add runs.
            return _queue.GetEnumerator();
        }
        #endregion

        public void Add(MeterState state)
        {
            lock (_queue)
            {
                state = state.Clone();

                // The timestamp goes on the clone, not on the state passed in.
                if (state.StateTime == null)
                {
                    var currentTime = TimeService.Default.GetCurrentTime();
                    LastState = currentTime;
                    state.StateTime = currentTime;
                }

                _queue.Enqueue(state);

                // Once there are more than 200 entries, the oldest 100 are dropped at once, so the
                // 201st add leaves 101.
                if (_queue.Count > 200)
                {
                    for (var i = 0; i < 100; i++)
                    {
                        _queue.TryDequeue(out var _);
                    }
                }


                // Next, head entries at least MaxPeriod older than the new state are removed; the
                // loop stops at the first newer one, which assumes the entries are in time order.
                while (_queue.TryPeek(out var item))
                {
                    var delta = state.StateTime - item.StateTime;
                    if (delta < GeneralPreferencesModel.MaxPeriod)
                    {
                        break;
                    }

                    _queue.TryDequeue(out item);
                }
            }
        }


        public void Clear()
        {

            lock (_queue)
            {
                while (_queue.TryDequeue(out var _))
                {
                    if (_queue.IsEmpty)
                        return;
                }
            }
        }
        
    }
}
