/*
 * Holds the general application settings that PreferencesModel persists as XML: site information,
 * serial port settings, display options, and limits for real-time logs and BLE RSSI watching.
 * Setting MaxHoursOfRealTimeLogs also rewrites the static AvailablePeriods list and MaxPeriod.
 * Because they are static, those two are shared by every instance and are not written to XML.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Xml.Serialization;
using InstrumentManager.Core.Dto;

namespace InstrumentManager.Core.Models.PreferencesModels
{
    [Serializable]
    public class GeneralPreferencesModel
    {
        private int _maxHoursOfRealTimeLogs = 1;

        private bool _watchBleRssi;

        private int _maxHoursOfBleRssiWatching = 1;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the model when loading.
        /// </summary>
        public GeneralPreferencesModel()
        {
        }

        /// <summary>
        /// Not persisted. It is cleared whenever watching is switched or its duration changes, so a
        /// new watch period starts from scratch.
        /// </summary>
        [XmlIgnore]
        public DateTime? BleRssiWatchStartTime { get; set; }

        public SiteInformation SiteInformation { get; set; } = new SiteInformation();

        public ComPort ComSettings { get; set; } = new ComPort();

        public int MaxHoursOfRealTimeLogs
        {
            get => _maxHoursOfRealTimeLogs;
            set
            {
                // Zero or negative input is replaced by 3 hours, and the stored value, not the raw
                // input, is what rebuilds AvailablePeriods.
                _maxHoursOfRealTimeLogs = value <= 0 ? 3 : value;

                ResetAvailablePeriods(_maxHoursOfRealTimeLogs);
                MaxPeriod = TimeSpan.FromHours(value);
            }
        }

        public bool WatchBleRssi
        {
            get => _watchBleRssi;
            set
            {
                _watchBleRssi = value;
                BleRssiWatchStartTime = null;
            }
        }

        public int MaxHoursOfBleRssiWatching
        {
            get => _maxHoursOfBleRssiWatching;
            set
            {
                _maxHoursOfBleRssiWatching = value <= 0 ? 3 : value;
                BleRssiWatchStartTime = null;
            }
        }

        public int DeviceDisplayDateTime { get; set; }

        public bool UseDeviceListView { get; set; }

        /// <summary>
        /// Static, so XmlSerializer skips it. It is set from MaxHoursOfRealTimeLogs and
        /// PreferencesModel.Save rather than loaded.
        /// </summary>
        public static TimeSpan MaxPeriod { get; set; } = TimeSpan.FromHours(1);

        public static ObservableCollection<TimeSpan> AvailablePeriods { get; } = new ObservableCollection<TimeSpan>
                                                                           {
                                                                               new TimeSpan(0, 1, 0),
                                                                               new TimeSpan(0, 2, 0),
                                                                               new TimeSpan(0, 5, 0),
                                                                               new TimeSpan(0, 10, 0),
                                                                               new TimeSpan(0, 15, 0),
                                                                               new TimeSpan(0, 30, 0),
                                                                               new TimeSpan(1, 0, 0),
                                                                               new TimeSpan(6, 0, 0),
                                                                               new TimeSpan(24, 0, 0)
                                                                           };

        /// <summary>
        /// Removes trailing entries of one hour or more while keeping at least one entry. It then
        /// appends 1 h when maxhours exceeds 1, 6 h when it exceeds 6, and finally maxhours itself,
        /// capped at 24 h. E.g. maxhours 3 keeps the six sub-hour entries and adds 1 h and 3 h,
        /// maxhours 1 adds only 1 h, and maxhours 30 adds 1 h, 6 h and 24 h.
        /// </summary>
        public static void ResetAvailablePeriods(int maxhours)
        {
            while (AvailablePeriods.Count > 1)
            {
                var lastIndex = AvailablePeriods.Count - 1;
                if (AvailablePeriods[lastIndex].TotalHours < 1.0)
                    break;
                AvailablePeriods.RemoveAt(lastIndex);
            }

            if (maxhours > 1)
                AvailablePeriods.Add(new TimeSpan(1, 0, 0));

            if (maxhours > 6)
                AvailablePeriods.Add(new TimeSpan(6, 0, 0));

            AvailablePeriods.Add(maxhours >= 24 ? new TimeSpan(24, 0, 0) : new TimeSpan(maxhours, 0, 0));
        }

        /// <summary>
        /// Serial port settings. Parity is not initialised, so it starts at the enum's zero value,
        /// Parity.None.
        /// </summary>
        [Serializable]
        public class ComPort
        {
            public Parity Parity { get; set; }

            public int BaudRate { get; set; } = 115200;

            public StopBits StopBit { get; set; } = StopBits.One;

            public int Timeout { get; set; } = 1000;

            public int DeviceId { get; set; } = 1;
        }
    }
}
