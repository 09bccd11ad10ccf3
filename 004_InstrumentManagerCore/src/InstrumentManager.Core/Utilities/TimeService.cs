/*
 * Supplies the current time and Unix-seconds conversions, and lets the clock be replaced.
 * SetCurrentTime installs a function that both current-time getters use until the returned handle
 * is disposed, which restores the system clock. The override lives on the instance, so setting it
 * on Default affects every caller of Default.
 */
using System;

namespace InstrumentManager.Core.Utilities
{
    public class TimeService
    {
        public static TimeService Default { get; } = new TimeService();

        public static DateTime UnixStartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static uint ToUnixTimeSeconds(DateTime date)
        {
            // Local times are converted to UTC first and Unspecified ones are treated as UTC; the
            // uint cast drops fractions, so 1.9 s after the epoch gives 1.
            return (uint)(((date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date) - UnixStartDate).TotalSeconds);
        }

        public static DateTime FromUnixTimeSeconds(uint date)
        {
            return UnixStartDate.AddSeconds(date);
        }

        private readonly CustomTime _customTime = new CustomTime();

        class CustomTime : IDisposable
        {
            public CustomTime WithCustom(Func<DateTimeOffset> getUtcDateFunc)
            {
                _getUtcDateFunc = getUtcDateFunc;
                return this;
            }

            public void Dispose()
            {
                _getUtcDateFunc = null;
            }

            public DateTime GetCurrentTime()
            {
                return _getUtcDateFunc?.Invoke().LocalDateTime ?? DateTime.Now;
            }

            public DateTime GetCurrentUtcTime()
            {
                return _getUtcDateFunc?.Invoke().UtcDateTime ?? DateTime.UtcNow;
            }

            private Func<DateTimeOffset> _getUtcDateFunc;
        }

        public IDisposable SetCurrentTime(Func<DateTimeOffset> getUtcDateFunc)
        {
            return _customTime.WithCustom(getUtcDateFunc);
        }

        public DateTime GetCurrentTime()
        {
            return _customTime.GetCurrentTime();
        }

        public DateTime GetCurrentUtcTime()
        {
            return _customTime.GetCurrentUtcTime();
        }
    }
}
