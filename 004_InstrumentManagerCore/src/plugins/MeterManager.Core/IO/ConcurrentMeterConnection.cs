/*
 * Serializes access to one IMeterConnection with a single-slot semaphore: each read, write or
 * validation waits its turn, runs on the thread pool, then releases the slot. Close cancels a
 * per-open token so queued waiters fail with MeterConnectionException instead of hanging, then
 * waits for the slot before closing the link; Open replaces that token. Cupture keeps the slot
 * across several operations by returning an ExclusiveStream, which runs requests without the
 * semaphore and releases it on Dispose. Read and write events fire after each completed request,
 * on the exclusive stream as well as on the connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.MeterRequests;
using InstrumentManager.Core.Resources;
using IMeterConnection = InstrumentManager.Contracts.IMeterConnection;

namespace InstrumentManager.Core.IO
{
    /// <summary>
    /// Shares one meter connection: its requests run one at a time, in the order they come.
    /// </summary>
    public class ConcurrentMeterConnection : IConcurrentMeterConnection
    {
        private readonly IMeterConnection _connection;
        private readonly SemaphoreSlim _access = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancelled by Close and Dispose to evict callers waiting in WaitForTurn; Open swaps in a
        /// fresh source so a reopened connection accepts work again.
        /// </summary>
        private CancellationTokenSource _closing = new CancellationTokenSource();

        public ConcurrentMeterConnection(IMeterConnection connection)
        {
            _connection = connection;
        }

        public event EventHandler ConnectionChanged;
        public event ConcurrentMeterStreamDelegate ValuesRead;
        public event ConcurrentMeterStreamDelegate ValuesWritten;

        public bool IsOpened => _connection.IsOpened;

        public async Task Open()
        {
            _closing = new CancellationTokenSource();
            // Task.Run moves the open off the caller's thread and awaits it fully, so
            // ConnectionChanged fires only after the open completes.
            await Task.Run(() => _connection.Open()).ConfigureAwait(false);
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task Close(TimeSpan? timeout = null)
        {
            // Cancelling first wakes queued waiters so they throw, leaving the slot for Close once
            // the running request finishes.
            _closing.Cancel();
            // With a timeout, the link is closed even if the slot was not obtained; entered
            // records this so the slot is released only when it was taken.
            var entered = await _access.WaitAsync(timeout ?? Timeout.InfiniteTimeSpan).ConfigureAwait(false);
            try
            {
                _connection.Close();
            }
            finally
            {
                if (entered)
                {
                    _access.Release();
                }
            }

            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public Task Validate(CancellationToken token)
        {
            return Enqueue(new MeterValidationRequestTask(token), token);
        }

        public async Task ReadAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, CancellationToken token = default)
        {
            await Enqueue(new DeviceReadRequestTask(slaveId, registerId, length, buffer, bufferStartIndex, token), token).ConfigureAwait(false);
            // Fires only after a successful request, passing the same buffer the request was
            // given.
            ValuesRead?.Invoke(this, registerId, buffer);
        }

        public async Task WriteAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, bool verify, CancellationToken token)
        {
            await Enqueue(new DeviceWriteRequestTask(slaveId, registerId, length, buffer, bufferStartIndex, verify, token), token).ConfigureAwait(false);
            ValuesWritten?.Invoke(this, registerId, buffer);
        }

        /// <summary>
        /// Takes the slot and keeps it: every other request waits until the returned stream is
        /// disposed. A null task is passed because no request is queued yet.
        /// </summary>
        public async Task<IExclusiveConcurrentMeterStream> Cupture(CancellationToken token)
        {
            await WaitForTurn(null, token).ConfigureAwait(false);
            return new ExclusiveStream(this, true);
        }

        public void Dispose()
        {
            _closing.Cancel();
            _connection.Dispose();
        }

        private async Task Enqueue(DeviceTask task, CancellationToken token)
        {
            // WaitForTurn returns only with the slot held, so the finally below releases exactly
            // the slot this call took; if waiting throws, nothing is released.
            await WaitForTurn(task, token).ConfigureAwait(false);
            try
            {
                await Execute(task).ConfigureAwait(false);
            }
            finally
            {
                _access.Release();
            }
        }

        private async Task WaitForTurn(DeviceTask task, CancellationToken token)
        {
            // Checked before waiting, so calls on a closed connection fail at once rather than
            // queue.
            if (!IsOpened)
            {
                throw new MeterConnectionException(ModbusResources.ConnectionClosed);
            }

            // The closing token is read once, so a waiter stays tied to the open it started under;
            // a later Open's new source does not rescue it.
            var closing = _closing.Token;
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token, closing))
            {
                try
                {
                    await _access.WaitAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (closing.IsCancellationRequested)
                {
                    // Only closing becomes MeterConnectionException; cancellation through the
                    // caller's own token passes through as OperationCanceledException. The pending
                    // request is cancelled before the throw.
                    task?.Cancel();
                    throw new MeterConnectionException(ModbusResources.TaskWasRemoved);
                }
            }
        }

        private Task Execute(DeviceTask task)
        {
            // Checked again because the connection may have closed while the caller waited for the
            // slot.
            if (!IsOpened)
            {
                throw new MeterConnectionException(ModbusResources.ConnectionClosed);
            }

            return Task.Run(async () =>
            {
                // Awaiting task.Task after execution surfaces the outcome stored on the request,
                // so its failure or cancellation propagates to the caller.
                await task.ExecuteAndSetResult(_connection).ConfigureAwait(false);
                await task.Task.ConfigureAwait(false);
            });
        }

        private sealed class ExclusiveStream : IExclusiveConcurrentMeterStream
        {
            private readonly ConcurrentMeterConnection _owner;
            /// <summary>
            /// True only for the stream that took the slot; nested streams get false, so disposing
            /// them never releases it.
            /// </summary>
            private bool _release;

            public ExclusiveStream(ConcurrentMeterConnection owner, bool release)
            {
                _owner = owner;
                _release = release;
            }

            public event ConcurrentMeterStreamDelegate ValuesRead;
            public event ConcurrentMeterStreamDelegate ValuesWritten;

            /// <summary>
            /// Already holding the slot, a nested capture returns at once with a non-releasing
            /// stream; the token is ignored.
            /// </summary>
            public Task<IExclusiveConcurrentMeterStream> Cupture(CancellationToken token)
            {
                return Task.FromResult<IExclusiveConcurrentMeterStream>(new ExclusiveStream(_owner, false));
            }

            public async Task ReadAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, CancellationToken token = default)
            {
                // Calls Execute directly, bypassing the semaphore this stream already holds; the
                // token reaches only the request.
                await _owner.Execute(new DeviceReadRequestTask(slaveId, registerId, length, buffer, bufferStartIndex, token)).ConfigureAwait(false);
                ValuesRead?.Invoke(this, registerId, buffer);
                // Fires the stream's own subscribers, then the owner's, so connection-wide
                // listeners still see exclusive traffic.
                _owner.ValuesRead?.Invoke(_owner, registerId, buffer);
            }

            public async Task WriteAsync(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex, bool verify, CancellationToken token)
            {
                await _owner.Execute(new DeviceWriteRequestTask(slaveId, registerId, length, buffer, bufferStartIndex, verify, token)).ConfigureAwait(false);
                ValuesWritten?.Invoke(this, registerId, buffer);
                _owner.ValuesWritten?.Invoke(_owner, registerId, buffer);
            }

            public void Dispose()
            {
                if (_release)
                {
                    // Cleared before releasing, so a second Dispose cannot release the slot twice.
                    _release = false;
                    _owner._access.Release();
                }
            }
        }
    }
}
