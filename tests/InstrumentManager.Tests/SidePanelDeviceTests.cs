using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using CYRORIX.Common.Helpers;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.SidePanelViewModels;
using Xunit;

namespace InstrumentManager.Tests
{
    /// <summary>
    /// The side panel's device files: export, import and the backup before a delete (as ExportDeviceDialogViewModel,
    /// SidePanelViewModel.ImportMeter and DeviceDeletionViewModel do them).
    /// Those view models read Config (which holds WPF colours), directly or through SelrevoFileManager, so the tests
    /// take their path from the folder copy and the zip on.
    /// </summary>
    public class SidePanelDeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder under the
        /// temp path and Dispose removes only that one.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "side-panel-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws when the folder is missing, and a test can fail before
            // anything was created.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        // A device folder as the device manager lays it out, with the connection file DeviceInfoViewModel.Save writes
        private string CreateDevice(string name, InstrumentConnectionSettingsViewModel settings)
        {
            var root = Path.Combine(_root, "Devices", name);
            var configurations = Path.Combine(root, "Configurations");
            Directory.CreateDirectory(configurations);
            Directory.CreateDirectory(Path.Combine(root, "Logfiles"));
            Directory.CreateDirectory(Path.Combine(root, "ParameterFiles", "old"));
            // Written with the same XmlSerializer the import check reads it back with, so the
            // round trip goes through the real file format.
            using (var fs = File.Create(Path.Combine(configurations, "Connection Information.xml")))
                new XmlSerializer(typeof(InstrumentConnectionSettingsViewModel)).Serialize(fs, settings);
            File.WriteAllText(Path.Combine(root, "Logfiles", "log.csv"), "time;VoS\n1;343.5\n");
            File.WriteAllText(Path.Combine(root, "ParameterFiles", "old", "PARAMS_UIM_1_20240101_1200.xml"), "<ParameterContainer Version=\"2.4.0\" />");
            return root;
        }

        /// <summary>
        /// Paths are relative to the device root and sorted on both sides, so two trees compare
        /// regardless of the order the file system lists them.
        /// </summary>
        private static string[] Files(string root) =>
            Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(x => Path.GetRelativePath(root, x)).OrderBy(x => x).ToArray();

        [Fact]
        public void ExportedDeviceImportsAsTheSameDevice()
        {
            var settings = new InstrumentConnectionSettingsViewModel { Type = "tcp", TcpHost = "127.0.0.1", TcpPort = 1502, DeviceId = 3 };
            var device = CreateDevice("Device1", settings);

            // export: the chosen folders into a content folder, zipped
            var content = Path.Combine(_root, "export", "content");
            Directory.CreateDirectory(content);
            // The equality check below only holds if each folder lands in content under its own
            // name (Configurations, Logfiles, ParameterFiles).
            foreach (var folder in new[] { "Configurations", "Logfiles", "ParameterFiles" })
                ExportDeviceDialogViewModel.CopyFilesRecursively(Path.Combine(device, folder), content);
            var zip = Path.Combine(_root, "export", "export.zip");
            FileUtility.CompressFolder(zip, content);

            // import: unpacked into the root of a new device
            var imported = Path.Combine(_root, "Devices", "Device2");
            using (var stream = File.OpenRead(zip))
                FileUtility.UnpackZipFile(stream, imported);

            // First the same set of relative paths, then byte-for-byte the same contents.
            Assert.Equal(Files(device), Files(imported));
            foreach (var file in Files(device))
                Assert.Equal(File.ReadAllBytes(Path.Combine(device, file)), File.ReadAllBytes(Path.Combine(imported, file)));

            using var fs = File.OpenRead(Path.Combine(imported, "Configurations", "Connection Information.xml"));
            var read = (InstrumentConnectionSettingsViewModel)new XmlSerializer(typeof(InstrumentConnectionSettingsViewModel)).Deserialize(fs);
            Assert.True(read.IsTcpConnection);
            // The port is compared as short, since the tuple's element types must match; 1502
            // fits.
            Assert.Equal(("127.0.0.1", (short)1502, 3), (read.TcpHost, read.TcpPort, read.DeviceId));
        }

        [Fact]
        public void BackupBeforeDeleteLeavesAZipOfTheWholeDevice()
        {
            var device = CreateDevice("Device1", new InstrumentConnectionSettingsViewModel());
            var backup = Path.Combine(_root, "DevicesBackup", "Device1_20240101_1200.zip");
            // the save dialog may pick a zip that is already there: it is replaced
            Directory.CreateDirectory(Path.GetDirectoryName(backup));
            // A file that is not a zip sits at the target, so CompressFolder must replace it
            // rather than fail or add to it.
            File.WriteAllText(backup, "not a zip");

            FileUtility.CompressFolder(backup, device);
            var files = Files(device);
            // The device is gone before the archive is read, so only the zip can satisfy the
            // check.
            Directory.Delete(device, true);

            using var archive = ZipFile.OpenRead(backup);
            // Zero-length entries are dropped to skip folder entries. Zip names use '/', turned
            // into this system's separator to match Files().
            Assert.Equal(files, archive.Entries.Where(x => x.Length > 0).Select(x => x.FullName.Replace('/', Path.DirectorySeparatorChar)).OrderBy(x => x).ToArray());
        }
    }
}
