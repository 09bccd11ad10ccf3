/*
 * Keeps a watched folder as a tree of nodes that is refreshed only when enumerated: each pass
 * re-reads the disk and reuses existing child nodes whose paths match ignoring case. Subscribing
 * to CollectionChanged starts a FileSystemWatcher for the folder. Each event is routed to the
 * known node whose path equals the event's parent folder, and that node raises its own
 * CollectionChanged through the dispatcher captured at the first subscription. Subdirectories
 * become known only once an enumeration has found them. Disposing stops the watcher, drops
 * handlers and disposes every known child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace InstrumentManager.Core.Utilities.FileWatchers
{
    public class DirectoryNode : FileSystemNode, IEnumerable<FileSystemNode>, IDisposable
    {
        private readonly FileWatchSettings _settings;
        private readonly FileSystemWatcher _fileWatcher;

        /// <summary>
        /// Static, so the first subscription on any node fixes the dispatcher used for every later
        /// raise.
        /// </summary>
        private static Dispatcher _uiDispatcher;

        public DirectoryNode(string fullPath, FileWatchSettings settings) : base(fullPath)
        {
            _settings = settings;
            // Created disabled and without a path, which StartWatch supplies; only name changes
            // are observed, not content writes.
            _fileWatcher = new FileSystemWatcher
            {
                Filter = _settings?.Filter,
                EnableRaisingEvents = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
                IncludeSubdirectories = _settings?.IncludeSubdirectories == true
            };
            _fileWatcher.Changed += FileWatcherOnChanged;
            _fileWatcher.Created += FileWatcherOnChanged;
            _fileWatcher.Renamed += FileWatcherOnChanged;
            _fileWatcher.Deleted += FileWatcherOnChanged;

            _fileWatcher.Renamed += FileWatcherOnChanged;
        }

        private readonly List<DirectoryNode> _directories = new List<DirectoryNode>();
        private readonly List<FileNode> _files = new List<FileNode>();

        public IEnumerator<FileSystemNode> GetEnumerator()
        {
            // A missing folder yields nothing and keeps the cached lists.
            if (!Directory.Exists(FullPath)) yield break;

            if (_settings.IncludeSubdirectories)
            {
                var directoryPaths = Directory.GetDirectories(FullPath);
                // Snapshot of earlier children, so a reappearing path keeps its node, watcher and
                // subscribers.
                var temp = _directories.ToArray();
                _directories.Clear(); 
                foreach (var directory in directoryPaths)
                {
                    var node = temp.FirstOrDefault(x => string.Equals(x.FullPath, directory, StringComparison.OrdinalIgnoreCase))
                               ?? new DirectoryNode(directory, _settings);
                    _directories.Add(node);
                    yield return node;
                }
                
                // Unmatched earlier nodes belong to removed folders and are disposed; this runs
                // only if the enumeration reaches this point.
                var disposeUnreachableDirectories = temp.Except(_directories);
                foreach (var directoryNode in disposeUnreachableDirectories)
                {
                    directoryNode.Dispose();
                }
            }

            // A null filter lists every file; otherwise only names matching the wildcard are
            // listed, e.g. *.xml.
            var filePaths = _settings?.Filter == null ? Directory.GetFiles(FullPath) : Directory.GetFiles(FullPath, _settings?.Filter);

            // Delete unavailable files.
            foreach (var fileNode in _files.Where(d => !filePaths.Contains(d.FullPath, StringComparer.OrdinalIgnoreCase)).ToArray())
            {
                _files.Remove(fileNode);
            }

            // Rebuilt in disk order, reusing matched nodes and creating a FileNode for each new
            // path.
            var knownFiles = _files.ToArray();
            _files.Clear();
            foreach (var file in filePaths)
            {
                var node = knownFiles.FirstOrDefault(x => string.Equals(x.FullPath, file, StringComparison.OrdinalIgnoreCase))
                           ?? new FileNode(file);
                _files.Add(node);
                yield return node;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private event Action<DirectoryNode> CollectionChangedEvent;

        /// <summary>
        /// Adding a handler enables the watcher; removing the last one disables it.
        /// </summary>
        public event Action<DirectoryNode> CollectionChanged
        {
            add
            {
                if (_uiDispatcher == null)
                    _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                CollectionChangedEvent += value;
                StartWatch();
            }

            remove
            {
                CollectionChangedEvent -= value;
                if (CollectionChangedEvent == null) 
                    StopWatch();
            }
        }

        /// <summary>
        /// Queued at Render priority on the captured dispatcher, so handlers run on its thread
        /// rather than the watcher's.
        /// </summary>
        public void RaiseCollectionChanged()
        {
                (_uiDispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher)
                    .BeginInvoke(DispatcherPriority.Render, new Action(() =>
                        {
                            CollectionChangedEvent?.Invoke(this);
                        }));
        }

        /// <summary>
        /// Skips silently if the folder does not exist yet; errors are written to the console, not
        /// thrown.
        /// </summary>
        private void StartWatch()
        {
            try
            {
                if (!Directory.Exists(FullPath)) return;
                if (_fileWatcher != null)
                {
                    _fileWatcher.Path = FullPath;
                    _fileWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void StopWatch()
        {
            if (_fileWatcher != null) 
                _fileWatcher.EnableRaisingEvents = false;
        }

        private void FileWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            // The parent folder chooses the target: a change to Root\Sub\a.txt notifies the node
            // for Root\Sub.
            var fullPath = Path.GetDirectoryName(args.FullPath);
            FindByFullPath(fullPath)?.RaiseCollectionChanged();
        }

        private DirectoryNode FindByFullPath(string fullPath)
        {
            // A case-sensitive prefix test comes first, then recursion into known subdirectories;
            // an unmatched path returns null and the event is dropped.
            if (!fullPath.StartsWith(FullPath)) return null;
            if (FullPath != fullPath)
                return _directories
                    .Select(directory => directory.FindByFullPath(fullPath))
                    .FirstOrDefault(d => d != null);
            return this;
        }

        /// <summary>
        /// Clears handlers directly, bypassing the remove accessor, then disposes children
        /// recursively.
        /// </summary>
        public void Dispose()
        {
            _fileWatcher?.Dispose();
            CollectionChangedEvent = null;
            foreach (var d in _directories)
            {
                d.Dispose();
            }
        }

        public bool ContainsFile(string name, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {   
            // Checks only the list cached by the last enumeration; a bare name is matched directly
            // or resolved against the working directory.
            return _files.Any(x => string.Equals(name, x.Name, comparison) || string.Equals(Path.GetFullPath(x.FullPath), Path.GetFullPath(name), comparison));
        }

        public bool ContainsDirectory(string name, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            return _directories.Any(x => string.Equals(name, x.Name, comparison) || string.Equals(Path.GetFullPath(x.FullPath), Path.GetFullPath(name), comparison));
        }
    }
}
