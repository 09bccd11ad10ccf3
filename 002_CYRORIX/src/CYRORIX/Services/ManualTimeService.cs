using System;
using InstrumentManager.Core.Contracts.Services;

namespace CYRORIX.Services
{
    /// <summary>
    /// Time service whose current time can be set by hand (e.g. the time of a replayed log); the clock time otherwise
    /// </summary>
    public class ManualTimeService : ITimeService
    {
        public DateTime? Now { get; set; }

        public DateTime GetCurrentTime()
        {
            return Now ?? DateTime.Now;
        }
    }
}
