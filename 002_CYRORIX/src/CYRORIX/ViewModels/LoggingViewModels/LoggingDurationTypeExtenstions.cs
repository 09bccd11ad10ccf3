/*
 * Builds a list that pairs each LoggingDurationType value with a display title. The static
 * constructor fills it once, before first use, in the order that Enum.GetValues returns the
 * values, which is ascending by underlying value. Any value the switch does not name gets a null
 * title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public static class LoggingDurationTypeExtenstions
    {
        /// <summary>
        /// A key and title pair, kept as a struct so each list entry is copied by value.
        /// </summary>
        public struct LoggingDurationTypeDescription{
            public LoggingDurationType Key { get; set; }
            public string Title { get; set; }
        }
        /// <summary>
        /// Holds one entry per enum value. The field is readonly, but the list itself can still be
        /// changed by callers.
        /// </summary>
        public static readonly List<LoggingDurationTypeDescription> Titles;
        static LoggingDurationTypeExtenstions()
        {
            Titles = new List<LoggingDurationTypeDescription>();
            foreach (var key in Enum.GetValues(typeof(LoggingDurationType)).OfType<LoggingDurationType>())
            {
                string ret = null;
                switch (key)
                {
                    case LoggingDurationType.Unlimited:
                        ret = "Until disk full";
                        break;
                    case LoggingDurationType.M30:
                        ret = "30 minuts";
                        break;
                    case LoggingDurationType.H1:
                        ret = "1 hour";
                        break;
                    case LoggingDurationType.H2:
                        ret = "2 hours";
                        break;
                    case LoggingDurationType.H6:
                        ret = "6 hours";
                        break;
                    case LoggingDurationType.H24:
                        ret = "24 hours";
                        break;
                }

                // The entry is added even when no case matched, so every enum value appears in the
                // list, possibly with a null Title.
                Titles.Add(new LoggingDurationTypeDescription(){Key = key, Title = ret});
            }
        }
    }
}
