using System;
using System.IO;
using System.Linq;
using System.Threading;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Localization;

namespace InstrumentManager.Core.Utilities
{
    /// <summary>
    /// Builds every storage path under Root, with one DeviceManager per device folder under
    /// DevicesRoot.
    /// </summary>
    public class SelrevoFileManager
    {
        public static string DefaultDocumentFolder;
        public string DocumentFolder;
        private static Lazy<SelrevoFileManager> _default;

        static SelrevoFileManager()
        {
            // With PublicationOnly, concurrent first calls may each build a manager and create
            // folders, but only one instance is published.
            _default = new Lazy<SelrevoFileManager>(() => new SelrevoFileManager(), LazyThreadSafetyMode.PublicationOnly);
            // The Lazy factory runs later, on the first Default access, so it sees this value.
            DefaultDocumentFolder = Config.Singlton.DocumentFolder;
        }

        public static string DefaultRoot => GetDefaultRoot(DefaultDocumentFolder);

        public static string GetDefaultRoot(string docFolder)
        {
            // Relative to the user's Personal folder; a rooted docFolder replaces that base, as
            // Path.Combine does.
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), docFolder);
            if (!Directory.Exists(root))
            {
                try
                {
                    // A failure to create the folder is ignored; the path is returned either way,
                    // so callers must cope with a missing folder.
                    Directory.CreateDirectory(root);
                }
                catch (Exception){}
            }
            return root;
        }

        public static SelrevoFileManager Default => _default.Value;

        /// <summary> Storage root folder. </summary>
        public string Root { get; set; }

        public string UserPreferencesFilename => Path.Combine(Root, "preferences.xml");
        public string DevicesRoot => Path.Combine(Root, "Devices");

        public string GetDeviceRoot(string deviceName)
        {
            // A null name maps to the default manager's root, not this instance's root.
            return deviceName == null ? Default.Root : Path.Combine(DevicesRoot, deviceName);
        }

        public DeviceManager[] GetDevices()
        {
            var folder = DevicesRoot;
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            // Each subfolder name becomes a device, and constructing a DeviceManager creates any
            // of its missing subfolders.
            return Directory.GetDirectories(folder).Select(folder1 => new DeviceManager(this, Path.GetFileName(folder1))).ToArray();
        }

        public string Backup => Path.Combine(Root, "Backup");
        public string DevicesBackup => Path.Combine(Root, "DevicesBackup");
        public string ChartSettingsFile => Path.Combine(Root, "ChartSettings.xml");

        public DeviceManager Device(string deviceName, bool createIfNotExists = true)
        {
            return new DeviceManager(this, deviceName, createIfNotExists);
        }

        private SelrevoFileManager()
            : this(DefaultDocumentFolder)
        {
        }

        public SelrevoFileManager(string documentFolder)
        {
            try
            {
                DocumentFolder = documentFolder;
                // Any failure is only logged; the instance is still created, possibly with Root
                // unset or some folders missing.
                Root = GetDefaultRoot(documentFolder);
                // Create folders if not exists.
                Directory.CreateDirectory(Root);
                Directory.CreateDirectory(DevicesRoot);
                Directory.CreateDirectory(Backup);
                Directory.CreateDirectory(DevicesBackup);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public string GenerateDeviceName()
        {
            try
            {
                // Takes the highest number after "Device" and adds one. For example, Device1,
                // Device3 and DeviceX give Device4, because DeviceX counts as 0.
                var max = Directory.GetDirectories(DevicesRoot, "Device*")
                    .Select(x =>
                    {
                        if (!int.TryParse(Path.GetFileName(x)?.Substring("Device".Length), out var i))
                            return 0;
                        return i;
                    })
                    .OrderByDescending(x => x)
                    .FirstOrDefault();
                return $"{"Device"}{max + 1}";
            }
            catch
            {
                // Any failure while listing falls back to Device1.
                return "Device1";
            }
        }

        public void RenameDevice(string oldDeviceName, string newDeviceName)
        {
            CheckNewDeviceName(newDeviceName);

            var currentPath = GetDeviceRoot(oldDeviceName);
            var newPath = GetDeviceRoot(newDeviceName);

            // Copies and then deletes rather than moving; on failure the copy is rolled back and
            // the exception rethrown.
            DirectoryManager.MoveDirectory(currentPath, newPath);
        }

        /// <summary> Refuses a name that is empty, holds other symbols than _-()[], or is used by another device. </summary>
        public void CheckNewDeviceName(string newDeviceName)
        {
            // char.IsLetterOrDigit admits any Unicode letter or digit. Spaces are allowed inside a
            // name, but a name made only of whitespace is refused.
            if (string.IsNullOrWhiteSpace(newDeviceName) || !newDeviceName.All(c => char.IsLetterOrDigit(c) || " _-()[]".Contains(c)))
                throw new MeterException($@"Invalid device name '{newDeviceName}'. Device name can contain letters, digits, spaces or symbols _-()[]");

            if (Directory.Exists(GetDeviceRoot(newDeviceName)))
                throw new MeterException($"Can not rename device because device name '{newDeviceName}' is already used");
        }

        public bool DeviceExists(string deviceName)
        {
            var root = GetDeviceRoot(deviceName);
            return Directory.Exists(root);
        }

        public class DeviceManager
        {
            public const string DeviceNameTemplate = "Device";

            private readonly SelrevoFileManager _fileManager;

            public static Func<DeviceManager> Current { get; set; }

            public static DeviceManager Create(SelrevoFileManager fileManager, string deviceName)
            {
                return new DeviceManager(fileManager, deviceName);
            }
            public string DeviceName { get; private set; }

            public string DeviceRoot => _fileManager.GetDeviceRoot(DeviceName);

            public string ConfigurationsRoot => Path.Combine(DeviceRoot, "Configurations");
            public string LogFilesRoot => Path.Combine(DeviceRoot, "Logfiles");
            public string ParameterFilesRoot => Path.Combine(DeviceRoot, "ParameterFiles");
            public string ParameterReportsRoot => Path.Combine(DeviceRoot, "ParameterReports");
            public string SignalFilesRoot => Path.Combine(DeviceRoot, "SignalFiles");
            public string SignalSetupLogs => Path.Combine(DeviceRoot, "SignalSetupLogs");
            public string SiteInformationFile => Path.Combine(ConfigurationsRoot, "Site Information.xml");
            public string ConnectionInformationFile => Path.Combine(ConfigurationsRoot, "Connection Information.xml");
            public string ServicePackagesRoot => Path.Combine(DeviceRoot, "Service packages");
            public string TimCare => Path.Combine(DeviceRoot, "TIMCare");
            public string TimCareReferenceCases => Path.Combine(TimCare, "Reference cases");
            public string TimCareResults => Path.Combine(TimCare, "Results");
            public string TimCareReports => Path.Combine(TimCare, "Reports");
            public string MaintenanceReportRoot => Path.Combine(DeviceRoot, "Maintenance reports");

            public string GenerateTimCareReportName(string deviceSerialNumber)
            {
                var reportsRoot = TimCareReports;
                Directory.CreateDirectory(reportsRoot);
                // Names have minute resolution. A clash in the same minute appends _1, then _2,
                // and so on. DateTime.Now is read again on each try, so the stamp can move on if a
                // minute boundary passes.
                var name = $"TIMCare_{DeviceName}_{deviceSerialNumber}_{DateTime.Now:yyyyMMdd_HHmm}.xlsx";
                var path = Path.Combine(reportsRoot, name);
                int a = 1;
                while (File.Exists(path))
                {
                    name = $"TIMCare_{DeviceName}_{deviceSerialNumber}_{DateTime.Now:yyyyMMdd_HHmm}_{a}.xlsx";
                    path = Path.Combine(reportsRoot, name);
                    a++;
                }
                return path;
            }

            public string GenerateMaintReportName(string deviceSerialNumber)
            {
                var reportsRoot = MaintenanceReportRoot;
                Directory.CreateDirectory(reportsRoot);
                // Same clash scheme as GenerateTimCareReportName.
                var name = $"MaintReport_{DeviceName}_{deviceSerialNumber}_{DateTime.Now:yyyyMMdd_HHmm}.xlsx";
                var path = Path.Combine(reportsRoot, name);
                int a = 1;
                while (File.Exists(path))
                {
                    name = $"MaintReport_{DeviceName}_{deviceSerialNumber}_{DateTime.Now:yyyyMMdd_HHmm}_{a}.xlsx";
                    path = Path.Combine(reportsRoot, name);
                    a++;
                }
                return path;
            }

            public string GenerateTimCareReferenceName(string deviceSerialNumber)
            {
                var reportsRoot = TimCareReferenceCases;
                Directory.CreateDirectory(reportsRoot);
                // Same clash scheme as GenerateTimCareReportName.
                var name = $"RefCase_{DeviceName}_{deviceSerialNumber}_{DateTime.Now:yyyyMMdd_HHmm}.json";
                var path = Path.Combine(reportsRoot, name);
                var a = 1;
                while (File.Exists(path))
                {
                    name = $"RefCase_{DeviceName}_{deviceSerialNumber}_{DateTime.Now:yyyyMMdd_HHmm}_{a}.json";
                    path = Path.Combine(reportsRoot, name);
                    a++;
                }
                return path;
            }

            public string GetUimCareSettings()
            {
                return Path.Combine(TimCare, "TimCare Settings.xml");
            }

            public DeviceManager(SelrevoFileManager fileManager, string deviceName, bool createIfNotExists = true)
            {
                _fileManager = fileManager;
                DeviceName = deviceName;

                // Passing false wraps a device name without touching the disk.
                if (createIfNotExists)
                    Create();
            }

            public void Create()
            {
                // TimCareReports and MaintenanceReportRoot are created on demand by their name
                // generators; SignalSetupLogs is not created here.
                var folders = new[] { DeviceRoot, ConfigurationsRoot, LogFilesRoot, ParameterFilesRoot, ParameterReportsRoot, SignalFilesRoot, ServicePackagesRoot,
                    TimCare, TimCareReferenceCases, TimCareResults};

                foreach (var folder in folders)
                {
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                }
            }

            public bool Exists(string deviceName)
            {
                var root = _fileManager.GetDeviceRoot(deviceName);
                return Directory.Exists(root);
            }

            public void Rename(string newName)
            {
                // A device without a name has no folder yet, so the name is validated and folders
                // are created. Otherwise the existing folder is moved.
                if (string.IsNullOrEmpty(DeviceName))
                {
                    _fileManager.CheckNewDeviceName(newName);
                    DeviceName = newName;
                    Create();
                }
                else
                {
                    _fileManager.RenameDevice(DeviceName, newName);
                    DeviceName = newName;
                }
            }

            public override string ToString()
            {
                return DeviceRoot;
            }

            /// <summary> Generate new log file name relative to the current device. </summary>
            /// <param name="deviceSerialNumber"> Serial number of the device to generate log file name for. </param>
            /// <param name="date"> The date for log file name to generate. </param>
            /// <returns> The generated log file name. </returns>
            public string GenerateLogFileName(string deviceSerialNumber, DateTime date)
            {
                // Second resolution, unlike report names, and there is no clash handling.
                return DeviceName + "_" + deviceSerialNumber + "_" + date.ToString("yyyyMMdd_HHmmss") + ".csv";
            }

            public static string GenerateParameterFileName(string meterType, string deviceSerialNumber, string deviceElectronicNumber, DateTime date)
            {
                // Format: PARAMS_<meterType>_<electronicNumber>_<yyyyMMdd_HHmm>.xml.
                return $"PARAMS_{meterType}_{deviceElectronicNumber}_{date:yyyyMMdd_HHmm}.xml";
            }

            public void Delete()
            {
                // Up to five attempts. The first four failures each wait one second, and the fifth
                // failure rethrows.
                for (var i = 0; i < 5; i++)
                {
                    try
                    {
                        Directory.Delete(DeviceRoot, true);
                        break;
                    }
                    catch
                    {
                        if (i < 3)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        throw;
                    }
                }
            }

            public string TryGetRecentParametersFile()
            {
                try
                {
                    // Newest file by creation time; null when the folder is empty or cannot be
                    // read.
                    var recentFile = Directory.EnumerateFiles(ParameterFilesRoot ?? Default.DevicesRoot)
                        .OrderByDescending(x => new FileInfo(x).CreationTimeUtc)
                        .FirstOrDefault();


                    return recentFile;
                }
                catch
                {
                    return null;
                }
            }
        }

        private static class DirectoryManager
        {
            public static void MoveDirectory(string from, string to)
            {
                try
                {
                    CopyFolder(from, to);
                    Directory.Delete(from, true);
                }
                catch
                {
                    RollbackMoveDirectory(from, to);
                    throw;
                }
            }

            private static void RollbackMoveDirectory(string from, string to)
            {
                try
                {
                    // Copies back whatever reached the destination, then removes it. Rollback
                    // errors are swallowed so the caller sees the original exception.
                    if (Directory.Exists(to))
                        CopyFolder(to, from);
                    Directory.Delete(to, true);
                }
                catch
                {
                }
            }

            private static void CopyFolder(string sourceFolder, string destFolder)
            {
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                foreach (var file in Directory.GetFiles(sourceFolder))
                {
                    var name = Path.GetFileName(file);
                    var dest = Path.Combine(destFolder, name);
                    // Overwrites same-named files at the destination.
                    File.Copy(file, dest, true);
                }

                foreach (var folder in Directory.GetDirectories(sourceFolder))
                {
                    var name = Path.GetFileName(folder);
                    if (name != null)
                    {
                        var dest = Path.Combine(destFolder, name);
                        CopyFolder(folder, dest);
                    }
                }
            }
        }
    }
}
