/*
 * Base class for jobs that run against a meter connection. The creator keeps the Task, and an
 * executor later calls ExecuteAndSetResult with a connection. A completion source carries the
 * outcome. Whichever of execution or Cancel settles it first wins, and later attempts are ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Resources;
using InstrumentManager.Contracts;

namespace InstrumentManager.Core.IO.MeterRequests
{
    public abstract class DeviceTask
    {
        private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

        protected abstract Task Handle(IMeterConnection modbusStream);

        public bool IsCancelled { get; private set; }

        public Task Task => _taskCompletionSource.Task;

        protected CancellationToken Token { get; }

        protected DeviceTask(CancellationToken token)
        {
            Token = token;
        }

        public async Task ExecuteAndSetResult(IMeterConnection modbusStream)
        {
            try
            {
                await Handle(modbusStream).ConfigureAwait(false);
                _taskCompletionSource.TrySetResult(null);
            }
            catch (Exception e)
            {
                // A failure in Handle is stored on Task instead of being rethrown, so callers of
                // ExecuteAndSetResult do not see it directly.
                _taskCompletionSource.TrySetException(e);
            }
        }

        public void Cancel()
        {
            // This is true only when the cancel settled the task first; cancelling a task that has
            // already finished leaves it false.
            IsCancelled = _taskCompletionSource.TrySetException(new OperationCanceledException());
        }

    }
}
