/*
 * Controls CSV logging for one device view model. The start command shows a logging options
 * dialog, writes a parameter file, creates a Log through Logger and keeps it in DataLog. A
 * non-empty DataLog is what counts as logging, so the same command stops all logs the next time it
 * is used. LoggingState starts or stops a stopwatch, and on Stopped or Complete it cancels the
 * background task that copies the elapsed time into LogTime once per second. Logs that finish on
 * their own are removed through ExcludeLog, which ends the session once none remain.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Helper;
using CYRORIX.Helpers;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using static InstrumentManager.Contracts.Conventions.Formatting;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public class DeviceLoggingViewModel : BasicViewModel
    {
        public IMvvmDialogService DialogService => _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>());
        private IMvvmDialogService _dialogService;

        #region Commands
        public ICommand OpenLogFilePathCommand => _openLogFilePathCommand ?? (_openLogFilePathCommand = new SafeRelayCommandWithMessage(OpenLogFilePath));
        public ICommand ToggleStartCommand => _toggleStartCommand ?? (_toggleStartCommand = new SafeRelayCommandWithMessage(ToggleStart));
        public ICommand TogglePauseCommand => _togglePauseCommand ?? (_togglePauseCommand = new SafeRelayCommandWithMessage(TogglePause));
        private ICommand _openLogFilePathCommand;
        private ICommand _toggleStartCommand;
        private ICommand _togglePauseCommand;
        #endregion

        public LoggingStateType LoggingState
        {
            get => _loggingState;
            set
            {
                // Acts only when Set reports a change, so assigning the same state again neither
                // restarts the stopwatch nor cancels the timer.
                if (!Set(ref _loggingState, value)) return;
                if (value == LoggingStateType.Running)
                    _logStopwatch.Start();
                else
                    _logStopwatch.Stop();
                if (value == LoggingStateType.Stopped || value == LoggingStateType.Complete)
                {
                    // The field is cleared after the source is disposed, so the next StartLogging
                    // creates a new source. Paused keeps the source alive, which leaves the timer
                    // loop running.
                    var logtokenSource = _logTimeTokenSource;
                    logtokenSource?.Cancel();
                    logtokenSource?.Dispose();
                    _logTimeTokenSource = null;
                }
            }
        }
        private LoggingStateType _loggingState;

        public bool IsLogStarted
        {
            get => _isLogStarted;
            set => Set(ref _isLogStarted, value);
        }
        private bool _isLogStarted;

        public string LogFilename
        {
            get => _logFilename;
            set => Set(ref _logFilename, value);
        }
        private string _logFilename;
        public ObservableCollection<Log> DataLog { get; } = new ObservableCollection<Log>();

        private readonly Stopwatch _logStopwatch = new Stopwatch();
        private MainDeviceViewModel _viewModel;

        public TimeSpan LogTime
        {
            get => _logTime;
            set => Set(ref _logTime, value);
        }

        private TimeSpan _logTime;
        private CancellationTokenSource _logTimeTokenSource;
        private readonly LoggingOptionsViewModel _loggingOptions = new LoggingOptionsViewModel();

        public DeviceLoggingViewModel(MainDeviceViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Stops and clears every log, then sets Complete, which stops the stopwatch and cancels
        /// the timer task. LogTime keeps its last value.
        /// </summary>
        public void StopLog()
        {
            foreach (var log in DataLog)
                Logger.StopLog(log);
            DataLog.Clear();
            LoggingState = LoggingStateType.Complete;
            IsLogStarted = false;
        }

        private void ToggleStart()
        {
            var time = DateTime.Now;
            // Starting needs a connection and no open logs. Whether logging is active is judged by
            // DataLog.Count, not by LoggingState.
            if (_viewModel.IsConnected && DataLog.Count == 0)
            {
                // not logging, start.
                var meterViewModel = SimpleIoc.Default.GetInstance<MainViewModel>()?.SidePanel.DeviceViewModel;
                if (meterViewModel == null)
                {
                    DialogService.ShowMessage("Device is not selected", "");
                    return;
                }
                var deviceManager = _viewModel.DeviceInfo.FileManager;
                var electronicSerialNumber = _viewModel.State.Current.ElectronicsSerialNumber.ToString(Invariant);
                // The default path combines the log root with a name built from the serial number
                // and the time captured at entry. The same time later names the parameter file.
                var logFileName = Path.Combine(deviceManager.LogFilesRoot, deviceManager.GenerateLogFileName(electronicSerialNumber, time));
                
                _loggingOptions.FullFilename = logFileName;
                // If the dialog returns false, the method returns and nothing is started.
                if (!DialogService.ShowCustomDialog(_loggingOptions, 260, 650))
                    return;

                if (!string.IsNullOrEmpty(_loggingOptions.FullFilename))
                    try
                    {
                        // Any exception from StartLogging, including file errors while writing the
                        // parameter file, is shown to the user as a message.
                        StartLogging(time, _loggingOptions.Clone());
                    }
                    catch (Exception exception)
                    {
                        // IO exception will be shown to user.
                        DialogService.ShowMessage(exception.Message, "Selrevo Instrument Manager");
                    }
                else
                {
                    // An empty file name leaves the session stopped.
                    LoggingState = LoggingStateType.Stopped;
                    IsLogStarted = false;
                }
            }
            else if (DataLog.Count > 0)
            {
                // already logging, stop
                StopLog();

            }
            else if (!_viewModel.IsConnected)
            {
                DialogService.ShowMessage("Currently disconnected.", "Selrevo Instrument Manager");
            }
        }

        public string GenerateFileName(DateTime date)
        {
            var meterViewModel = SimpleIoc.Default.GetInstance<MainViewModel>()?.SidePanel.DeviceViewModel;
            // Takes the serial number from the device selected in the side panel rather than from
            // _viewModel.State.
            return _viewModel.DeviceInfo.FileManager.GenerateLogFileName(meterViewModel.MeterInformation.GeneralInformation.ElectronicsSerialNumber.Value, date);
        }

        public void StartLogging(DateTime date, LoggingOptionsViewModel loggingOptions)
        {
            // Automatic file name
            if (loggingOptions == null)
            {
                // When no options are passed, a generated name is offered to the user, who may
                // change it, in the log root with a csv extension.
                loggingOptions = new LoggingOptionsViewModel();
                var filename = GenerateFileName(date);

                filename = Utils.GetFileNameAndPathFromUser(_viewModel.DeviceInfo.FileManager.LogFilesRoot, filename, "csv");
                loggingOptions.FullFilename = filename;
            }

            // Auto-export of parameters
            var parameterFilename = _viewModel.MeterInformation.GenerateParameterFileName(_viewModel.DeviceInfo.FileManager, date);
            // The parameters are saved before the log is created. FileMode.Create overwrites an
            // existing file with the same name. If FileManager is null, the default devices root
            // is used. A failure here throws before any log exists.
            using (var stream = new FileStream(Path.Combine(_viewModel.DeviceInfo.FileManager?.ParameterFilesRoot ?? SelrevoFileManager.Default.DevicesRoot, parameterFilename), FileMode.Create, FileAccess.Write))
                _viewModel.SaveParameters(stream);

            // Create the log file.
            var log = Logger.CreateLog(loggingOptions, _viewModel.State);
            if (log == null)
                throw new MeterException("Unable to create log file.");
            // A log that finishes on its own is removed through the UI dispatcher, so DataLog is
            // only changed on that thread.
            log.Finished += finished => WpfManager.UiDispatcher.InvokeAsync(() => ExcludeLog(finished.FileName));
            DataLog.Add(log);

            // Set logging state
            if (!IsLogStarted)
            {
                // Only the first log of a session sets up this state; later logs just join
                // DataLog. LogTime is zeroed only when coming from Stopped. After Complete, the
                // restarted stopwatch overwrites LogTime on the next tick.
                if (LoggingState == LoggingStateType.Stopped)
                    LogTime = TimeSpan.Zero;
                LogFilename = loggingOptions.FullFilename;
                IsLogStarted = true;
                LoggingState = LoggingStateType.Running;
                _logStopwatch.Restart();
                _logTimeTokenSource = new CancellationTokenSource();
                // The token passed here only prevents the task from starting. After that,
                // UpdateLogTime checks the token itself.
                Task.Factory.StartNew(UpdateLogTime,
                    _logTimeTokenSource.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Current);
            }
        }

        private async Task UpdateLogTime()
        {
            // Reads the token source that was current when the loop began, so cancelling that
            // source ends this loop.
            var token = _logTimeTokenSource.Token;
            while (true)
            {
                try
                {
                    if (token.IsCancellationRequested)
                        break;
                    // While paused, the loop keeps ticking but leaves LogTime alone. The stopwatch
                    // is stopped, so the time resumes from where it paused.
                    if (LoggingState == LoggingStateType.Running)
                        LogTime = _logStopwatch.Elapsed;
                    // Cancellation during the delay throws OperationCanceledException, which ends
                    // the loop. ObjectDisposedException covers the source disposed by the
                    // LoggingState setter. Other errors are ignored and the loop continues.
                    await Task.Delay(1000, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch
                {
                    // Ignored: log time display is not critical
                    await Task.Yield();
                }
            }
        }

        /// <summary>
        /// The default null file name matches only a log whose FileName is null. Returns whether a
        /// log was found, but an empty DataLog ends the session through StopLog even when nothing
        /// matched.
        /// </summary>
        public bool ExcludeLog(string filename = null)
        {
            var log = DataLog.FirstOrDefault(x =>
                string.Equals(x.FileName, filename));
            if (log != null)
            {
                Logger.StopLog(log);
                DataLog.Remove(log);
            }

            if (DataLog.Count == 0)
                StopLog();
            return log != null;
        }

        private void TogglePause()
        {
            if (DataLog.Count == 0)
                return;
            // Each log flips on its own, so LoggingState ends up matching the last log that was
            // flipped.
            foreach (var log in DataLog)
                if (log.State == LogState.eRunning)
                {
                    log.State = LogState.ePaused;
                    LoggingState = LoggingStateType.Paused;
                }
                else if (log.State == LogState.ePaused)
                {
                    log.State = LogState.eRunning;
                    LoggingState = LoggingStateType.Running;
                }
        }

        private void OpenLogFilePath()
        {
            // Opens the log folder through the shell's default handler.
            Process.Start(new ProcessStartInfo(_viewModel.DeviceInfo.FileManager.LogFilesRoot) { UseShellExecute = true });
        }
    }

}
