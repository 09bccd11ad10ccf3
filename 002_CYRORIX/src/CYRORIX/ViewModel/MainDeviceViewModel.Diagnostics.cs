/*
 * Reads meter-care signals from the meter and puts them into the Diagnostics tab. UpdateMeterCare
 * runs once per live-data cycle: it counts down a fixed number of reads, or keeps reading while
 * continuous reading is on, and hands each read to ReadMeterCareSignals. For every path, the meter
 * reads finish before any chart list changes, and those changes run through
 * WpfManager.UiInvokeAsync. UpdateMeterCare goes through the _diagnostics field, so it does
 * nothing until something has read the Diagnostics property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels.DiagnosticsViewModels;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.MeterReaders;
using InstrumentManager.Core.Models.DiagnosticSignalModels;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using OxyPlot;

namespace CYRORIX.ViewModel
{
    public partial class MainDeviceViewModel
    {
        /// <summary>
        /// The number of points asked for per signal; SetPoints numbers whatever comes back from 1
        /// upward.
        /// </summary>
        private const int MeterCarePointsNumber = 512;

        /// <summary>
        /// Created on the first read of Diagnostics, from the ParamDataIDHash and State of that
        /// moment.
        /// </summary>
        private DiagnosticsViewModel _diagnostics;

        /// <summary>
        /// The Diagnostics tab: meter-care signals and meter status history, shown from the Service access level on
        /// </summary>
        public DiagnosticsViewModel Diagnostics =>
            _diagnostics ?? (_diagnostics = new DiagnosticsViewModel(ParamDataIDHash, State));

        /// <summary>
        /// Called from the Tabs getter each time the tab list is rebuilt, so Diagnostics, when
        /// added, comes after the five fixed tabs.
        /// </summary>
        partial void AddTabs(IList<IMeterTabIem> tabs)
        {
            // the diagnostics read the meter's status registers: a device without them has no Diagnostics tab
            if (State?.Current?.ParameterGroups == null || State.Current.TryGetParameter(ModbusGroups.Status.MeasStatus) == null)
            {
                // The list stays as it is, and the Diagnostics view model is not created here.
                return;
            }

            // Reading the Diagnostics property here creates the view model if it does not exist
            // yet.
            tabs.Add(Diagnostics);
        }

        /// <summary>
        /// One step of the meter care's Read / Continuous reading, run by the live-data loop: while the meter care is
        /// updating, reads the selected signal of every path and appends it as a line
        /// </summary>
        public async Task UpdateMeterCare(CancellationToken token)
        {
            // Uses the field, not the property, so a live-data step never creates the Diagnostics
            // view model.
            var care = _diagnostics?.MeterCare;
            if (care == null || !care.IsUpdating)
            {
                return;
            }

            // The repeat count is already used up and continuous reading is off, so updating ends
            // without another read.
            if (!care.IsContinuousReadingOn && care.CurrentRepeatCount <= 0)
            {
                care.IsUpdating = false;
                return;
            }

            try
            {
                // care.IsAll picks all signal types or only the selected one; no progress text is
                // reported here.
                await ReadMeterCareSignals(care.IsAll, null, token);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // a meter that does not give its signals stops the reading instead of failing every cycle
                Console.WriteLine(e);
                // Both are cleared so the check below ends updating in this same step: the count
                // drops from 0 to -1.
                care.IsContinuousReadingOn = false;
                care.CurrentRepeatCount = 0;
            }

            // The decrement runs only when continuous reading is off. Example: a Read with
            // CurrentRepeatCount 3 counts 3→2, 2→1 and 1→0, and that third step sets IsUpdating
            // false.
            if (!care.IsContinuousReadingOn && --care.CurrentRepeatCount <= 0)
            {
                care.IsUpdating = false;
            }
        }

        /// <summary>
        /// Reads the raw signal with its detection data and the selected signal type (all types when
        /// <paramref name="allSignals"/>) of every path of the flowcell into the meter care, and appends them as a line
        /// </summary>
        public async Task ReadMeterCareSignals(bool allSignals, Action<string> setText, CancellationToken token)
        {
            // Device is null while disconnected; UpdateMeterCare catches this exception and stops
            // the reading.
            if (!(Device is IConcurrentMeterStream stream))
            {
                throw new MeterException("No device connected");
            }

            var care = Diagnostics.MeterCare;
            var reader = new DiagnosticSignalReader(stream, new ModbusMeterSerializer(), TimeSpan.FromSeconds(10));
            var containers = allSignals ? care.SignalTypes : new[] { care.SelectedSignalType };
            // Bounded by the flowcell's path count and by the size of the container arrays, so
            // every index below fits into PointsAb, Ab and Ba.
            var pathCount = Math.Min(State.Current.Flowcell.ToPathCount(), SignalMeterCareContainer.PathCount);

            for (var path = 0; path < pathCount; path++)
            {
                // The progress text is 1-based: on 4 paths the first message ends with "path 1 of
                // 4".
                setText?.Invoke($"Reading signals of path {path + 1} of {pathCount}");
                // The raw signal is read once per path with detection data, whichever signal types
                // are chosen.
                var raw = await reader.Read(SignalInfo(SignalType.Raw, path, true), SlaveId, token);
                var signals = new List<Tuple<SignalMeterCareContainer, DiagnosticSignalContainer>>();
                foreach (var container in containers)
                {
                    // Each container's SignalName must be a SignalType member name; otherwise
                    // Enum.Parse throws and UpdateMeterCare stops the reading.
                    var type = (SignalType)Enum.Parse(typeof(SignalType), container.SignalName);
                    signals.Add(Tuple.Create(container, await reader.Read(SignalInfo(type, path, false), SlaveId, token)));
                }

                // A local copy, so the UI lambda holds this path's index and not the loop
                // variable.
                var index = path;
                await WpfManager.UiInvokeAsync(() =>
                {
                    SetPoints(care.Raw.PointsAb[index], raw.Ab);
                    SetPoints(care.Raw.PointsBa[index], raw.Ba);
                    // The same detection data list fills both directions; SetDetectionData picks
                    // entries by the "AB" or "BA" suffix.
                    SetDetectionData(care.AdditionalData.Ab[index], raw.Parameters.DetectionData, "AB");
                    SetDetectionData(care.AdditionalData.Ba[index], raw.Parameters.DetectionData, "BA");
                    foreach (var signal in signals)
                    {
                        SetPoints(signal.Item1.Ab.Points[index], signal.Item2.Ab);
                        SetPoints(signal.Item1.Ba.Points[index], signal.Item2.Ba);
                    }
                });
            }

            // One line is appended after all paths have been read, not one per path.
            await WpfManager.UiInvokeAsync(care.AppendLine);
        }

        /// <summary>
        /// The path index is cast to PathType, so path 0 maps to the enum value 0. Detection data,
        /// when requested, names each entry of the state's DetectionData with a clone of its first
        /// value.
        /// </summary>
        private DiagnosticSignalInfo SignalInfo(SignalType type, int path, bool withDetectionData)
        {
            return new DiagnosticSignalInfo
            {
                PointsNumber = MeterCarePointsNumber,
                SignalType = type,
                PathType = (PathType)path,
                DetectionData = withDetectionData
                    ? State.Current.DetectionData.Select(item => new NamedBasicMeterValue(item.Name, CloningService.Clone(item.Values[0]))).ToList()
                    : null
            };
        }

        /// <summary>
        /// Replaces the list: values {10, 20} become the points (1, 10) and (2, 20).
        /// </summary>
        private static void SetPoints(IList<DataPoint> points, ushort[] values)
        {
            points.Clear();
            for (var i = 0; i < values.Length; i++)
            {
                points.Add(new DataPoint(i + 1, values[i]));
            }
        }

        /// <summary>
        /// Text gives null when the name is missing or its value is not IFormattable, and Number
        /// gives null when that text does not parse. Both use the UI culture, so the formatted text
        /// parses back. With direction "BA", the names looked up include "SNR_BA" and
        /// "DemodDtPtCorBA".
        /// </summary>
        private static void SetDetectionData(SignalMeterCareAdditionalParameters data, IEnumerable<NamedBasicMeterValue> values, string direction)
        {
            string Text(string name) =>
                (values.FirstOrDefault(x => x.Name == name)?.Value as IFormattable)?.ToString(null, Conventions.Formatting.UiCulture);
            double? Number(string name) =>
                double.TryParse(Text(name), NumberStyles.Any, Conventions.Formatting.UiCulture, out var value) ? value : null;

            data.ZoomStartRd = Text("ZoomStart" + direction + "RD");
            data.DemodT = Text("DemodT" + direction);
            data.Snr = Text("SNR_" + direction);
            data.DetectionPoint = Number("DemodDtPtCor" + direction);
            data.ZeroCross = Number("DemodZCross" + direction);
            data.InterceptX = Text("XIntercept" + direction);
            data.EnvSlope = Text("EnvSlope" + direction);
            data.PktSkip = Text("PktSkip" + direction);
        }
    }
}
