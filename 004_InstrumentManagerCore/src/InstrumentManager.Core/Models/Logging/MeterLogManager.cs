/*
 * Forwards the state changes of a MeterModel to a factory-made logger on a background loop.
 * LogState, subscribed to the model's StateChanged, clones and timestamps each state and queues it
 * only while State is Started; Execute dequeues and logs the states in order. StartOrContinue
 * creates the logger and the loop, or resumes from Paused. Pause stops new states from being
 * queued, and Stop cancels the loop and disposes the logger. Each transition is checked again
 * under a lock on the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters.ParameterLogging;
using InstrumentManager.Core.Contracts.Messages;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.Logging
{
    public class MeterLogManager
    {
        private IMeterStateLogger _meterLogger;
        private Task _processTask;
        private CancellationTokenSource _processTokenSource;
        /// <summary>
        /// LogState completes this source to wake Execute while it waits on an empty queue; Execute
        /// replaces it after each wake so that the next wait blocks again.
        /// </summary>
        private TaskCompletionSource<object> _canDequeue = new TaskCompletionSource<object>();
        private readonly ConcurrentQueue<MeterState> _statesQueue = new ConcurrentQueue<MeterState>();
        private readonly IMeterStateLoggerFactory _loggerFactory;
        private MeterModel _model;

        public MeterLoggerState State { get; private set; }

        public int ProcessedCount { get; private set; }

        public MeterModel Model
        {
            get => _model;
            set
            {
                if (_model == value)
                    return;

                // Changing the model first stops any running logging, which also disposes the
                // logger; StartOrContinue must be called again to log the new model.
                Stop();

                if (_model != null)
                {
                    _model.StateChanged -= LogState;
                }

                _model = value;

                if (_model != null)
                {
                    _model.StateChanged += LogState;
                }
            }
        }

        public MeterLogManager(IMeterStateLoggerFactory loggerFactory) : this(null, loggerFactory)
        {
        }

        public MeterLogManager(MeterModel model, IMeterStateLoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;

            Model = model;
        }

        private void LogState(MeterStateChangedMessage state)
        {
            // While Paused or Stopped, incoming states are dropped, not buffered.
            if (State != MeterLoggerState.Started)
                return;

            var actualState = state.Model.Clone();
            // A state without a time gets the current UTC time here, so a delayed write still
            // shows when the change happened.
            if (actualState.StateTime == null)
                actualState.StateTime = TimeService.Default.GetCurrentUtcTime();

            _statesQueue.Enqueue(actualState);


            _canDequeue.TrySetResult(true);
        }


        private async Task Execute(CancellationToken token)
        {
            State = MeterLoggerState.Started;

            while (!token.IsCancellationRequested)
            {
                if (_statesQueue.TryDequeue(out var state))
                {
                    try
                    {
                        await _meterLogger.LogAsync(state, token).ConfigureAwait(false);
                        ProcessedCount++;
                    }
                    catch (Exception ex)
                    {
                        // A failed write is printed to the console and that state is dropped; the
                        // loop goes on, and ProcessedCount counts only successful writes.
                        Console.WriteLine(ex);
                        continue;
                    }
                }
                else if (_statesQueue.Count > 0)
                {
                    // This branch runs when the dequeue fails although the count is non-zero; a 10
                    // ms pause comes before the retry.
                    await Task.Delay(10, token).ConfigureAwait(false);
                }
                else
                {
                    // With the queue empty, the loop waits for a LogState signal or for
                    // cancellation; the infinite delay is there only to observe the token.
                    await Task.WhenAny(_canDequeue.Task, Task.Delay(Timeout.Infinite, token)).ConfigureAwait(false);

                    if (token.IsCancellationRequested)
                        break;

                    _canDequeue = new TaskCompletionSource<object>();
                }
            }

            State = MeterLoggerState.Stopped;
        }

        public async Task StartOrContinue()
        {
            // Resuming from Paused reuses the existing logger and loop, because the loop never
            // stopped; only the flag changes.
            if (State == MeterLoggerState.Paused)
            {
                lock (_statesQueue)
                {
                    if (State == MeterLoggerState.Paused)
                    {
                        State = MeterLoggerState.Started;
                    }
                }
            }

            if (State == MeterLoggerState.Started)
                return;

            // The factory is awaited outside the lock. A null logger leaves the manager unchanged,
            // and a concurrent start that finished first wins.
            var meterLogger = await _loggerFactory.CreateParameterLogger().ConfigureAwait(false);

            lock (_statesQueue)
            {
                if (State == MeterLoggerState.Started || meterLogger == null)
                    return;

                _meterLogger = meterLogger;
                State = MeterLoggerState.Started;
                ProcessedCount = 0;

                _processTokenSource = new CancellationTokenSource();
                _processTask = Execute(_processTokenSource.Token);
            }
        }
        
        public void Stop()
        {
            if (_processTokenSource == null || _processTokenSource.IsCancellationRequested)
                return;

            lock (_statesQueue)
            {
                if (_processTokenSource.IsCancellationRequested)
                    return;

                _processTokenSource.Cancel();
                // Waits up to three seconds for the loop to end, then marks the manager Stopped;
                // the logger is disposed after the lock is released.
                Task.WaitAll(new[] { _processTask }, 3000);

                if (State != MeterLoggerState.Stopped && _processTask.IsCompleted)
                    _processTask.Dispose();
                State = MeterLoggerState.Stopped;
            }

            (_meterLogger as IDisposable)?.Dispose();
            _meterLogger = null;
        }

        public void Pause()
        {
            if (State != MeterLoggerState.Started)
                return;

            lock (_statesQueue)
            {
                if (State != MeterLoggerState.Started)
                    return;

                // Pausing changes only State: Execute keeps draining states already queued, while
                // LogState ignores new ones.
                State = MeterLoggerState.Paused;
            }
        }
    }
}
