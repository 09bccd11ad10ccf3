/*
 * Represents one device folder. Its logs are the .csv files in the folder's log subfolder, and its
 * connection settings are an XML file in the configurations subfolder. GetSettings and
 * SaveSettings read and write that XML. ToDeviceModel builds a meter model that talks Modbus RTU
 * with those settings. The folder is watched for file-name changes, which raise LogsChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using InstrumentManager.Core.Contracts.DeviceManagerConracts;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.IO.Modbus.ModbusAdapters;
using InstrumentManager.Core.Logging;

namespace InstrumentManager.Core.Models.DeviceManagerModels
{
    internal class DirectoryDeviceCatalogItem : FileSystemCatalogBase<FileLog>, IDeviceCatalogItem
    {
        public DirectoryDeviceCatalogItem(string location)
            : base(location, NotifyFilters.FileName)
        {
        }

        public event Action LogsChanged;

        public string Name => System.IO.Path.GetFileName(Path); //Folder name

        public IEnumerable<IDeviceLog> GetLogs()
        {
            return GetCollection();
        }

        /// <summary>
        /// Opens the settings file on every call; a missing folder or file throws from
        /// File.OpenRead.
        /// </summary>
        public DeviceSettings GetSettings()
        {
            using (var str = File.OpenRead(System.IO.Path.Combine(
                this.Path,
                NamingConventions.Device.ConfigurationsFolder,
                NamingConventions.Device.ConnectionInformationXml)))
            {
                return DeviceSettings.LoadFrom(XElement.Load(str));
            }
        }

        /// <summary>
        /// File.Create replaces an existing settings file; the configurations folder must already
        /// exist.
        /// </summary>
        public void SaveSettings(DeviceSettings settings)
        {
            var path = System.IO.Path.Combine(
                this.Path,
                NamingConventions.Device.ConfigurationsFolder,
                NamingConventions.Device.ConnectionInformationXml);

            var el = new XElement("Settings");
            settings.SaveTo(el);
            using (var file = File.Create(path))
            using (var xmlWriter = XmlWriter.Create(file, new XmlWriterSettings
            {
                Indent = true,
            }))
            {
                el.WriteTo(xmlWriter);
            }
        }

        public IDeviceModel ToDeviceModel()
        {
            // Reloads settings from disk. The timeout is taken as milliseconds, and the RTU
            // adapter is wrapped in a ConcurrentMeterConnection.
            var modbus = GetSettings().Mobdus;
            var settings = new ModbusConnectionSettings("rtu", TimeSpan.FromMilliseconds(modbus.Timeout), modbus.SlaveId,
                modbus.ComPort, modbus.BaudRate, parity: modbus.Parity, stopBits: modbus.StopBits);
            var connection = new ConcurrentMeterConnection(new RtuModbusConnectionAdapter(settings));
            return new MeterModel(new MeterStateContainer(), connection, new ModbusMeterSerializer(), MeterLoggerManager.Factory)
            {
                Name = Name
            };
        }

        protected override string GetItemPath(FileLog item)
        {
            return item.Path;
        }

        protected override FileLog CreateItem(string location)
        {
            return new FileLog(location);
        }

        protected override string[] GetItemLocations()
        {
            // Only top-level .csv files in the log subfolder are listed.
            return Directory.GetFiles(System.IO.Path.Combine(Path, NamingConventions.Device.LogFolder), "*.csv", SearchOption.TopDirectoryOnly);
        }

        protected override void CollectionChangedHandler()
        {
            LogsChanged?.Invoke();
        }

        /// <summary>
        /// Shows the folder name for this item.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
