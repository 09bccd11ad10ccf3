/*
 * Models one meter reached over a shared connection and keeps its current and past state in a
 * MeterStateContainer. The constructor builds helpers over that same connection, and all register
 * reads and writes go through them. Each successful read or write raises StateChanged with
 * State.Current and the changed values, which is what MeterLogManager listens to.
 * CheckVerificationParameters compares identifying values read from the device with the stored
 * ones and throws on a mismatch. Connection changes are re-raised as ConnectionChaged with the
 * model as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Contracts.Messages;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.IO;
using InstrumentManager.Core.Logging;
using InstrumentManager.Core.MeterReaders;
using InstrumentManager.Core.Models.DiagnosticSignalModels;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;

namespace InstrumentManager.Core.Models
{
    public class MeterModel : IDeviceModel
    {
        private readonly IConcurrentMeterConnection _connection;
        private readonly MeterValuesReader _reader;
        private readonly MeterValueStreamAdaptor _streamAdaptor;
        private readonly DiagnosticSignalReader _diagnosticSignalReader;

        public event EventHandler ConnectionChaged;
        public event Action<MeterStateChangedMessage> StateChanged;
        public string Name { get; set; }


        public MeterModel(MeterStateContainer stateContainer, IConcurrentMeterConnection connection, IMeterSerializer serializer, ILoggerFactory loggerFactory)
        {
            State = stateContainer;

            _connection = connection;
            _reader = new MeterValuesReader(_connection, serializer, loggerFactory);
            _streamAdaptor = new MeterValueStreamAdaptor(_connection, serializer);
            _diagnosticSignalReader = new DiagnosticSignalReader(_connection, serializer, TimeSpan.FromSeconds(3));
            _connection.ConnectionChanged += OnConnectionChanged;
        }


        public MeterStateContainer State { get; set; }
        public SiteInformation SiteInformation => State.Current.SiteInformation;
        public Task Connect()
        {
            return _connection.Open();
        }

        public void Disconnect()
        {
            _connection.Close(TimeSpan.FromSeconds(30));
        }

        public async Task<string> ReadParameterVersion(ushort slaveId, CancellationToken token)
        {
            // Only the parameter-version register is refreshed, and the version string is then
            // taken from State.Current.
            var paramVersion = State.Current.TryGetValue<BasicMeterValue>(ModbusGroups.Status.ParamVersion);
            await _reader.UpdateRegisters(new[] {paramVersion}, slaveId, token).ConfigureAwait(false);

            return State.Current.GetParameterVersion();
        }

        public async Task CheckVerificationParameters(ushort slaveId, CancellationToken token)
        {
            // Four identifying values are captured: flow cell type, electronics serial, meter body
            // serial and parameter CRC.
            var serialsParam = State.Current.TryGetParameter(ModbusGroups.Status.MeterSerialNums);

            var flowCellType = State.Current.GetValue(ModbusGroups.FlowCell.Type);
            var electronicsSerial = serialsParam.TryGetValue<BasicMeterValue>(ModbusIndexes.MeterSerial.ElectronicsSerial);
            var meterSerial = serialsParam.TryGetValue<BasicMeterValue>(ModbusIndexes.MeterSerial.MeterbodySerial);
            var paramCRC = State.Current.GetValue(ModbusGroups.Status.ParamCRC);

            var expected = new[] {
                new NamedBasicMeterValue(MeterResources.FlowCellType, flowCellType),
                new NamedBasicMeterValue(MeterResources.ElectronicSerialNumber, electronicsSerial),
                new NamedBasicMeterValue(MeterResources.MeterSerialNumber, meterSerial),
                new NamedBasicMeterValue(MeterResources.ParameterCRC, paramCRC),
            };

            // The read targets the values in actual, a clone of expected; the two sets are then
            // compared in order by their ToString(null, null) text.
            var actual = CloningService.Clone(expected);
            var updatedValues = await _reader.UpdateRegisters(actual.Select(v => v.Value), slaveId, token).ConfigureAwait(false);

            if (!expected.Select(v => v.Value.ToString(null, null)).SequenceEqual(actual.Select(v => v.Value.ToString(null, null))))
            {
                // On any difference, the exception carries every expected entry but only those
                // actual entries whose value object the read returned, matched by reference;
                // StateChanged is not raised.
                var exception = new MeterVerificationException(MeterExceptionResources.ConnectedDeviceDifferent)
                {
                    ExpectedObject = expected,
                    ActualObject = actual.Where(input => updatedValues.Any(output => ReferenceEquals(output, input.Value)))
                        .ToArray()
                };

                throw exception;
            }

            // After verification passes, the values just read are reported like any other read.
            OnValuesRead(updatedValues);
        }

        public async Task ReadValues(bool readOnly, ushort slaveId, CancellationToken token)
        {
            // Parameters without values are skipped; when readOnly is true, those marked
            // IsReadOnly are excluded as well.
            var parameters = State.Current.ParameterGroups.SelectMany(g => g.Parameters)
                .Where(p => p.Values != null && p.Values.Length != 0);
            if (readOnly)
            {
                parameters = parameters.Where(p => !p.IsReadOnly);
            }

            var values = parameters.SelectMany(p => p.Values);

            // GetResult inside the continuation rethrows a failed read, so StateChanged fires only
            // after success; a cancelled token cancels the continuation.
            await _reader.UpdateRegisters(values, slaveId, token)
                .ContinueWith(t => OnValuesRead(t.GetAwaiter().GetResult()), token)
                .ConfigureAwait(false);
        }

        public Task Write(BasicMeterValue value, ushort slaveId, CancellationToken token)
        {
            // Follows the ReadValues pattern: a failed write is rethrown from GetResult, and only
            // on success does StateChanged report this single value.
            return _streamAdaptor.Write(value, slaveId, token)
                .ContinueWith(t => { t.GetAwaiter().GetResult(); OnValuesRead(new[]{value}); }, token);
        }


        public async Task<DiagnosticSignalContainer> ReadDiagnosticSignal(ushort slaveId, SignalType signalType, PathType pathType, CancellationToken token)
        {
            // The reader gets the cloned first value of each detection data entry and the default
            // signal point count.
            var info = new DiagnosticSignalInfo()
            {
                PointsNumber = ModbusType.SIGNAL_DEFAULT_NUM_POINTS,
                SignalType = signalType,
                PathType = pathType,
                DetectionData = State.Current.DetectionData.Select(item => new NamedBasicMeterValue(item.Name, CloningService.Clone(item.Values[0]))).ToList()
            };

            return await _diagnosticSignalReader.Read(info, slaveId, token).ConfigureAwait(false);
        }


        private void OnValuesRead(ICollection<BasicMeterValue> changedValues)
        {
            var message = new MeterStateChangedMessage(State.Current, changedValues);
            StateChanged?.Invoke(message);
        }

        /// <summary>
        /// Returns false when no connection is set, as well as when the connection is closed.
        /// </summary>
        public bool IsConnected => _connection?.IsOpened ?? false;

        private void OnConnectionChanged(object sender, EventArgs eventArgs)
        {
            ConnectionChaged?.Invoke(this, EventArgs.Empty);
        }
    }
}
