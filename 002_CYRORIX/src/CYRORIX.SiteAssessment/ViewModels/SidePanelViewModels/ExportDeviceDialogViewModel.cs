/*
 * Dialog model that packs a device's data into a zip. Check flags pick which of the device's
 * folders go in, and only Configurations starts selected. Export builds a unique temporary folder,
 * writes export.xml naming the device, copies each selected root, compresses the result, and asks
 * the user where to save it. Closed is raised after a finished export, an error or a cancel.
 * FileName then holds the chosen path, and it is null after Cancel.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Common.Helpers;

namespace CYRORIX.ViewModels.SidePanelViewModels
{
    public class ExportDeviceDialogViewModel : BasicViewModel, IMvvmCustomDialog
    {
        private ICommand _selectAllCommand;
        private ICommand _deselectAllCommand;
        private ICommand _exportCommand;
        private ICommand _cancelCommand;
        private DeviceInfoViewModel _device;
        private bool _configurations = true;
        private bool _logFiles;
        private bool _parameterFiles;
        private bool _parameterReports;
        private bool _servicePackages;
        private bool _signalFiles;
        private bool _timcareFiles;

        /// <summary>
        /// Set by Export to whatever the save dialog returned, which is empty or null when nothing
        /// was chosen.
        /// </summary>
        public string FileName { get; private set; }
        public event Action<IMvvmCustomDialog> Closed;
        public ExportDeviceDialogViewModel(DeviceInfoViewModel device)
        {
            _device = device;
        }

        public ICommand SelectAllCommand => _selectAllCommand ?? (_selectAllCommand = new RelayCommand(SelectAll));
        public ICommand DeselectAllCommand => _deselectAllCommand ?? (_deselectAllCommand = new RelayCommand(DeselectAll));
        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new RelayCommand(Export));
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel));

        public bool Configurations
        {
            get => _configurations;
            set => Set(ref _configurations, value);
        }

        public bool LogFiles
        {
            get => _logFiles;
            set => Set(ref _logFiles, value);
        }

        public bool ParameterFiles
        {
            get => _parameterFiles;
            set => Set(ref _parameterFiles, value);
        }

        public bool ParameterReports
        {
            get => _parameterReports;
            set => Set(ref _parameterReports, value);
        }

        public bool ServicePackages
        {
            get => _servicePackages;
            set => Set(ref _servicePackages, value);
        }

        public bool SignalFiles
        {
            get => _signalFiles;
            set => Set(ref _signalFiles, value);
        }
        public bool TimcareFiles
        {
            get => _timcareFiles;
            set => Set(ref _timcareFiles, value);
        }

        public void SelectAll()
        {
            // The chained assignment runs right to left, and each property setter raises its own
            // change.
            Configurations = LogFiles = ParameterFiles = ParameterReports = ServicePackages = SignalFiles = TimcareFiles = true;
        }
        public void DeselectAll()
        {
            Configurations = LogFiles = ParameterFiles = ParameterReports = ServicePackages = SignalFiles = TimcareFiles = false;
        }

        public void Export()
        {
            try
            {
                // Format "N" gives 32 hex digits without hyphens, so each export gets a fresh
                // folder and runs never mix files.
                var tempFolder = Path.Combine(Path.GetTempPath(), Config.Singlton.AppName, "export", Guid.NewGuid().ToString("N"));
                var content = Path.Combine(tempFolder, "content");
                Directory.CreateDirectory(content);

                using (var fileStream = new FileStream(Path.Combine(content, "export.xml"), FileMode.Create, FileAccess.Write))
                using (var sw = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    // Records the device name so the archive says which device it came from.
                    new XmlSerializer(typeof(ExportDeviceInfo)).Serialize(sw, new ExportDeviceInfo { Name = _device.FileManager.DeviceName });
                }
                // Each root lands in content under its last path segment, for example a root
                // ending in "Logs" goes to content/Logs.
                if (Configurations)
                    CopyFilesRecursively(_device.FileManager.ConfigurationsRoot, content);
                if (LogFiles)
                    CopyFilesRecursively(_device.FileManager.LogFilesRoot, content);
                if (ParameterFiles)
                    CopyFilesRecursively(_device.FileManager.ParameterFilesRoot, content);
                if (ParameterReports)
                    CopyFilesRecursively(_device.FileManager.ParameterReportsRoot, content);
                if (ServicePackages)
                    CopyFilesRecursively(_device.FileManager.ServicePackagesRoot, content);
                if (SignalFiles)
                    CopyFilesRecursively(_device.FileManager.SignalFilesRoot, content);
                if (TimcareFiles)
                    CopyFilesRecursively(_device.FileManager.TimCare, content);

                // The name carries a timestamp down to the minute, so two exports in the same
                // minute propose the same file name. The later copy overwrites the earlier one.
                var zipPath = $"export_{DateTime.Now:yyyyMMdd_HHmm}.zip";
                var zipFilename = Path.Combine(tempFolder, zipPath);
                FileUtility.CompressFolder(zipFilename, content);
                // An empty result from the save dialog means no file was chosen, so nothing is
                // copied. The dialog still closes.
                var saveFilename = SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowSaveToFileStreamDialog(zipPath, _device.FileManager.DeviceRoot, ".zip", true);
                if (!string.IsNullOrEmpty(saveFilename))
                    File.Copy(zipFilename, saveFilename, true);

                FileName = saveFilename;
                Closed?.Invoke(this);
            }
            catch (Exception e)
            {
                // Any failure, including a missing source root, is printed to the console and
                // shown to the user, and the dialog is closed anyway.
                Console.WriteLine(e);
                SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowMessage(e.Message, "Error");
                Closed?.Invoke(this);
            }
        }
        private void Cancel()
        {
            FileName = null;
            Closed?.Invoke(this);
        }

        /// <summary>
        /// Creates a target folder named after the source's last segment, then recurses into each
        /// subdirectory with that folder as the new target, which reproduces the tree. For example,
        /// Logs/sub/a.txt becomes target/Logs/sub/a.txt. CopyTo does not overwrite, so an existing
        /// file throws. The error is printed and rethrown, which aborts the whole export.
        /// </summary>
        public static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            var targetPath1 = Path.Combine(targetPath, Path.GetFileNameWithoutExtension(sourcePath));
            Directory.CreateDirectory(targetPath1);
            var sourceDir = new DirectoryInfo(sourcePath);
            var targetDir = new DirectoryInfo(targetPath1);

            //Now Create all of the directories
            foreach (DirectoryInfo dirPath in sourceDir.GetDirectories())
            {
                CopyFilesRecursively(dirPath.FullName, targetPath1);
            }

            //Copy all the files
            foreach (FileInfo newPath in sourceDir.GetFiles())
            {
                try
                {
                    newPath.CopyTo(Path.Combine(targetDir.FullName, newPath.Name));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// XmlSerializer writes this as a single Name element, using the implicit public
        /// parameterless constructor.
        /// </summary>
        [Serializable]
        public class ExportDeviceInfo
        {
            public string Name { get; set; }
        }
    }
}
