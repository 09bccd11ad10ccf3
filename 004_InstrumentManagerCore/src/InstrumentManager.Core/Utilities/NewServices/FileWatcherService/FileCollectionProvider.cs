/*
 * Turns the entries of a DirectoryNode into items of T through a converter, enumerating the node
 * afresh on each GetAll call.
 */
using System.Collections.Generic;

namespace InstrumentManager.Core.Utilities.FileWatchers
{
    public class FileCollectionProvider<T> : ICollectionProvider<T>
    {
        private readonly DirectoryNode _watcher;
        private readonly IConverter<FileSystemNode, T> _converter;

        public FileCollectionProvider(DirectoryNode watcher, IConverter<FileSystemNode, T> converter)
        {
            _converter = converter;
            _watcher = watcher;
        }
        public IEnumerable<T> GetAll()
        {
            foreach (var file in _watcher)
            {
                T newItem = default(T);
                try
                {
                    // Entries the converter rejects, or whose conversion throws, are skipped
                    // silently, so one bad entry does not end the listing.
                    if (_converter.CanConvert(file))
                        newItem = _converter.Convert(file);
                    else
                        continue;
                }
                catch
                {
                    continue;
                }
                yield return newItem;
            }
        }
        public event System.Action OnCollectionChanged;
    }
}
