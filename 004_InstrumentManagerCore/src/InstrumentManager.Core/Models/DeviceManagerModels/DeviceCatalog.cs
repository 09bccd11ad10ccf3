/*
 * Builds device catalogs from a folder path. The factory always returns a DirectoryCatalog, which
 * lists each top-level subfolder as a device item. Its watcher is set to directory-name changes
 * and raises CatalogChanged on create, rename or delete events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InstrumentManager.Core.Contracts.DeviceManagerConracts;

namespace InstrumentManager.Core.Models.DeviceManagerModels
{
    public class DeviceCatalogFactory
    {
        public IDeviceCatalog Create(string location)
        {
            return new DirectoryCatalog(location);
        }
    }

    internal class DirectoryCatalog : FileSystemCatalogBase<DirectoryDeviceCatalogItem>, IDeviceCatalog
    {
        public DirectoryCatalog(string location)
            :base(location, NotifyFilters.DirectoryName)
        {
        }

        public IEnumerable<IDeviceCatalogItem> GetDevices()
        {
            return this.GetCollection();
        }
        public event Action CatalogChanged;

        protected override string GetItemPath(DirectoryDeviceCatalogItem item)
        {
            return item.Path;
        }

        protected override DirectoryDeviceCatalogItem CreateItem(string location)
        {
            return new DirectoryDeviceCatalogItem(location);
        }

        protected override string[] GetItemLocations()
        {
            // Only direct subfolders are listed; nested folders do not become devices.
            return Directory.GetDirectories(Path, "*", SearchOption.TopDirectoryOnly);
        }

        protected override void CollectionChangedHandler()
        {
            CatalogChanged?.Invoke();
        }
    }
}
