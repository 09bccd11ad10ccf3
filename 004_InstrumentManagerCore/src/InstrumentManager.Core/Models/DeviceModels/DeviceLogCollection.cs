/*
 * Plain data holders for a device name and the names of its logs.
 */
using System.Collections.Generic;

namespace InstrumentManager.Core.Models.DeviceModels
{
    public abstract class DeviceLogCollectionInfo
    {
        public string DeviceName { get; set; }

        public List<DeviceLogInfo> Logs { get; set; }
    }
    public class DeviceLogInfo
    {
        public string Name { get; set; }
    }
}
