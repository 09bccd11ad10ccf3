/*
 * Reads many meter values with as few register requests as possible. Values are sorted by register
 * id and merged into touching or overlapping ranges, and one read per range is started
 * concurrently on the shared stream. Once all reads finish, each value is deserialized from its
 * slice of the range buffer. A read that throws while being started is logged and its group
 * emptied, so it contributes nothing; a read that faults later makes either public method throw
 * when the reads are awaited.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Logging;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Core.MeterReaders
{
    public class MeterValuesReader
    {
        private readonly IConcurrentMeterStream _stream;
        private readonly IMeterSerializer _serializer;
        private readonly ILogger _logger;

        public MeterValuesReader(IConcurrentMeterStream stream, IMeterSerializer serializer, ILoggerFactory loggerFactory)
        {
            _stream = stream;
            _serializer = serializer;
            // The logger is used only when starting a read throws synchronously.
            _logger = loggerFactory.Create(GetType());
        }

        /// <summary>
        /// Reads a bulk of MeterValues without returning values
        /// </summary>
        public async Task SendBulkReadRequest(IEnumerable<BasicMeterValue> values, ushort slaveId, CancellationToken token)
        {
            // Awaiting WhenAll rethrows if any group read faulted or was canceled.
            IList<Task> tasks = SendBulkReadRequest(UpdateRequests(values), slaveId, token);
            await Task.WhenAll(tasks);

            var exception = tasks.FirstOrDefault(t => t.IsFaulted)?.Exception;
            foreach (var task in tasks)
            {
                task.Dispose();
            }

            if (exception != null)
            {
                throw exception.InnerException ?? exception;
            }
        }

        /// <summary>
        /// Values come back ordered by register id; groups emptied by a failed start add nothing,
        /// and a faulted or canceled read makes the whole call throw at the WhenAll.
        /// </summary>
        public async Task<List<BasicMeterValue>> UpdateRegisters(IEnumerable<BasicMeterValue> values, ushort slaveId, CancellationToken token)
        {
            List<GroupedMeterValueRequest> requests = UpdateRequests(values);
            IList<Task> tasks = SendBulkReadRequest(requests, slaveId, token);
            // Capacity is preset to the total number of grouped values.
            var readValues = new List<BasicMeterValue>(requests.Sum(r => r.Values.Count));

            await Task.WhenAll(tasks).ConfigureAwait(false);

            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i].Status == TaskStatus.RanToCompletion)
                {
                    // tasks and requests share indexes because one task is added per request, in
                    // order.
                    var request = requests[i];
                    foreach (BasicMeterValue value in request.Values)
                    {
                        // Position inside the group buffer; a group starting at register 100 and a
                        // value at 103 of size 2 use buffer[3] and buffer[4].
                        int offset = value.RegisterId - request.Request.Offset;
                        if (offset + value.Size <= request.Request.Buffer.Length)
                        {
                            _serializer.Deserialize(value, request.Request.Buffer, offset);
                            readValues.Add(value);
                        }
                    }
                }
            }
            return readValues;
        }

        /// <summary>
        /// Starts a new group only when a value begins after the current end, so adjacent and
        /// overlapping ranges merge; (10, size 2), (12, size 1), (20, size 2) give groups at 10
        /// with length 3 and at 20 with length 2.
        /// </summary>
        private List<GroupedMeterValueRequest> UpdateRequests(IEnumerable<BasicMeterValue> values)
        {
            var requests = new List<GroupedMeterValueRequest>();
            requests.Clear();
            // Null input yields no groups, so no reads are made.
            if (values == null)
            {
                return requests;
            }
            int? currentKey = default;
            int end = 0;
            var currentGroup = new List<BasicMeterValue>();

            // OrderBy is stable, so values at the same register keep their input order within the
            // group.
            foreach (var value in values.OrderBy(p => p.RegisterId).ToArray())
            {
                int valueEnd = value.RegisterId + value.Size;
                if (end < value.RegisterId || currentKey == null)
                {
                    if (currentKey != null)
                    {
                        requests.Add(new GroupedMeterValueRequest(currentKey.Value, end - currentKey.Value, currentGroup));
                    }
                    currentGroup = new List<BasicMeterValue>();
                    currentKey = value.RegisterId;
                    end = valueEnd;
                }
                else if (end >= value.RegisterId)
                {
                    // A value lying inside the current range leaves it unchanged; with end 20, a
                    // value at 15 of size 2 keeps end at 20.
                    if (end < valueEnd)
                    {
                        end = valueEnd;
                    }
                }

                currentGroup.Add(value);
            }
            // Flushes the last open group, which the loop itself never adds.
            if (currentKey != null && currentGroup.Count > 0)
            {
                requests.Add(new GroupedMeterValueRequest(currentKey.Value, end - currentKey.Value, currentGroup));
            }
            return requests;
        }

        /// <summary>
        /// Starts every read without awaiting, so the groups are read concurrently; each request
        /// gets one task in the same position.
        /// </summary>
        private IList<Task> SendBulkReadRequest(
            List<GroupedMeterValueRequest> requests,
            ushort slaveId,
            CancellationToken token)
        {
            var tasks = new List<Task>(requests.Count);

            foreach (var request in requests)
            {
                try
                {
                    var task = _stream.ReadAsync(slaveId, request.Request.Offset, request.Request.Length, request.Request.Buffer, 0, token);
                    tasks.Add(task);
                }
                catch (Exception e)
                {
                    // Only synchronous throws from starting the read end up here; clearing the
                    // values and adding a finished placeholder task keeps indexes aligned while
                    // the group yields nothing.
                    _logger.Error("Failed to read bulk values", e);
                    request.Values.Clear();
                    tasks.Add(Task.FromResult(0));
                }
            }
            return tasks;
        }

        /// <summary>
        /// One register range read: Offset is the first register id, Length the register count, and
        /// Buffer receives the data from index 0.
        /// </summary>
        public class MeterRequest
        {
            public int Offset
            {
                get;
                set;
            }

            public int Length
            {
                get;
                set;
            }

            public ushort[] Buffer
            {
                get;
                set;
            }

            public MeterRequest(int registerId, int length, ushort[] buffer)
            {
                Offset = registerId;
                Length = length;
                Buffer = buffer;
            }

            public override string ToString()
            {
                return $"Offset: {Offset}, Length: {Length}";
            }
        }

        /// <summary>
        /// Pairs a range read with the values it covers; the buffer is allocated at the range
        /// length.
        /// </summary>
        private class GroupedMeterValueRequest
        {
            public MeterRequest Request { get; }
            public List<BasicMeterValue> Values { get; }
            public GroupedMeterValueRequest(int start, int length, List<BasicMeterValue> values)
            {
                Request = new MeterRequest(start, length, new ushort[length]);
                Values = values;
            }
        }
    }
}
