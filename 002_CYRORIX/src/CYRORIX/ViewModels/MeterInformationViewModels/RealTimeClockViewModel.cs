using System;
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
            CurrentDate = TryGetNumber(ModbusGroups.RTC.CurrentTime, out var seconds) && seconds > 0
                ? DateTimeOffset.FromUnixTimeSeconds((long)seconds).UtcDateTime
                : (DateTime?)null;

            DeviceTimeZoneInfo = TryGetNumber(ModbusGroups.RTC.TimeZoneNormal, out var hours) && Math.Abs(hours) <= 14
                ? TimeZoneInfo.CreateCustomTimeZone("Device", TimeSpan.FromMinutes(Math.Round(hours * 60)), "Device", "Device")
                : null;
        }

        private bool TryGetNumber(int modbusId, out double value)
        {
            value = 0;
            var source = Source;
            return source != null
                   && source.TryGetValue((ushort)modbusId, out var record)
                   && record?.ValueList.Count > 0
                   && StringFormatter.TryParseNumeric(record.ValueList[0], out value);
        }
    }
}
