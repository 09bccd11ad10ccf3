using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.Helper;
using CYRORIX.ViewModel;

namespace CYRORIX.Jobs
{
    /// <summary>
    /// The live-data loop of a connected meter: writes the queued edits and reads the meter into the tables
    /// (Utils.UpdateLiveAndParamsData), then reads the meter care's signals while it asks for them, cycle after cycle.
    /// Work appended with AppendTask runs between two cycles.
    /// </summary>
    public class LiveDataJob : BasicAsyncLongRunningJob
    {
        private readonly MainDeviceViewModel _device;
        private readonly IConcurrentMeterStream _connection;
        private readonly ConcurrentQueue<Tuple<Func<Task>, TaskCompletionSource<bool>>> _appended =
            new ConcurrentQueue<Tuple<Func<Task>, TaskCompletionSource<bool>>>();

        public LiveDataJob(MainDeviceViewModel device)
        {
            _device = device;
            // A connection that does not implement IConcurrentMeterStream throws
            // InvalidCastException here, so the job must be made after the connection is set.
            _connection = (IConcurrentMeterStream)device.Device;
        }

        /// <summary>
        /// Pause between two read cycles.
        /// </summary>
        public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Runs <paramref name="task"/> in the loop, between two read cycles; completes when it has run.
        /// </summary>
        public Task AppendTask(Func<Task> task)
        {
            // Continuations run asynchronously, so a caller awaiting this task cannot hold up the
            // loop's next appended task or read cycle.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _appended.Enqueue(Tuple.Create(task, done));
            // With no loop running, nothing would drain the queue, so the work runs on the thread
            // pool instead.
            if (!IsRunning)
            {
                Task.Run(RunAppended);
            }
            return done.Task;
        }

        /// <summary>
        /// Reads every meter-care signal of every path into the meter care, telling its progress.
        /// </summary>
        public Task UpdateMetercareData(Action<string> setText)
        {
            return _device.ReadMeterCareSignals(true, setText, TokenSource?.Token ?? CancellationToken.None);
        }

        protected override async Task Execute()
        {
            var token = TokenSource.Token;
            while (!token.IsCancellationRequested)
            {
                // Appended work runs before the read, so the same cycle already reads its effect.
                RunAppended();
                try
                {
                    Utils.UpdateLiveAndParamsData(_device.ParamManager, _connection, _device.LiveDataTable, _device, token);
                    await _device.UpdateMeterCare(token);
                }
                catch (Exception e)
                {
                    // A failed cycle is written out and the loop goes on; one bad read does not
                    // end live data.
                    Console.WriteLine(e);
                }

                try
                {
                    await Task.Delay(Interval, token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation during the pause ends the loop without an exception.
                    break;
                }
            }

            // Work queued after the last drain is cancelled, so its callers' tasks do not stay
            // pending.
            while (_appended.TryDequeue(out var item))
            {
                item.Item2.TrySetCanceled();
            }
        }

        private void RunAppended()
        {
            while (_appended.TryDequeue(out var item))
            {
                try
                {
                    // Each task finishes before the next starts, so appended work runs one at a
                    // time, in queue order.
                    item.Item1().GetAwaiter().GetResult();
                    item.Item2.TrySetResult(true);
                }
                catch (Exception e)
                {
                    // A failure goes only to that caller's task; the rest of the queue still runs.
                    item.Item2.TrySetException(e);
                }
            }
        }
    }
}
