/*
 * Keeps a list of the CSV files in one directory as DeviceLogFile items and raises a Reset
 * CollectionChanged each time that list is rebuilt. Any watcher event, and each call to
 * StartWatch, causes a full rescan of the folder. The reload and the notification run on the UI
 * dispatcher. Changing LogsDirectory drops the current watcher and restarts watching on the new
 * path only if it was active before. Enumeration reads Logs directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public class DeviceLogFilesCollection : IEnumerable<DeviceLogFile>, INotifyCollectionChanged
    {
        public List<DeviceLogFile> Logs { get; } = new List<DeviceLogFile>();
        public string DeviceName { get; set; }

        #region File & Listener
        private FileSystemWatcher _fileWatcher;
        private string _directory;

        public string LogsDirectory
        {
            get => _directory;
            set
            {
                if (_directory == value)
                    return;

                // Records whether watching was active, so that a new directory resumes watching
                // only in that case. The old watcher is disabled and discarded, and StartWatch
                // builds a new one for the new path.
                bool isWatcher = _fileWatcher?.EnableRaisingEvents ?? false;
                StopWatch();
                _fileWatcher = null;
                _directory = value;
                if (isWatcher)
                    StartWatch();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void StartWatch()
        {
            try
            {
                // The folder is created first because FileSystemWatcher rejects a path that does
                // not exist.
                if (!Directory.Exists(LogsDirectory))
                    Directory.CreateDirectory(LogsDirectory);
                if (_fileWatcher == null)
                {
                    _fileWatcher = new FileSystemWatcher
                    {
                        Path = LogsDirectory,
                        Filter = "*.csv",
                        EnableRaisingEvents = true,
                        NotifyFilter = NotifyFilters.FileName
                    };
                    _fileWatcher.Changed += FileWatcherOnChanged;
                    _fileWatcher.Created += FileWatcherOnChanged;
                    _fileWatcher.Renamed += FileWatcherOnChanged;
                    _fileWatcher.Deleted += FileWatcherOnChanged;
                }
                // This applies to both a newly built watcher and a reused one that StopWatch
                // disabled.
                _fileWatcher.EnableRaisingEvents = LogsDirectory != null;
                _fileWatcher.Path = LogsDirectory;
                // Runs an initial scan so the list fills without waiting for a file event.
                FileWatcherOnChanged(null, null);
            }
            catch (Exception ex)
            {
                // Errors, such as a null or invalid directory, are only written to the console.
                Console.WriteLine(ex);
            }
        }

        public void StopWatch()
        {
            if (_fileWatcher != null)
                _fileWatcher.EnableRaisingEvents = false;
        }

        private void FileWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            try
            {
                var files = Directory.GetFiles(LogsDirectory, "*.csv", SearchOption.TopDirectoryOnly);
                // The file names are read on the calling thread, which is a watcher thread for
                // events. The snapshot is then handed to the UI dispatcher, so Logs is modified
                // and CollectionChanged is raised there.
                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, (() => ReloadLogs(files)));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private void ReloadLogs(IEnumerable<string> files)
        {
            Logs.Clear();
            Logs.AddRange(from file in files select new DeviceLogFile(file));
            // Reset is used because the whole list is replaced rather than compared item by item.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<DeviceLogFile> GetEnumerator()
        {
            return Logs.GetEnumerator();
        }
        #endregion
    }
}
