/*
 * Holds the current meter state and a bounded history, and notifies listeners when either one
 * changes.
 */
using System;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models
{
    public class MeterStateContainer : IDisposable
    {
        public MeterState Current { get; set; }

        public MeterStateHistory History { get; } = new MeterStateHistory();

        public event Action<MeterStateContainer> StateUpdated;
        public event Action<MeterStateContainer> HistoryUpdated;
        public void SaveCurrentStateToHistory()
        {
            History.Add(Current);
            HistoryUpdated?.Invoke(this);
        }

        public void Clear()
        {
            // Clearing empties only the history and raises StateUpdated, not HistoryUpdated.
            lock (History)
            {
                History.Clear();
                StateUpdated?.Invoke(this);
            }
        }
        
        
        public void Dispose()
        {
            StateUpdated = null;
        }

        public void RaiseStateUpdated()
        {
           var lastStateTime = History.LastState;
           // Current is added only if no entry has been stamped in the last three seconds: with
           // LastState at 10:00:00, a call at 10:00:02 just raises StateUpdated, while one at
           // 10:00:04 also adds.
           if (lastStateTime == null || (TimeService.Default.GetCurrentTime() - lastStateTime.Value).TotalSeconds > 3)
           {
               History.Add(Current);
           }
            
            StateUpdated?.Invoke(this);
        }
    }
}
