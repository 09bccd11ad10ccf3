/*
 * Keeps a cached list of items built from locations on disk and refreshes it lazily. The watcher
 * marks the cache stale on file system events, and the next GetCollection rebuilds it. Subclasses
 * supply the locations, how to build an item, how to read an item's path, and what to do when the
 * watcher fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InstrumentManager.Core.Models.DeviceManagerModels
{
    internal abstract class FileSystemCatalogBase<TItem> : IDisposable where TItem : class 
    {
        private List<TItem> _devices = new List<TItem>();
        private readonly FileCalatlogWatcher<TItem> _watcher;

        protected abstract string GetItemPath(TItem item);

        protected abstract TItem CreateItem(string location);

        protected abstract string[] GetItemLocations();

        protected abstract void CollectionChangedHandler();

        protected FileSystemCatalogBase(string path, NotifyFilters filters)
        {
            Path = path;
            _watcher  = new FileCalatlogWatcher<TItem>(path, this.CollectionChangedHandler);
            // Watching starts in the constructor, so the path must already exist when the catalog
            // is built.
            _watcher.StartWatching(filters);
        }

        public string Path { get; }

        protected IEnumerable<TItem> GetCollection()
        {
            // Double-checked: the outer test skips locking while nothing changed, and the inner
            // test stops two callers from rebuilding one after the other.
            if (_watcher.IsChanged)
            {
                lock (_watcher)
                {
                    //Nobody should change the collection for this time.
                    if (_watcher.IsChanged)
                    {
                        // Reset comes before the rebuild, so an event during the rebuild marks the
                        // cache stale again instead of being lost.
                        _watcher.Reset();
                        UpdateCollection(ref _devices);
                    }
                }
            }

            return _devices;
        }

        /// <summary>
        /// Keeps existing item instances whose path is still found, matched ignoring case, and
        /// creates items only for new paths. Example: with cache [A, B] and disk [A, C], C is new,
        /// so the list becomes [A, C] with the same A. With disk [A] alone, the count differs,
        /// giving [A]. If nothing was added or removed, the old list stays.
        /// </summary>
        private void UpdateCollection(ref List<TItem> currentCollection)
        {
            var folders = GetItemLocations();
            var newCollection = new List<TItem>();
            var isChanged = false;
            foreach (var folder in folders)
            {
                var current = currentCollection.FirstOrDefault(x => string.Equals(GetItemPath(x), folder, StringComparison.OrdinalIgnoreCase));
                isChanged = isChanged || current == null;
                newCollection.Add(current ?? CreateItem(folder));
            }

            isChanged = isChanged || newCollection.Count != currentCollection.Count;
            if(isChanged)
            {
                currentCollection = newCollection;
            }
        }

        public void Dispose()
        {
            _watcher?.Dispose();
        }
    }
}
