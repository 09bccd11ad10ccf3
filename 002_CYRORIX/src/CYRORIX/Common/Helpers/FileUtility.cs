using System.IO;
using System.IO.Compression;

namespace CYRORIX.Common.Helpers
{
    /// <summary>
    /// Zip archives of device folders (export, import and the backup made before a device is deleted)
    /// </summary>
    public static class FileUtility
    {
        /// <summary>Writes the files and folders under <paramref name="folder"/> into a new zip file (an existing one is replaced).</summary>
        public static void CompressFolder(string zipFileName, string folder)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(zipFileName));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            if (File.Exists(zipFileName))
                File.Delete(zipFileName);
            ZipFile.CreateFromDirectory(folder, zipFileName, CompressionLevel.Optimal, false);
        }

        /// <summary>Extracts a zip archive into <paramref name="folder"/>, replacing files of the same name.</summary>
        public static void UnpackZipFile(Stream zipStream, string folder)
        {
            Directory.CreateDirectory(folder);
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
            {
                archive.ExtractToDirectory(folder, true);
            }
        }
    }
}
