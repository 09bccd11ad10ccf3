using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.Logging;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public enum LogState
    {
        eStopped,
        eRunning,
        ePaused
    }

    /// <summary>
    /// A CSV log of a meter: each update of the meter state that falls due by the logging options (interval, end)
    /// is written as a row by the core's <see cref="MeterCsvLogger"/>, in the order of the updates
    /// </summary>
    public class Log
    {
        private readonly MeterStateContainer _source;
        private readonly LoggingOptionsViewModel _options;
        private readonly MeterCsvLogger _writer;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly object _lock = new object();
        private Task _writing = Task.CompletedTask;

        public string FileName { get; }

        public LogState State { get; set; }

        /// <summary>Raised (on the thread of the state update) when the log reached its end time and stopped</summary>
        public event Action<Log> Finished;

        internal Log(LoggingOptionsViewModel options, MeterStateContainer source)
        {
            FileName = options.FullFilename;
            _options = options;
            _source = source;
            var directory = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            var stream = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.Read);
            _writer = new MeterCsvLogger(new StreamWriter(stream), stream.Position == 0);
            _options.SetStartLogTime(TimeService.Default.GetCurrentTime());
            State = LogState.eRunning;
            _source.StateUpdated += OnStateUpdated;
        }

        private void OnStateUpdated(MeterStateContainer container)
        {
            bool finished;
            lock (_lock)
            {
                if (State != LogState.eRunning || container.Current == null || !_options.TryMoveNextLogTime(TimeService.Default.GetCurrentTime()))
                    return;

                var state = container.Current.Clone();
                if (state.StateTime == null)
                    state.StateTime = TimeService.Default.GetCurrentTime();
                _writing = _writing.ContinueWith(_ => _writer.LogAsync(state, _stop.Token), TaskScheduler.Default).Unwrap();
                finished = _options.IsFinished();
            }

            if (finished)
            {
                Stop();
                Finished?.Invoke(this);
            }
        }

        /// <summary>Stops logging: the rows already due are written, then the file is closed</summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (State == LogState.eStopped)
                    return;
                State = LogState.eStopped;
                _source.StateUpdated -= OnStateUpdated;
            }

            try
            {
                _writing.Wait(TimeSpan.FromSeconds(3));
            }
            catch (AggregateException ex)
            {
                Console.WriteLine(ex);
            }
            _stop.Cancel();
            _writer.Dispose();
        }
    }

    /// <summary>Starts and stops the CSV logs of the meters</summary>
    public static class Logger
    {
        /// <summary>Creates the log file named by the options and logs the state updates of <paramref name="source"/> into it</summary>
        public static Log CreateLog(LoggingOptionsViewModel options, MeterStateContainer source)
        {
            if (string.IsNullOrEmpty(options?.FullFilename) || source == null)
                return null;
            return new Log(options, source);
        }

        public static void StopLog(Log log)
        {
            log?.Stop();
        }
    }
}
