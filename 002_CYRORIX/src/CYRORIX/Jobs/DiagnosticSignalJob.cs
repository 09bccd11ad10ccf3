/*
 * Performs one diagnostic signal pass against a meter connection. It first copies the requested
 * point count, signal type and path mask into the matching parameter records held by the view
 * model. It then processes the parameter manager's write queue until the last queued message has
 * left it, and finally fills the A-B and B-A point buffers through Utils.ReadSignal. Start and
 * Stop come from BasicAsyncLongRunningJob, so Execute runs on a pool thread with that base's
 * token. The task completes after this single pass, or ends cancelled when a delay observes the
 * token.
 */
using InstrumentManager.Core.Contracts.Meters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CYRORIX.Helper;
using CYRORIX.modals;
using CYRORIX.ViewModel;

namespace CYRORIX.Jobs
{
    // DiagnosticSignalJob is responsible for reading and applying the signal to show
    public class DiagnosticSignalJob : BasicAsyncLongRunningJob
    {
        private readonly ParamManager _paramManager;
        private readonly IConcurrentMeterStream _connection;
        private readonly MainDeviceViewModel _viewModel;
        private ushort _slaveId;
        /// <summary>
        /// Null or empty text in any of these three settings leaves the matching parameter
        /// untouched.
        /// </summary>
        private string _pointsNumber;
        private string _sigType;
        private string _sigPathMask;
        private Hashtable _dataTable;
        /// <summary>
        /// Either buffer may be null, and that section is then not read.
        /// </summary>
        private IList<Point> _bufferAb;
        private IList<Point> _bufferBa;

        public DiagnosticSignalJob(
            IList<Point> bufferAb, 
            IList<Point> bufferBa, 
            ParamManager mParamManager, 
            IConcurrentMeterStream mConnection, 
            MainDeviceViewModel viewModel, 
            ushort slaveId,
            string pointsNumber,
            string sigType,
            string sigPathMask,
            Hashtable dataTable)
        {
            _bufferAb = bufferAb;
            _bufferBa = bufferBa;
            _paramManager = mParamManager;
            _connection = mConnection;
            _viewModel = viewModel;
            _slaveId = slaveId;
            _pointsNumber = pointsNumber;
            _sigType = sigType;
            _sigPathMask = sigPathMask;
            _dataTable = dataTable;
        }

        protected override Task Execute()
        {
            // Runs a single pass with detection data reading enabled, bound to the token of the
            // current Start call.
            return UpdateSignals(true, TokenSource.Token); 
        }

        /// <summary>
        /// UpdateSignals
        /// </summary>        
        public async Task UpdateSignals(bool readDetectionData, CancellationToken token)
        {
            // -------------------------------------------------------------------------
            //1. If PointsNumber was edited it will be processed in same way
            var modbusIdHash = _viewModel.ParamDataIDHash;

            // Get PointsNumber 
            if (!string.IsNullOrEmpty(_pointsNumber) &&
                 modbusIdHash.TryGetValue((ushort)ModbusGroups.DataOutput.SigNumPoints, out ParameterDataRecord pointsNumberParameter) && 
                 pointsNumberParameter.ValueList.Count > 0)
            {
                // Every element of the value list gets the same text, and elements that already
                // match are skipped. Only real differences reach the record's change handling,
                // which in ParameterDataRecord can queue a Modbus write.
                for (var index = 0; index < pointsNumberParameter.ValueList.Count; index++)
                {
                    if (pointsNumberParameter.ValueList[index] != _pointsNumber)
                    {
                        pointsNumberParameter.ValueList[index] = _pointsNumber;
                    }
                }
            }

            // Get SigTypes 
            if (!string.IsNullOrEmpty(_sigType) &&
                modbusIdHash.TryGetValue((ushort)ModbusGroups.DataOutput.SigTypes, out ParameterDataRecord sigTypesParameter) &&
                sigTypesParameter.ValueList.Count > 0 && 
                sigTypesParameter.ValueList[0] != _sigType)
            {
                // Unlike the neighbouring blocks, this one is skipped when the first element
                // already equals _sigType, and later elements then keep their values.
                for (var index = 0; index < sigTypesParameter.ValueList.Count; index++)
                {
                    if (sigTypesParameter.ValueList[index] != _sigType)
                    {
                        sigTypesParameter.ValueList[index] = _sigType;
                    }
                }
            }

            // Get SigPathMask 
            if (!string.IsNullOrEmpty(_sigPathMask) &&
                modbusIdHash.TryGetValue((ushort)ModbusGroups.DataOutput.SigPathMask, out ParameterDataRecord sigPathMaskParameter) &&
                sigPathMaskParameter.ValueList.Count > 0)
            {
                for (var index = 0; index < sigPathMaskParameter.ValueList.Count; index++)
                {
                    if (sigPathMaskParameter.ValueList[index] != _sigPathMask)
                    {
                        sigPathMaskParameter.ValueList[index] = _sigPathMask;
                    }
                }
            }

            //----------------------
            //2. Wait for all pending writes
            var lastEvent = _paramManager.mWriteMessageQ.LastOrDefault();
            // The last message queued at this moment serves as a marker. The loop processes the
            // queue under a lock on the connection and pauses 300 ms each time, until that message
            // is gone, which covers writes queued by the steps above. An empty queue skips the
            // loop.
            while (lastEvent != null && _paramManager.mWriteMessageQ.Contains(lastEvent))
            {
                lock (_connection)
                {
                    Utils.ProcessWriteMessageQueue(_paramManager, _connection, _viewModel, token);
                }
                // Cancelling the token makes this delay throw, which ends the pass before any
                // signal is read.
                await Task.Delay(300, token);
            }

            // Wait 300 msec
            await Task.Delay(300, token);

            //-----------------------------            
            //3. Read the amplitude message of section 'A-B'
            if (_bufferAb != null)
            {
                // The buffer stays locked while it is filled, so other code locking the same list
                // waits until the read returns.
                lock (_bufferAb)
                {
                    Utils.ReadSignal(_slaveId, _bufferAb, _connection, 40002, (ParamManager.ParameterGroup)_paramManager.mParameterGroupNameHash["SignalProc"], _dataTable, readDetectionData);
                }
            }

            //-----------------------------     
            //4. Read the amplitude message of section 'B-A'
            if (_bufferBa != null)
            {
                lock (_bufferBa)
                {
                    // Same read as above, with a different address argument and the B-A buffer.
                    Utils.ReadSignal(_slaveId, _bufferBa, _connection, 42050, (ParamManager.ParameterGroup)_paramManager.mParameterGroupNameHash["SignalProc"], _dataTable, readDetectionData);
                }
            }
        }
    }
}
