/*
 * Common base for watched files and folders that stores the path.
 */
using System.IO;

namespace InstrumentManager.Core.Utilities.FileWatchers
{
    public abstract class FileSystemNode
    {
        public string FullPath { get; set; }
        /// <summary>
        /// Recomputed on each read, so C:\a\b.txt gives b.txt.
        /// </summary>
        public string Name => Path.GetFileName(FullPath);

        public override string ToString()
        {
            return FullPath;

        }

        protected FileSystemNode(string fullPath)
        {
            FullPath = fullPath;
        }
    }
}
