/*
 * Watches a folder and turns bursts of create, rename and delete events into one delayed callback.
 * Two version counters track staleness. An event bumps _actualVersion and schedules the handler
 * after EventDelay. Further events are ignored until Reset brings _currentVersion level again. A
 * consumer checks IsChanged, calls Reset, then reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace InstrumentManager.Core.Models.DeviceManagerModels
{
    internal class FileCalatlogWatcher<T> : IDisposable
    {
        private FileSystemWatcher _fileWatcher;
        /// <summary>
        /// Starts one ahead of _currentVersion, so IsChanged is true before any event and the first
        /// read forces a load.
        /// </summary>
        private volatile int _actualVersion = 1;
        private volatile int _currentVersion;
        private readonly Action _collectionChangedHandler;
        private List<T> _items = new List<T>();

        private string Path { get; }

        private int EventDelay { get; set; } = 500;

        public FileCalatlogWatcher(string path, Action collectionChangedHandler)
        {
            Path = path;
            _collectionChangedHandler = collectionChangedHandler;
        }

        public bool IsChanged => _currentVersion != _actualVersion;

        public void Reset()
        {
            _currentVersion = _actualVersion;
        }

        /// <summary>
        /// A second call while a watcher exists keeps that watcher and its original filters.
        /// </summary>
        public void StartWatching(NotifyFilters notifyFilters, bool includeSubdirectories = false)
        {
            if (_fileWatcher == null)
            {
                _fileWatcher = new FileSystemWatcher
                {
                    Path = Path,
                    EnableRaisingEvents = true,
                    IncludeSubdirectories = includeSubdirectories,
                    NotifyFilter = notifyFilters,
                };

                _fileWatcher.Created += FileWatcherOnChanged;
                _fileWatcher.Renamed += FileWatcherOnChanged;
                _fileWatcher.Deleted += FileWatcherOnChanged;
            }
        }

        /// <summary>
        /// After this no further events arrive, and StartWatching can create a new watcher.
        /// </summary>
        public void StopWatching()
        {
            _fileWatcher?.Dispose();
            _fileWatcher = null;
        }

        private void FileWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            // Already marked stale; the pending reload will pick this change up, so no new
            // callback is scheduled.
            if (this._currentVersion != _actualVersion)
            {
                return;
            }
            // The callback runs on a thread-pool continuation about EventDelay (500 ms) later, not
            // on the watcher's event thread.
            _actualVersion++;
            //Wait for right time and make changes.
            Task.Delay(EventDelay).ContinueWith(t => { OnCollectionChanged(); });
        }

        private void OnCollectionChanged()
        {
            _collectionChangedHandler?.Invoke();
        }

        public void Dispose()
        {
            StopWatching();
        }
    }
}
