namespace InstrumentManager.Core.Utilities.FileWatchers
{
    /// <summary>
    /// Shared by a DirectoryNode and every child node it creates, so one instance governs the whole
    /// tree.
    /// </summary>
    public class FileWatchSettings
    {
        /// <summary>
        /// If true - will watch changes on subdirectories inside a current directory
        /// </summary>
        public bool IncludeSubdirectories { get; set; }

        /// <summary>
        /// If not null - will watch only and return only files satisfied the wildcard.
        /// </summary>
        public string Filter { get; set; }
    }
}
