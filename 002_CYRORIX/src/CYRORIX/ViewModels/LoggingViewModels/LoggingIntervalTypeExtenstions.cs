/*
 * Builds a list that pairs each LoggingIntervalType value with a display title. The static
 * constructor fills it once, before first use, in ascending underlying-value order as returned by
 * Enum.GetValues. Values the switch does not cover get a null title. Callers can bind to Titles,
 * use Key as the selected value and show Title.
 */
using System;
using System.Linq;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public static class LoggingIntervalTypeExtenstions
    {
        /// <summary>
        /// A key and title pair, kept as a struct so each list entry is copied by value.
        /// </summary>
        public struct LoggingIntervalTypeDescription
        {
            public LoggingIntervalType Key { get; set; }
            public string Title { get; set; }
        }

        /// <summary>
        /// Holds one entry per LoggingIntervalType value. The reference is readonly, but the list
        /// contents are not.
        /// </summary>
        public static readonly System.Collections.Generic.List<LoggingIntervalTypeDescription> Titles;

        static LoggingIntervalTypeExtenstions()
        {
            Titles = new System.Collections.Generic.List<LoggingIntervalTypeDescription>();
            // OfType converts the untyped array from Enum.GetValues into typed enum values.
            foreach (var key in Enum.GetValues(typeof(LoggingIntervalType)).OfType<LoggingIntervalType>())
            {
                string ret = null;
                switch (key)
                {
                    case LoggingIntervalType.S1:
                        ret = "1 second";
                        break;
                    case LoggingIntervalType.S2:
                        ret = "2 seconds";
                        break;
                    case LoggingIntervalType.S5:
                        ret = "5 seconds";
                        break;
                    case LoggingIntervalType.S10:
                        ret = "10 seconds";
                        break;
                    case LoggingIntervalType.S30:
                        ret = "30 seconds";
                        break;
                    case LoggingIntervalType.M1:
                        ret = "1 minute";
                        break;
                    case LoggingIntervalType.M2:
                        ret = "2 minutes";
                        break;
                    case LoggingIntervalType.M5:
                        ret = "5 minutes";
                        break;
                    case LoggingIntervalType.M10:
                        ret = "10 minutes";
                        break;
                }

                // The entry is added even when the switch left ret null, so the list count always
                // equals the number of enum values.
                Titles.Add(new LoggingIntervalTypeDescription() {Key = key, Title = ret});
            }
        }
    }
}
