/*
 * Simulates a Modbus meter in memory. At construction a 0xffff-entry register array is filled from
 * the parameter container. Once opened, a background loop replays a CSV log into those registers
 * one row at a time. ReadHeaders maps each header column of the form name[index] to a parameter
 * value object, ReadBody parses a row's cells into those objects, and WriteParameter serializes
 * each object into its registers. Read and Write only copy between caller buffers and the array,
 * holding a lock on the array, so one copy does not interleave with replay writes.
 * SimulationModeConcurrentConnection wraps one instance and forwards open, close and dispose to
 * it.
 */
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Contracts;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;
using IMeterConnection = InstrumentManager.Contracts.IMeterConnection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace InstrumentManager.Core.IO
{
    public class SimulationModeConnection : IMeterConnection, IDisposable
    {
        /// <summary>
        /// Filled in this order: default formatting culture, then invariant, then every installed
        /// culture. Each separator is kept for the first culture that has it.
        /// </summary>
        private static readonly Dictionary<string, CultureInfo> delimiters = new Dictionary<string, CultureInfo>();
        static SimulationModeConnection()
        {
            var c1 = Formatting.Default;
            var c2 = Formatting.Invariant;
            delimiters[c1.TextInfo.ListSeparator] = c1;
            if (!delimiters.ContainsKey(c2.TextInfo.ListSeparator))
            {
                delimiters[c2.TextInfo.ListSeparator] = c2;
            }
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (var cultureInfo in cultures)
            {
                if (!delimiters.ContainsKey(cultureInfo.TextInfo.ListSeparator))
                {
                    delimiters[cultureInfo.TextInfo.ListSeparator] = cultureInfo;
                }
            }
        }

        private readonly ModbusMeterSerializer serializer;

        private Stream _log;
        private readonly ParameterContainerDto _parameters;
        private readonly StreamReader _reader;
        /// <summary>
        /// Maps a header column index to the parameter value object that column updates.
        /// ReadHeaders fills it, and ReadBody mutates these same objects for every row.
        /// </summary>
        private readonly Dictionary<int, NumericMeterValue> _loggedValues = new Dictionary<int, NumericMeterValue>();
        /// <summary>
        /// Fallback separator, used when no known list separator occurs in the header row.
        /// </summary>
        private string csvDelimeter = ",";
        private ushort[] _data;
        private ushort _slaveId = 1;
        private CancellationTokenSource cts;

        /// <summary>
        /// The log stream must be seekable, since it is rewound here, at each replay start and at
        /// end of file. Every parameter with a positive ModbusId is written as slave 1 before any
        /// replay.
        /// </summary>
        public SimulationModeConnection(ParameterContainerDto parameters, Stream log, ushort[] data = null)
        {
            serializer = new ModbusMeterSerializer();
            log.Seek(0, SeekOrigin.Begin);
            _parameters = parameters;
            _log = log;
            _reader = new StreamReader(_log);
            // A supplied array is kept as is, not copied, so the caller's array holds the
            // simulated registers.
            _data = data ?? new ushort[0xffff];
            WriteParameters(parameters, _slaveId);
        }

        public void Dispose()
        {
            Close();
            _log?.Dispose();
            _log = null;
            _data = null;
        }

        public event EventHandler ConnectionChanged;

        /// <summary>
        /// Cancels any earlier replay before starting a new one. StartSimulation is not awaited, so
        /// it keeps running after Open returns and stops only when its token is cancelled by Close
        /// or a later Open.
        /// </summary>
        public Task Open()
        {
            if (IsOpened)
            {
                return Task.CompletedTask;
            }
            cts?.Cancel();
            cts = new CancellationTokenSource();
            StartSimulation().ConfigureAwait(false);
            IsOpened = true;
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public void Close()
        {
            cts?.Cancel();
            IsOpened = false;
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsOpened { get; private set; }

        /// <summary>
        /// Copies length registers starting at registerId into buffer. Every slave id reads the
        /// same array, and indexes outside it throw from Array.Copy.
        /// </summary>
        public Task Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            lock (_data)
            {
                Array.Copy(_data, registerId, buffer, bufferStartIndex, length);
            }
            return Task.CompletedTask;
        }

        public Task Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            WriteInternal(slaveId, registerId, length, buffer, bufferStartIndex);
            return Task.CompletedTask;
        }

        private void WriteInternal(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex)
        {
            lock (_data)
            {
                Array.Copy(buffer, bufferStartIndex, _data, registerId, length);
            }     
        }

        public void Validate()
        {
        }

        public void Initialize()
        {
        }

        private async Task StartSimulation()
        {
            // The token is read before the first await, so this loop stays bound to the cts
            // created by the Open that started it.
            var token = cts.Token;
            _log.Seek(0L, SeekOrigin.Begin);
            // After a seek, the reader would otherwise still return text buffered from the old
            // position.
            _reader.DiscardBufferedData();
            await ReadHeaders().ConfigureAwait(false);
            var lastDate = default(DateTime);
            while (!token.IsCancellationRequested)
            {
                // Each pass writes one row and waits; the returned date feeds the next pass's
                // interval.
                lastDate = await Execute(lastDate, 1, token);
            }
        }

        /// <summary>
        /// Reads one line and applies it, wrapping to the stream start at end of file. It then
        /// waits for the time gap to the next row. Returns the row's date, default on an empty
        /// line, and DateTime.MinValue (equal to default) on any exception. That includes the
        /// OperationCanceledException that Task.Delay throws after Close. Either of the last two
        /// results makes the next wait 1000 ms.
        /// </summary>
        private async Task<DateTime> Execute(DateTime lastDate, ushort slaveId, CancellationToken token)
        {
            try
            {
                var line = await _reader.ReadLineAsync().ConfigureAwait(false);
                if (line == null)
                {
                    _log.Seek(0L, SeekOrigin.Begin);
                    line = await _reader.ReadLineAsync().ConfigureAwait(false);
                }
                if (string.IsNullOrEmpty(line))
                {
                    return default(DateTime);
                }
                var nextDate = ReadBody(line, slaveId);
                // Example: lastDate 10:00:00 and a row dated 10:00:02 give 2000 ms. The first row,
                // or a date earlier than the last, gives 1000 ms.
                var interval = lastDate == default(DateTime) || nextDate < lastDate
                    ? 1000
                    : (int)(nextDate - lastDate).TotalMilliseconds;
                // Equal dates or a gap over 10 s fall back to 5000 ms, so two rows 30 s apart
                // replay 5 s apart.
                if (interval <= 0 || interval > 10000)
                {
                    interval = 5000;
                }
                await Task.Delay(interval, token).ConfigureAwait(false);
                return nextDate;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        private async Task ReadHeaders()
        {
            try
            {
                var headerRow = await _reader.ReadLineAsync().ConfigureAwait(false);
                // Takes the first separator, in the dictionary's enumeration order, that occurs
                // anywhere in the header row.
                var d = delimiters.FirstOrDefault(x => headerRow.Contains(x.Key));
                if (d.Key != null)
                {
                    csvDelimeter = d.Key;
                }
                var l = headerRow.Split(new[] { csvDelimeter }, StringSplitOptions.None);

                // Example: "Flow[2]" yields name "Flow" and index 2. A column without a bracketed
                // index is not mapped, and its cells are skipped.
                var regex = new Regex(@"(?<modbus>.*?)\[(?<index>\d+)\]");
                // Column 0 holds the timestamp, so mapping starts at 1.
                for (int i = 1; i < l.Length; i++)
                {
                    string name;
                    var row = l[i];
                    var match = regex.Match(row);
                    if (match.Success)
                    {
                        name = match.Groups["modbus"].Value;
                        var index = int.Parse(match.Groups["index"].Value);
                        // Matches names ignoring case and skips parameters flagged DontLogValues.
                        // An unmatched name leaves its column unmapped.
                        var parameter = _parameters.ParameterGroups
                            .SelectMany(x => x.Parameters)
                            .FirstOrDefault(p =>
                                !((ParameterOptions)p.Options).HasFlag(ParameterOptions.DontLogValues)
                             && string.Equals(name, p.Name, StringComparison.OrdinalIgnoreCase));
                        if (parameter != null)
                        {
                            var parameterModel = parameter.FromDto();
                            // An index past Values throws, which ends the whole header pass in the
                            // catch, so later columns stay unmapped too.
                            var value = parameterModel.Values[index];
                            _loggedValues[i] = value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Header errors are only printed; replay continues with whichever columns were
                // mapped before the error.
                Console.WriteLine(x);
            }
        }

        /// <summary>
        /// Splits the row with the header's separator and parses column 0 as the date in
        /// ReportsCulture. For each mapped column whose cell parses, it stores the number and
        /// rewrites that value's registers. Cells that do not parse leave their registers
        /// unchanged.
        /// </summary>
        private DateTime ReadBody(string row, ushort slaveId)
        {
            var columns = row.Split(new[] { csvDelimeter }, StringSplitOptions.None);
            var date = columns[0].TryParseDate(Formatting.ReportsCulture);
            for (int i = 1; i < columns.Length; i++)
            {
                if (_loggedValues.TryGetValue(i, out var value) && TryReadValue(columns[i], out var v))
                {
                    value.Numeric = v;
                    WriteParameter(value, slaveId);
                }
            }
            return date;
        }

        private void WriteParameters(ParameterContainerDto param, ushort slaveId)
        {
            foreach (var @group in param.ParameterGroups)
            {
                foreach (var parameter in @group.Parameters)
                {
                    // Parameters with ModbusId 0 or below get no registers.
                    if (parameter.ModbusId > 0)
                    {
                        var model = parameter.FromDto();
                        foreach (var value in model.Values)
                        {
                            // For the FlowCell type parameter the first value is set to 1.0 before
                            // it is written, replacing the DTO value.
                            if (parameter.ModbusId == ModbusGroups.FlowCell.Type)
                            {
                                model.Values[0].Numeric = 1.0;
                            }
                            WriteParameter(value, slaveId);
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Serializes into a temporary array of value.Size registers, then copies that array to the
        /// value's RegisterId.
        /// </summary>
        private void WriteParameter(NumericMeterValue value, ushort slaveId)
        {
            var registers = new ushort[value.Size];
            serializer.Serialize(value, registers, 0);
            WriteInternal(slaveId, value.RegisterId, value.Size, registers, 0);
        }

        /// <summary>
        /// Example: "0x1A" parses as hex to 26. "12.5" is tried with ReportsCulture, then with
        /// TryParseNumeric. A converter exception yields false and 0.
        /// </summary>
        private static bool TryReadValue(string cell, out double value)
        {
            try
            {
                if (cell.StartsWith("0x"))
                {
                    value = (int)(new Int32Converter().ConvertFromString(cell) ?? 0);
                    return true;
                }
                return double.TryParse(cell, NumberStyles.Float, Formatting.ReportsCulture, out value) || cell.TryParseNumeric(out value);
            }
            catch
            {
                value = 0;
                return false;
            }
        }
    }

    /// <summary>
    /// Exposes a SimulationModeConnection as an IConcurrentMeterConnection. Open and Close raise
    /// this wrapper's ConnectionChanged after the inner connection raises its own.
    /// </summary>
    public class SimulationModeConcurrentConnection : SimulationModeExclusiveConcurrentMeterStream, IConcurrentMeterConnection
    {
        public SimulationModeConcurrentConnection(SimulationModeConnection connection)
            : base(connection)
        {
        }

        public event EventHandler ConnectionChanged;

        /// <summary>
        /// Completes at once unless the token is already cancelled.
        /// </summary>
        public Task Validate(CancellationToken token)
        {
            return Task.Delay(0, token);
        }

        public Task Open()
        {
            Connection.Open();
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task Close(TimeSpan? timeout = null)
        {
            Connection.Close();
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
            return Task.Delay(0);
        }

        public bool IsOpened => Connection.IsOpened;
        
        /// <summary>
        /// Disposes the base first, then the wrapped connection, which cancels replay and disposes
        /// the log stream.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Connection.Dispose();
        }
    }
}
