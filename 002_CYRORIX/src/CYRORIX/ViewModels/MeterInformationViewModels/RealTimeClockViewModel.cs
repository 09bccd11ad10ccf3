/*
 * Turns the meter's clock registers into a UTC date and a time zone. When the base class renews
 * its sources it calls UpdateMemberSources, which attaches to the value lists of the two records.
 * Both properties are then recomputed from scratch on every change of either list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// The meter's real-time clock: its current time (register RTC.CurrentTime, seconds since 1970 UTC) and its time zone
    /// (RTC.TimeZoneNormal, hours from UTC).
    /// </summary>
    public class RealTimeClockViewModel : ParametersCollectionBaseViewModel
    {
        private DateTime? _currentDate;
        private TimeZoneInfo _deviceTimeZoneInfo;
        private ObservableCollection<string> _currentTime;
        private ObservableCollection<string> _timeZone;

        public DateTime? CurrentDate
        {
            get => _currentDate;
            private set => Set(ref _currentDate, value);
        }

        public TimeZoneInfo DeviceTimeZoneInfo
        {
            get => _deviceTimeZoneInfo;
            private set => Set(ref _deviceTimeZoneInfo, value);
        }

        protected override void UpdateMemberSources()
        {
            // the values follow the meter's reads of the two records
            Watch(ref _currentTime, ModbusGroups.RTC.CurrentTime);
            Watch(ref _timeZone, ModbusGroups.RTC.TimeZoneNormal);
            // Recomputes at once, because the lists may already hold values and no change event
            // would follow.
            ValuesOnCollectionChanged(null, null);
        }

        private void ValuesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first value of the list counts; zero, negative or unparsable text leaves
            // the date null. Example: 86400 gives 2 January 1970, 00:00 UTC.
            CurrentDate = TryGetNumber(_currentTime, out var seconds) && seconds > 0
                ? DateTimeOffset.FromUnixTimeSeconds((long)seconds).UtcDateTime
                : null;

            // Hours beyond ±14 give null, the offset range a custom time zone accepts; the offset
            // is rounded to whole minutes, so 5.5 becomes +05:30.
            DeviceTimeZoneInfo = TryGetNumber(_timeZone, out var hours) && Math.Abs(hours) <= 14
                ? TimeZoneInfo.CreateCustomTimeZone("Device", TimeSpan.FromMinutes(Math.Round(hours * 60)), "Device", "Device")
                : null;
        }

        private void Watch(ref ObservableCollection<string> field, int modbusId)
        {
            var values = Source != null && Source.TryGetValue((ushort)modbusId, out var record) ? record?.ValueList : null;
            // Same list as before: return without touching the subscription, so the handler is
            // never attached twice.
            if (ReferenceEquals(field, values))
                return;
            if (field != null)
                field.CollectionChanged -= ValuesOnCollectionChanged;
            field = values;
            if (field != null)
                field.CollectionChanged += ValuesOnCollectionChanged;
        }

        private static bool TryGetNumber(ObservableCollection<string> values, out double value)
        {
            value = 0;
            return values?.Count > 0 && StringFormatter.TryParseNumeric(values[0], out value);
        }
    }
}
