/*
 * Maps meter registers onto a byte stream that subclasses create, with register r stored at byte
 * offset 2r. Open creates the stream once, and Close or Dispose drops it. Either change raises
 * ConnectionChanged. Read and Write need Open to have been called first, because Stream is null
 * until then.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using InstrumentManager.Contracts;

namespace InstrumentManager.Core.IO
{
    public abstract class StreamMeterConnection : IMeterConnection
    {
        public event EventHandler ConnectionChanged;
        public Stream Stream { get; private set; }

        public Task Open()
        {
            // Opening again while a stream exists does nothing and raises no event.
            if (Stream == null)
            {
                Stream = CreateStream();
                ConnectionChanged?.Invoke(this, EventArgs.Empty);
            }

            return Task.CompletedTask;
        }

        public void Close()
        {
            Dispose();
        }

        public virtual bool IsOpened => Stream != null;

        public virtual async Task Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            // For example, registerId 10 with length 3 seeks to byte 20 and reads 6 bytes.
            var pos = registerId * 2;
            var buf = new byte[length * 2];
            Stream.Position = pos;
            await Stream.ReadAsync(buf, 0, buf.Length);
            // BlockCopy copies raw bytes into the ushort array, so each register's byte order
            // follows the platform's endianness. The destination offset is in bytes, which is why
            // it is doubled.
            Buffer.BlockCopy(buf, 0, buffer, bufferStartIndex * 2, buf.Length);
        }

        public virtual async Task Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            var pos = registerId * 2;
            var buf = new byte[length * 2];
            // This copies out the caller's slice before seeking, mirroring the layout that Read
            // uses.
            Buffer.BlockCopy(buffer, bufferStartIndex * 2, buf, 0, buf.Length);
            Stream.Position = pos;
            await Stream.WriteAsync(buf, 0, buf.Length);
        }

        public virtual void Validate()
        {
        }

        protected abstract Stream CreateStream();

        public void Initialize()
        {
        }

        public virtual void Dispose()
        {
            Stream?.Dispose();
            Stream = null;
            // The event fires even when no stream was open, so repeated Close calls each notify
            // subscribers.
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
