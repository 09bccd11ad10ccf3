/*
 * Turns meter read/write event messages from the MVVM Light default messenger into two short
 * indicator pulses. Start registers for MeterReadWriteEventMessage before starting the base task,
 * and Stop unregisters before stopping it. Execute completes at once, so the work happens in the
 * message handler and the delayed continuations it schedules.
 */
using InstrumentManager.Core.Messages;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;

namespace CYRORIX.Jobs
{
    public class MeaterReadWriteCounterJob : BasicAsyncLongRunningJob
    {
        /// <summary>
        /// Both counters change only through Interlocked, and each increment is undone 100 ms
        /// later.
        /// </summary>
        private int _reads;
        private int _writes;

        public event Action<bool> OperationStarted;
        public event Action<bool> OperationFinished;

        public override void Start()
        {
            Subscribe();

            base.Start();
        }

        public override void Stop()
        {
            Messenger.Default.Unregister(this);

            base.Stop();
        }

        protected readonly ConcurrentQueue<Task> _tasks = new ConcurrentQueue<Task>();

        protected TaskCompletionSource<bool> _taskAppended = new TaskCompletionSource<bool>();

        protected void Subscribe() =>
            Messenger.Default.Register<MeterReadWriteEventMessage>(this, OnMeterReadWriteEventMessage);

        private void OnMeterReadWriteEventMessage(MeterReadWriteEventMessage message)
        {
            Interlocked.Increment(ref _reads);
            OperationStarted?.Invoke(true);
            // Each message keeps the indicator on for 100 ms, and overlapping messages extend it.
            // For two messages 50 ms apart, _reads goes 1, then 2, then back to 1 at 100 ms with
            // OperationStarted(true), then 0 at 150 ms with OperationStarted(false).
            Task.Delay(100).ContinueWith(
                t =>
                    {
                        Interlocked.Decrement(ref _reads);
                        OperationStarted?.Invoke(_reads > 0);
                    });

            message.Task.ContinueWith(
                task =>
                    {
                        // Faulted or cancelled message tasks produce no OperationFinished pulse.
                        if (task.Status != TaskStatus.RanToCompletion)
                        {
                            return;
                        }

                        Interlocked.Increment(ref _writes);
                        OperationFinished?.Invoke(true);
                        Task.Delay(100).ContinueWith(
                            t =>
                                {
                                    Interlocked.Decrement(ref _writes);
                                    OperationFinished?.Invoke(_writes > 0);
                                });
                    });
        }

        protected override Task Execute()
        {

            return Task.CompletedTask;
        }
    }
}
