/*
 * Leaf node for a single file, holding only the inherited path.
 */
namespace InstrumentManager.Core.Utilities.FileWatchers
{
    public class FileNode : FileSystemNode
    {
        public FileNode(string fullPath) : base(fullPath)
        {
        }
    }
}
