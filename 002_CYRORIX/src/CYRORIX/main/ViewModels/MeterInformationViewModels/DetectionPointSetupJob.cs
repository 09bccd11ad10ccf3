/*
 * Runs a detection point check over every path of a connected meter and records each step as a log
 * message. ExecuteAsync validates the settings and the connection, then writes the transducer Tw
 * into every value of the Tw parameter record. For each path it then reads the A-B and B-A signals
 * with a DiagnosticSignalJob and derives the intercepts and the path VoS from the detection data,
 * falling back to live data. Messages are added to Logs on the UI thread. When ExecuteAsync ends
 * it sets Status to true or false, raising StatusChanged; Cancel is observed before each path and
 * is handed to the signal read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Helper;
using CYRORIX.Jobs;
using CYRORIX.modals;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// An out-of-range VoS is logged as Warning but still fails the path, while intercept, setting
    /// and connection problems are logged as Error.
    /// </summary>
    public enum LogSeverity
    {
        Info,
        Warning,
        Error
    }

    public class DetectionPointSetupLogMessageCollection : ObservableCollection<DetectionPointSetupLogMessage>
    {
    }

    /// <summary>
    /// Detection point setup: programs the Tw of the selected transducer type into every path, reads the A-B/B-A
    /// signals with their detection data path by path and checks the detection point (its distance from the zoom
    /// window start) against the intercept limits and the VoS of the path against the AGA10 VoS.
    /// </summary>
    public class DetectionPointSetupJob
    {
        /// <summary>
        /// Both are handed as text to DiagnosticSignalJob for every path; only the path mask
        /// differs between paths.
        /// </summary>
        private const string PointsNumber = "500";
        private const string SignalTypes = "0x0003";

        private readonly MainDeviceViewModel _device;
        /// <summary>
        /// One source per job: once Cancel was called the token stays cancelled, so a later
        /// ExecuteAsync stops at its first path.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private bool? _status;

        public DetectionPointSetupJob(MainDeviceViewModel device, double vosAga10, TransducerTypeData transducerType,
            double interceptLimitMin, double interceptLimitMax, double vosTolerancePercent)
        {
            _device = device;
            VosAga10 = vosAga10;
            TransducerType = transducerType;
            InterceptLimitMin = interceptLimitMin;
            InterceptLimitMax = interceptLimitMax;
            VosTolerancePercent = vosTolerancePercent;
        }

        public double VosAga10 { get; }
        public TransducerTypeData TransducerType { get; }
        public double InterceptLimitMin { get; }
        public double InterceptLimitMax { get; }
        public double VosTolerancePercent { get; }

        public DetectionPointSetupLogMessageCollection Logs { get; } = new DetectionPointSetupLogMessageCollection();

        /// <summary>null while the job runs, true when every path passed, false otherwise.</summary>
        public bool? Status
        {
            get => _status;
            // No equality check: StatusChanged is raised on every assignment, on whichever thread
            // ExecuteAsync is running at that point.
            private set
            {
                _status = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler StatusChanged;

        public void Cancel()
        {
            _tokenSource.Cancel();
        }

        /// <summary>
        /// Cancellation and any other exception thrown in the body are caught, logged and end with
        /// Status false.
        /// </summary>
        public async Task ExecuteAsync()
        {
            var token = _tokenSource.Token;
            try
            {
                Log(LogSeverity.Info, string.Format(CultureInfo.InvariantCulture,
                    "Detection point setup: transducer {0} (Tw {1} us), VoS AGA10 {2:0.###} m/s, intercept limits {3}..{4}, VoS tolerance {5} %",
                    TransducerType?.Name, TransducerType?.Tw, VosAga10, InterceptLimitMin, InterceptLimitMax, VosTolerancePercent));

                // Errors are checked in order: settings first, then the connection state, then the
                // param manager and stream. Each later check runs only while error is still null,
                // so only the first problem is reported.
                var error = CheckSettings(VosAga10, TransducerType, InterceptLimitMin, InterceptLimitMax, VosTolerancePercent);
                if (error == null && _device?.IsConnected != true)
                    error = "Please connect the device first";
                var paramManager = _device?.ParamManager;
                var connection = _device?.Device as IConcurrentMeterStream;
                if (error == null && (paramManager == null || connection == null))
                    error = "The device has no open connection";
                if (error != null)
                {
                    Log(LogSeverity.Error, error);
                    Status = false;
                    return;
                }

                // The Tw record fixes the path count: one value per path, e.g. four values mean
                // paths 1 to 4 are read.
                var ids = _device.ParamDataIDHash;
                ParameterDataRecord twRecord = null;
                if (ids == null || !ids.TryGetValue(ModbusGroups.FlowCell.Tw, out twRecord) || twRecord?.ValueList == null || twRecord.ValueList.Count == 0)
                {
                    Log(LogSeverity.Error, "The device has no Tw parameter");
                    Status = false;
                    return;
                }

                // 1. program the Tw of the transducer type into every path (the writes go through the write queue)
                var tw = TransducerType.Tw.ToString(CultureInfo.InvariantCulture);
                // The values are assigned on the UI thread through Invoke, which blocks until
                // done, before the first signal read starts.
                Invoke(() =>
                {
                    for (var i = 0; i < twRecord.ValueList.Count; i++)
                        twRecord.ValueList[i] = tw;
                });
                Log(LogSeverity.Info, $"Tw set to {tw} us on {twRecord.ValueList.Count} path(s)");

                // 2. read the signals and the detection data of each path
                var signalProc = (ParamManager.ParameterGroup)paramManager.mParameterGroupNameHash["SignalProc"];
                var slaveId = (ushort)_device.DeviceInfo.SerialPortConnectionSettings.DeviceId;
                var pathCount = twRecord.ValueList.Count;
                var passed = true;
                for (var path = 0; path < pathCount; path++)
                {
                    // Checked once before each path; the same token also goes to UpdateSignals.
                    token.ThrowIfCancellationRequested();

                    // A fresh table per path. Without a SignalProc group it stays empty, and every
                    // value below comes from the live data.
                    var detectionData = new Hashtable();
                    if (signalProc != null)
                        Utils.InitDiagDataHashTable(detectionData, signalProc);
                    foreach (ParamManager.Parameter parameter in detectionData.Values)
                        parameter.Value = null; // only what the signal read fills counts
                    var bufferAb = new List<Point>();
                    var bufferBa = new List<Point>();
                    // The path is chosen by a one-bit mask: path 0 gives "0x0001" and path 2 gives
                    // "0x0004".
                    var signalJob = new DiagnosticSignalJob(bufferAb, bufferBa, paramManager, connection, _device, slaveId,
                        PointsNumber, SignalTypes, string.Format("0x{0:X4}", 1 << path), detectionData);
                    await signalJob.UpdateSignals(true, token);

                    // A path without both signals fails and is skipped, but the loop goes on, so
                    // every path is reported.
                    if (bufferAb.Count == 0 || bufferBa.Count == 0)
                    {
                        Log(LogSeverity.Error, $"Path {path + 1}: no signal read from the device");
                        passed = false;
                        continue;
                    }

                    // The intercept is the detection point minus the zoom window start in the same
                    // direction; a missing value on either side gives NaN, which fails the range
                    // check.
                    var interceptAb = GetSignalValue(detectionData, "DemodDtPtAB", ModbusGroups.SignalProc.DemodDtPtAB, path) -
                                      GetSignalValue(detectionData, "ZoomStartABRD", ModbusGroups.SignalProc.ZoomStartABRD, path);
                    var interceptBa = GetSignalValue(detectionData, "DemodDtPtBA", ModbusGroups.SignalProc.DemodDtPtBA, path) -
                                      GetSignalValue(detectionData, "ZoomStartBARD", ModbusGroups.SignalProc.ZoomStartBARD, path);
                    // The path length comes from the parameter records, the travel times from the
                    // detection data or else the live data.
                    var vos = GetPathVos(GetRecordValue(ids, ModbusGroups.FlowCell.PathLength, path),
                        GetSignalValue(detectionData, "DemodTAB", ModbusGroups.SignalProc.DemodTAB, path),
                        GetSignalValue(detectionData, "DemodTBA", ModbusGroups.SignalProc.DemodTBA, path));

                    // The non-short-circuit &= runs every check even after a failure, so each path
                    // logs all three results.
                    passed &= CheckIntercept(path, "AB", interceptAb);
                    passed &= CheckIntercept(path, "BA", interceptBa);
                    passed &= CheckVos(path, vos);
                }

                Log(passed ? LogSeverity.Info : LogSeverity.Error,
                    passed ? "Detection point setup finished: all paths are within the limits" : "Detection point setup finished with errors");
                Status = passed;
            }
            catch (OperationCanceledException)
            {
                Log(LogSeverity.Warning, "Detection point setup cancelled");
                Status = false;
            }
            catch (Exception e)
            {
                Log(LogSeverity.Error, e.Message);
                Status = false;
            }
        }

        private bool CheckIntercept(int path, string direction, double intercept)
        {
            if (!IsInterceptInRange(intercept, InterceptLimitMin, InterceptLimitMax))
            {
                Log(LogSeverity.Error, string.Format(CultureInfo.InvariantCulture,
                    "Path {0} {1}: detection point intercept {2} is out of the limits {3}..{4}", path + 1, direction, intercept, InterceptLimitMin, InterceptLimitMax));
                return false;
            }

            Log(LogSeverity.Info, string.Format(CultureInfo.InvariantCulture,
                "Path {0} {1}: detection point intercept {2}", path + 1, direction, intercept));
            return true;
        }

        private bool CheckVos(int path, double vos)
        {
            if (!IsVosInTolerance(vos, VosAga10, VosTolerancePercent))
            {
                Log(LogSeverity.Warning, string.Format(CultureInfo.InvariantCulture,
                    "Path {0}: VoS {1:0.###} m/s differs from the AGA10 VoS {2:0.###} m/s by more than {3} %", path + 1, vos, VosAga10, VosTolerancePercent));
                return false;
            }

            Log(LogSeverity.Info, string.Format(CultureInfo.InvariantCulture, "Path {0}: VoS {1:0.###} m/s", path + 1, vos));
            return true;
        }

        /// <summary>The reason why the settings cannot be used, or null.</summary>
        public static string CheckSettings(double vosAga10, TransducerTypeData transducerType, double interceptLimitMin,
            double interceptLimitMax, double vosTolerancePercent)
        {
            // NaN checks are needed because comparisons with NaN are false. vosAga10 <
            // double.Epsilon rejects zero and negatives. A Tw of 0 is allowed, min equal to max is
            // not, and the tolerance must lie strictly inside 0..100, so 100 is rejected.
            if (double.IsNaN(vosAga10) || vosAga10 < double.Epsilon)
                return "Theoretical VoS value must be a positive value";
            if (transducerType == null || double.IsNaN(transducerType.Tw) || transducerType.Tw < 0)
                return "Tw of the transducer type must not be negative";
            if (double.IsNaN(interceptLimitMin) || double.IsNaN(interceptLimitMax) || interceptLimitMin < 0 || interceptLimitMin >= interceptLimitMax)
                return "Intercept limits must be 0 <= min < max";
            if (double.IsNaN(vosTolerancePercent) || vosTolerancePercent <= 0 || vosTolerancePercent >= 100)
                return "VoS tolerance must be between 0 and 100 %";
            return null;
        }

        public static bool IsInterceptInRange(double intercept, double min, double max)
        {
            // Both bounds are inclusive: with limits 10..20, the values 10 and 20 pass, while 20.1
            // and NaN fail.
            return !double.IsNaN(intercept) && intercept >= min && intercept <= max;
        }

        /// <summary>VoS of a path [m/s] from its length [m] and the A-B and B-A travel times [us], which are without Tw (as Auto Tw takes them).</summary>
        public static double GetPathVos(double pathLength, double demodTab, double demodTba)
        {
            // Mean of the two travel times: length 0.5 m with times 1200 and 1300 us gives 1250
            // us, and 1000000 * 0.5 / 1250 = 400 m/s. A mean of zero or below, or NaN, gives NaN.
            var time = (demodTab + demodTba) / 2.0;
            return time > 0 ? 1000000.0 * pathLength / time : double.NaN;
        }

        public static bool IsVosInTolerance(double vos, double vosAga10, double tolerancePercent)
        {
            // The tolerance is a percent of the AGA10 VoS: 400 m/s at 1 % allows 396 to 404 m/s;
            // NaN never passes.
            return !double.IsNaN(vos) && Math.Abs(vos - vosAga10) <= vosAga10 * tolerancePercent / 100.0;
        }

        /// <summary>A value of the path from the detection data read with the signal, else from the live data.</summary>
        private double GetSignalValue(Hashtable detectionData, string name, int modbusId, int path)
        {
            // The table value wins when it parses as a number. Values were cleared to null before
            // the read, so a value the read did not fill falls back to the live data record with
            // the same Modbus id, at this path's index.
            var parameter = detectionData[name] as ParamManager.Parameter;
            if (parameter != null && StringFormatter.TryParseNumeric(parameter.Value, out var value))
                return value;
            return _device.LiveDataIDHash != null ? GetRecordValue(_device.LiveDataIDHash, (ushort)modbusId, path) : double.NaN;
        }

        private static double GetRecordValue(ObservableDictionary<ushort, ParameterDataRecord> ids, ushort modbusId, int index)
        {
            // NaN when the id is missing, the record or its list is null, the list has no entry at
            // index, or the text is not numeric.
            return ids.TryGetValue(modbusId, out var record) && record?.ValueList != null && record.ValueList.Count > index &&
                   StringFormatter.TryParseNumeric(record.ValueList[index], out var value)
                ? value
                : double.NaN;
        }

        private void Log(LogSeverity severity, string message)
        {
            // The message is built on the calling thread and added on the UI thread, so Logs is
            // only changed there.
            var msg = new DetectionPointSetupLogMessage(severity, message);
            Invoke(() => Logs.Add(msg));
        }

        private static void Invoke(Action action)
        {
            var dispatcher = WpfManager.UiDispatcher;
            // Runs inline when there is no UI dispatcher or the caller is already on its thread;
            // otherwise Dispatcher.Invoke blocks the caller until the action has run.
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
