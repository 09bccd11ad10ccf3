/*
 * Builds a service package for one device by running four steps in order, each writing into a
 * timestamped working folder, then zipping that folder beside itself and deleting the folder.
 * Start drives the steps and keeps each step's state and message current for the dialog's list.
 * The step methods share the working folder through _folder, which Start sets before the first
 * step. CancelCommand requests cancellation, which is checked between steps and inside the log
 * copy.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Mvvm;
using CYRORIX.Reports.Builders;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// Progress of one step; Start sets Running, then Done, Canceled or Failed.
    /// </summary>
    public enum ServicePackageStepState
    {
        Waiting,
        Running,
        Done,
        Failed,
        Canceled,
    }

    /// <summary>
    /// Creates a service package of a connected device: its parameters, its config report and its log files,
    /// zipped into the device's "Service packages" folder. Shown as a dialog listing the steps.
    /// </summary>
    public class ServicePackageViewModel : BasicViewModel, IMvvmCustomDialog
    {
        private readonly MainDeviceViewModel _device;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private string _folder;
        private string _packageFile;

        public event Action<IMvvmCustomDialog> Closed;

        public ObservableCollection<ServicePackageStepViewModel> Steps { get; } = new ObservableCollection<ServicePackageStepViewModel>();

        public ICommand CancelCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>The zip file created, once done.</summary>
        public string PackageFile
        {
            get => _packageFile;
            private set => Set(ref _packageFile, value);
        }

        public ServicePackageViewModel(MainDeviceViewModel device)
        {
            _device = device;
            // Cancelling only sets the token; a running step finishes unless it checks the token
            // itself.
            CancelCommand = new SafeRelayCommandWithMessage(() => _cancellation.Cancel());
            CloseCommand = new SafeRelayCommandWithMessage(() => Closed?.Invoke(this));

            // List order is run order; Pack must stay last because it zips what the earlier steps
            // wrote.
            Steps.Add(new ServicePackageStepViewModel(1, "Saving the parameters", SaveParameters));
            Steps.Add(new ServicePackageStepViewModel(2, "Creating the config report", SaveConfigReport));
            Steps.Add(new ServicePackageStepViewModel(3, "Copying the log files", CopyLogFiles));
            Steps.Add(new ServicePackageStepViewModel(4, "Packing", Pack));
        }

        public async Task Start()
        {
            // Without a file manager for the device, the package is built in the system temp
            // folder.
            var root = _device.DeviceInfo?.FileManager?.ServicePackagesRoot ?? Path.GetTempPath();
            // The folder name carries the local time to the second, and the zip later takes the
            // same name with .zip appended.
            _folder = Path.Combine(root, "ServicePackage_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            Directory.CreateDirectory(_folder);

            try
            {
                foreach (var step in Steps)
                {
                    // After a cancel, each remaining step is marked Canceled without running, so
                    // the list shows where the run stopped.
                    if (_cancellation.IsCancellationRequested)
                    {
                        step.State = ServicePackageStepState.Canceled;
                        continue;
                    }

                    step.State = ServicePackageStepState.Running;
                    try
                    {
                        await step.Execute(_cancellation.Token);
                        step.State = ServicePackageStepState.Done;
                    }
                    catch (OperationCanceledException)
                    {
                        step.State = ServicePackageStepState.Canceled;
                    }
                    catch (Exception e)
                    {
                        step.State = ServicePackageStepState.Failed;
                        step.Message = e.Message;
                        // A failed step ends the run: its message shows the error, later steps
                        // keep their state, and the exception reaches the caller of Start.
                        throw;
                    }
                }
            }
            finally
            {
                // The working folder is removed in every outcome; the zip survives because it lies
                // beside the folder, not inside it.
                if (Directory.Exists(_folder))
                {
                    Directory.Delete(_folder, true);
                }
            }
        }

        private Task SaveParameters(ServicePackageStepViewModel step, CancellationToken token)
        {
            using (var stream = File.Create(Path.Combine(_folder, "parameters.xml")))
            {
                _device.SaveParameters(stream);
            }

            return Task.CompletedTask;
        }

        private Task SaveConfigReport(ServicePackageStepViewModel step, CancellationToken token)
        {
            var report = new TimConfigReportBuilder(_device).BuildReport();
            // A missing report template does not fail the step; it ends Done with a note.
            if (report == null)
            {
                step.Message = "No report template";
                return Task.CompletedTask;
            }

            File.WriteAllText(Path.Combine(_folder, "ConfigReport.rtf"), report);
            return Task.CompletedTask;
        }

        private async Task CopyLogFiles(ServicePackageStepViewModel step, CancellationToken token)
        {
            var logs = _device.DeviceInfo?.FileManager?.LogFilesRoot;
            if (logs == null || !Directory.Exists(logs))
            {
                step.Message = "No log files";
                return;
            }

            var target = Directory.CreateDirectory(Path.Combine(_folder, "Logs")).FullName;
            var count = 0;
            foreach (var file in Directory.GetFiles(logs))
            {
                token.ThrowIfCancellationRequested();
                // Opened with ReadWrite sharing so log files still held open for writing can be
                // copied.
                using (var src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var dst = File.Create(Path.Combine(target, Path.GetFileName(file))))
                {
                    await src.CopyToAsync(dst, 81920, token);
                }

                count++;
            }

            step.Message = $"{count} file(s)";
        }

        private Task Pack(ServicePackageStepViewModel step, CancellationToken token)
        {
            // A run cancelled before this step never reaches it, so no zip is created.
            var file = _folder + ".zip";
            ZipFile.CreateFromDirectory(_folder, file);
            PackageFile = file;
            step.Message = file;
            return Task.CompletedTask;
        }
    }
}
