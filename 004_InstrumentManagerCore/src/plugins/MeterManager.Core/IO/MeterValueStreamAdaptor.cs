/*
 * Converts between typed meter values and raw register arrays on a concurrent meter stream. For a
 * read, it sizes a buffer from the value, reads that many registers, then lets the serializer fill
 * the value. For a write, the serializer fills the buffer first and then the stream writes it. The
 * typed helpers build the matching value object and unwrap its Value.
 */
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.IO
{
    public class MeterValueStreamAdaptor
    {
        private readonly IConcurrentMeterStream _stream;
        private readonly IMeterSerializer _serializer;

        public MeterValueStreamAdaptor(IConcurrentMeterStream stream, IMeterSerializer serializer)
        {
            _stream = stream;
            _serializer = serializer;
        }

        public async Task Read(BasicMeterValue value, ushort slaveId, CancellationToken token)
        {
            // The value's Size is its register count, so a 32-bit value such as MeterUInt32 would
            // need a two-element buffer.
            var buffer = new ushort[value.Size];
            var task = _stream.ReadAsync(slaveId, value.RegisterId, value.Size, buffer, 0, token);
            await task.ConfigureAwait(false);
            // The task has finished at this point, so disposing it here is allowed.
            task.Dispose();
            // The value is only deserialized after the read succeeds; if the read fails, the value
            // is left unchanged.
            _serializer.Deserialize(value, buffer, 0);
        }


        public async Task<T> Read<T>(ushort slaveId, int registerId, CancellationToken token) where T : BasicMeterValue, new()
        {
            var value = new T
            {
                RegisterId = registerId
            };

            // The inner Read sets the register at construction and returns a task that is awaited
            // and then disposed.
            using (var t = Read(value, slaveId, token))
            {
                await t.ConfigureAwait(false);
            }

            return value;
        }


        public Task Write(BasicMeterValue value, ushort slaveId, CancellationToken token, bool verify = false)
        {
            var buffer = new ushort[value.Size];
            // The value is serialized before the write, so an exception in the serializer stops
            // the stream from being touched.
            _serializer.Serialize(value, buffer, 0);
            return _stream.WriteAsync(slaveId, value.RegisterId, value.Size, buffer, 0, verify, token);
        }

        public Task Write(ushort slaveId, int registerId, ushort value, CancellationToken token)
        {
            // These typed overloads never request verification; only the BasicMeterValue overload
            // can pass verify as true.
            return Write(new MeterUInt16(registerId, value), slaveId, token);
        }

        public Task Write(ushort slaveId, int registerId, short value, CancellationToken token)
        {
            return Write(new MeterInt16(registerId, value), slaveId, token);
        }

        public Task Write(ushort slaveId, int registerId, uint value, CancellationToken token)
        {
            return Write(new MeterUInt32(registerId, value), slaveId, token);
        }

        public Task Write(ushort slaveId, int registerId, int value, CancellationToken token)
        {
            return Write(new MeterInt32(registerId, value), slaveId, token);
        }

        public Task Write(ushort slaveId, int registerId, float value, CancellationToken token)
        {
            return Write(new MeterSingle(registerId, value), slaveId, token);
        }

        public Task<ushort> ReadUInt16(ushort slaveId, int registerId, CancellationToken token)
        {
            // GetAwaiter().GetResult() rethrows the read's original exception, so a failed read
            // faults the returned task instead of yielding a value.
            return Read<MeterUInt16>(slaveId, registerId, token).ContinueWith(t => t.GetAwaiter().GetResult().Value);
        }

        public Task<short> ReadInt16(ushort slaveId, int registerId, CancellationToken token)
        {
            return Read<MeterInt16>(slaveId, registerId, token).ContinueWith(t => t.GetAwaiter().GetResult().Value);
        }

        public Task<uint> ReadUInt32(ushort slaveId, int registerId, CancellationToken token)
        {
            return Read<MeterUInt32>(slaveId, registerId, token).ContinueWith(t => t.GetAwaiter().GetResult().Value);
        }

        public Task<int> ReadInt32(ushort slaveId, int registerId, CancellationToken token)
        {
            return Read<MeterInt32>(slaveId, registerId, token).ContinueWith(t => t.GetAwaiter().GetResult().Value);
        }

        public Task<float> ReadSingle(ushort slaveId, int registerId, CancellationToken token)
        {
            return Read<MeterSingle>(slaveId, registerId, token).ContinueWith(t => t.GetAwaiter().GetResult().Value);
        }
    }
}
