/*
 * Captures a diagnostic signal from a meter over a Modbus register stream. Read builds a fresh
 * container stamped with the current UTC time and a deep copy of the request parameters, then
 * Update does the work. Holding the stream exclusively, it writes point count, signal type and
 * path mask, sends the diagnostic command, and polls the control register until the AB/BA flag
 * appears. It then reads the AB and BA sample blocks, waits for the detection-data flag, and
 * finally reads and deserializes any requested detection values. Either poll throws
 * TimeoutException once the configured timeout passes.
 */
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.Models.DiagnosticSignalModels;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Core.MeterReaders
{
    public class DiagnosticSignalReader
    {
        private readonly IConcurrentMeterStream _stream;
        private readonly IMeterSerializer _serializer;
        /// <summary>
        /// Bounds each polling loop on its own, measured from that loop's start, so a full Update
        /// can take about twice this plus read time.
        /// </summary>
        private readonly TimeSpan _timeout;

        public DiagnosticSignalReader(IConcurrentMeterStream stream, IMeterSerializer serializer, TimeSpan timeout)
        {
            _stream = stream;
            _serializer = serializer;
            _timeout = timeout;
        }

        public async Task<DiagnosticSignalContainer> Read(DiagnosticSignalInfo input, ushort slaveId, CancellationToken token)
        {
            // Ab and Ba start empty, so Update allocates arrays sized to PointsNumber unless
            // PointsNumber is 0.
            var data = new DiagnosticSignalContainer()
            {
                Date = TimeService.Default.GetCurrentUtcTime(),
                Parameters = CloningService.Clone(input),
                Ab = new ushort[0],
                Ba = new ushort[0]
            };
            await Update(data, slaveId, token).ConfigureAwait(false);
            return data;
        }

        public async Task Update(DiagnosticSignalContainer diagnosticSignal, ushort slaveId, CancellationToken token)
        {
            // The captured handle is kept for the whole setup, command, polling and read sequence,
            // and is disposed at the end of the using block even on timeout or cancellation.
            using (IExclusiveConcurrentMeterStream exclusiveStream = await _stream.Cupture(token).ConfigureAwait(false))
            {
                token.ThrowIfCancellationRequested();

                var valueStream = new MeterValueStreamAdaptor(exclusiveStream, _serializer);
                // Capture parameters go out before the command register; the ushort casts keep
                // only the low 16 bits of each value.
                await valueStream.Write(slaveId, ModbusGroups.DataOutput.SigNumPoints, (ushort)diagnosticSignal.Parameters.PointsNumber, token).ConfigureAwait(false);
                await valueStream.Write(slaveId, ModbusGroups.DataOutput.SigTypes, (ushort)diagnosticSignal.Parameters.SignalType, token).ConfigureAwait(false);
                await valueStream.Write(slaveId, ModbusGroups.DataOutput.SigPathMask, (ushort)diagnosticSignal.Parameters.PathType, token).ConfigureAwait(false);

                // AbBa is always requested; the detection flag is added only when DetectionData is
                // present, giving AbBa | DetectionDataRequested.
                var command = MeterDiagnosticState.AbBa;
                if (diagnosticSignal.Parameters.DetectionData != null)
                {
                    command |= MeterDiagnosticState.DetectionDataRequested;
                }

                await valueStream.Write(slaveId, ModbusType.MB_DIAG_CONTROL_REG, (ushort)command, token).ConfigureAwait(false);

                // A single reusable register value that each poll refreshes from the control
                // register.
                var status = new MeterUInt16(ModbusType.MB_DIAG_CONTROL_REG, 0);
                var sw = System.Diagnostics.Stopwatch.StartNew();
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    await Task.Delay(100, token).ConfigureAwait(false);
                    // ContinueWith turns a faulted read into a completed task, so a failed poll
                    // leaves status as it was and the loop tries again until the timeout.
                    await valueStream.Read(status, slaveId, token).ContinueWith(b => b.IsCompleted, token).ConfigureAwait(false);

                    // Polls every 100 ms; with a 5 s timeout, for example, it gives up after about
                    // 50 reads without the AbBa bit.
                    if (((MeterDiagnosticState)status.Value).HasFlag(MeterDiagnosticState.AbBa))
                    {
                        break;
                    }
                    else
                    {
                        if (sw.Elapsed > _timeout)
                        {
                            throw new TimeoutException("DiagnosticSignalReader did not receive response in time");
                        }
                    }
                }

                // A caller-supplied array is reused only when its length already equals
                // PointsNumber; otherwise a new one replaces it.
                if (diagnosticSignal.Ab == null || diagnosticSignal.Ab.Length != diagnosticSignal.Parameters.PointsNumber)
                {
                    diagnosticSignal.Ab = new ushort[diagnosticSignal.Parameters.PointsNumber];
                }
                // Reads PointsNumber registers starting at the AB signal register straight into
                // the array from index 0.
                var request = exclusiveStream.ReadAsync(slaveId, ModbusType.SIGNAL_START_REGISTER_AB, diagnosticSignal.Ab.Length, diagnosticSignal.Ab, 0, token);
                await request.ConfigureAwait(false);
                request.Dispose();

                if (diagnosticSignal.Ba == null || diagnosticSignal.Ba.Length != diagnosticSignal.Parameters.PointsNumber)
                {
                    diagnosticSignal.Ba = new ushort[diagnosticSignal.Parameters.PointsNumber];
                }
                using (var request2 = exclusiveStream.ReadAsync(slaveId, ModbusType.SIGNAL_START_REGISTER_BA, diagnosticSignal.Ba.Length, diagnosticSignal.Ba, 0, token))
                {
                    await request2.ConfigureAwait(false);
                }

                // Restarting gives the detection-data wait its own full timeout.
                sw.Restart();
                // This wait runs even when no detection data was requested, so the meter must
                // raise DetectionDataReady in that case too or the call times out.
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    await Task.Delay(100, token).ConfigureAwait(false);
                    await valueStream.Read(status, slaveId, token).ContinueWith(c => c.IsCompleted, token).ConfigureAwait(false);

                    if (((MeterDiagnosticState)status.Value).HasFlag(MeterDiagnosticState.DetectionDataReady))
                    {
                        break;
                    }
                    else
                    {
                        if (sw.Elapsed > _timeout)
                        {
                            throw new TimeoutException("DiagnosticSignalReader did not receive response in time");
                        }
                    }
                }
                if (diagnosticSignal.Parameters.DetectionData != null)
                {

                    // Detection values are read as one block whose length is the sum of their
                    // sizes; sizes 2, 1 and 4 give a 7-register read.
                    var signalBuffer = new ushort[diagnosticSignal.Parameters.DetectionData.Sum(x => x.Value.Size)];
                    using (var request2 = exclusiveStream.ReadAsync(slaveId, ModbusType.MB_DIAG_DETECTION_DATA_START_REG, signalBuffer.Length, signalBuffer, 0, token))
                    {
                        await request2.ConfigureAwait(false);
                    }
                    int offset = 0;
                    // Values are unpacked in the collection's enumeration order at a running
                    // offset (0, 2, 3 for the sizes above), so that order must match the meter's
                    // register layout.
                    foreach (var t in diagnosticSignal.Parameters.DetectionData)
                    {
                        _serializer.Deserialize(t.Value, signalBuffer, offset);
                        offset += t.Value.Size;
                    }
                }
            }
        }
    }
}
