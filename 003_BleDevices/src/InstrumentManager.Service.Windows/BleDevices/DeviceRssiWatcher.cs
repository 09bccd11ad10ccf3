/*
 * Keeps a moving average of signal strength for one device id. StartWatching creates a Windows
 * device watcher for association endpoints that requests the signal-strength property, and both
 * its Added and Updated events feed Process. Process ignores other devices, keeps the last ten
 * readings and refreshes SignalStrength. StopWatching clears the watcher so watching can start
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Enumeration;

namespace InstrumentManager.BleDevices
{
    public class DeviceRssiWatcher
    {
        internal const string BluetoothLeDeviceWatcherAqs = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
        private const string rssiKey = "System.Devices.Aep.SignalStrength";
        private readonly string _deviceId;
        private DeviceWatcher _watcher;
        private string[] _requestedProperties = new[] {rssiKey};
        /// <summary>
        /// Capacity is 11 because Process enqueues before trimming, so the queue briefly holds 11
        /// readings before dropping back to 10.
        /// </summary>
        private Queue<int> _signalStrengthQueue = new Queue<int>(11);
        /// <summary>
        /// Stays NaN until the first usable reading arrives.
        /// </summary>
        private double _signalStrength = double.NaN;

        public DeviceRssiWatcher(string bleDeviceId)
        {
            _deviceId = bleDeviceId;
        }

        public double SignalStrength => _signalStrength;
        public string DeviceId => _deviceId;


        public void StartWatching()
        {
            if (_watcher != null)
            { // can not star twice
                return;
            }
            _watcher =
                DeviceInformation.CreateWatcher(
                    BluetoothLeDeviceWatcherAqs,
                    _requestedProperties,
                    DeviceInformationKind.AssociationEndpoint);

            _watcher.Updated += WatcherOnUpdated;
            _watcher.Added += WatcherOnAdded;

            _watcher.Start();
        }

        public void StopWatching()
        {
            // Stop is called only in these two statuses. The reference is cleared in every case,
            // so a later StartWatching builds a new watcher.
            if (_watcher?.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
            {
                _watcher.Stop();
            }
            _watcher = null;
        }

        private void WatcherOnAdded(DeviceWatcher sender, DeviceInformation args)
        {
            Process(args.Id, args.Properties);
        }

        private void WatcherOnUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            Process(args.Id, args.Properties);
        }

        private void Process(string deviceId, IReadOnlyDictionary<string, object> properties)
        {
            // Ids are compared case-insensitively, and a null property set is ignored.
            if (properties == null ||
                !string.Equals(_deviceId, deviceId, StringComparison.OrdinalIgnoreCase))
            { //skip it, if not our devices
                return;
            }

            if (properties.TryGetValue(rssiKey, out var rssi) && rssi != null)
            {
                int rValue;
                // A boxed int is used directly; any other value is parsed from its string form,
                // and the reading is dropped if that fails.
                if (rssi is int rInt)
                {
                    rValue = rInt;
                }
                else if (!int.TryParse(rssi.ToString(), out rValue))
                    return;

                _signalStrengthQueue.Enqueue(rValue);
                // For example, readings -60 and -70 average to -65; an eleventh reading pushes out
                // the oldest, so the mean covers only the last ten.
                if (_signalStrengthQueue.Count > 10)
                {
                    _signalStrengthQueue.Dequeue();
                }
                _signalStrength = _signalStrengthQueue.Count == 0 ? double.NaN : _signalStrengthQueue.Average();
            }
        }

    }
}
