/*
 * Supplies design-time data for the device manager views. The catalog stub exposes three sample
 * devices, and every device, including the single-device stub, lists the same three sample log
 * names. Settings access and conversion to a device model throw NotImplementedException, so only
 * names and logs work. The change events are declared but never raised, so bound collections never
 * refresh after the first build.
 */
using System;
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.DeviceManagerConracts;
using InstrumentManager.UI.ViewModels.DeviceManagerViewModels;

namespace InstrumentManager.UI.ViewModels.DesignStubs
{
    public class DeviceCatalogViewModelDesignStub : DeviceCatalogViewModel
    {
        /// <summary>
        /// Builds the real catalog view model on top of the three sample devices.
        /// </summary>
        public DeviceCatalogViewModelDesignStub() : base(new TestDeviceCatalog())
        {
        }
    }
    
    public class DeviceViewModelDesignStub : DeviceViewModel
    {
        /// <summary>
        /// The nested TestDeviceCatalogItem below serves this stub's single sample device.
        /// </summary>
        public DeviceViewModelDesignStub() : base(new TestDeviceCatalogItem("Device1"))
        {
        }

        /// <summary>
        /// Keeps its logs in an array but otherwise behaves like the namespace-level
        /// TestDeviceCatalogItem.
        /// </summary>
        private class TestDeviceCatalogItem : IDeviceCatalogItem
        {
            private readonly IDeviceLog[] _logs;

            public string Name { get; }

            public TestDeviceCatalogItem(string name)
            {
                Name = name;
                _logs = TestDeviceLog.Samples;
            }

            public IEnumerable<IDeviceLog> GetLogs()
            {
                return _logs;
            }

            public event Action LogsChanged;

            public DeviceSettings GetSettings()
            {
                throw new NotImplementedException();
            }

            public void SaveSettings(DeviceSettings settings)
            {
                throw new NotImplementedException();
            }

            public Core.Models.IDeviceModel ToDeviceModel()
            {
                throw new NotImplementedException();
            }
        }
    }

    class TestDeviceCatalog : IDeviceCatalog
    {
        /// <summary>
        /// Created once per type, and GetDevices returns this same array on every call. Repeated
        /// reads therefore yield the same item references, which the collection view model matches
        /// to keep its existing view models.
        /// </summary>
        public static readonly IDeviceCatalogItem[] Samples =
        {
            new TestDeviceCatalogItem("Device1"),
            new TestDeviceCatalogItem("Device2"),
            new TestDeviceCatalogItem("Device3"),
        };

        public IEnumerable<IDeviceCatalogItem> GetDevices()
        {
            return Samples;
        }

        public event Action CatalogChanged;
    }

    class TestDeviceCatalogItem : IDeviceCatalogItem
    {
        private readonly IEnumerable<IDeviceLog> _logs;

        public string Name { get; }

        public TestDeviceCatalogItem(string name)
        {
            Name = name;
            // Every item shares the one static log array, so all devices show the same three logs.
            _logs = TestDeviceLog.Samples;
        }

        public IEnumerable<IDeviceLog> GetLogs()
        {
            return _logs;
        }

        public event Action LogsChanged;

        /// <summary>
        /// Throws, so any view that opens settings cannot use this stub.
        /// </summary>
        public DeviceSettings GetSettings()
        {
            throw new NotImplementedException();
        }

        public void SaveSettings(DeviceSettings settings)
        {
            throw new NotImplementedException();
        }

        public Core.Models.IDeviceModel ToDeviceModel()
        {
            throw new NotImplementedException();
        }
    }

    class TestDeviceLog : IDeviceLog
    {
        public static readonly IDeviceLog[] Samples =
        {
            new TestDeviceLog("test_log_1.csv"),
            new TestDeviceLog("test_log_2.csv"),
            new TestDeviceLog("test_log_3.csv"),
        };

        public TestDeviceLog(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
