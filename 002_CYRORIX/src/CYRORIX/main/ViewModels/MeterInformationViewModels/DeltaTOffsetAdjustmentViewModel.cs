/*
 * Computes a new DeltaTOffset per flow path from the average of logged DemodDeltaT readings and
 * writes it back to the device parameter list. Assigning Source hooks the DemodDeltaT,
 * DeltaTOffset and flowcell type value lists; any change to them rebuilds Items on the UI
 * dispatcher. Calculate shows an options dialog, then either records about a minute of live states
 * or takes recent history. For each path it computes old offset minus average DemodDeltaT and
 * keeps the results in _results. While results are pending, item rebuilds are suppressed.
 * SaveCalculatedResult writes the results into the parameter list and clears them.
 */
using System;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.MesurementUnitProviders;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls.Dialogs;
using CYRORIX.modals;
using CYRORIX.ViewModel;
using static InstrumentManager.Core.Utilities.StringFormatter;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class DeltaTOffsetAdjustmentViewModel : BasicViewModel
    {
        private bool _isNewTwCalculated;

        public MainDeviceViewModel Device { get; set; }

        public ObservableCollection<DeltaTOffsetAdjustmentItem> Items { get; } = new ObservableCollection<DeltaTOffsetAdjustmentItem>();
        /// <summary>
        /// Unhooks the old collection before hooking the new one, so a replaced collection stops
        /// triggering rebuilds. Assigning the same instance again does nothing.
        /// </summary>
        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                if (!ReferenceEquals(_source, value))
                {
                    if (_source != null)
                        _source.CollectionChanged -= SourceOnCollectionChanged;
                    _source = value;
                    if (_source != null)
                        _source.CollectionChanged += SourceOnCollectionChanged;

                    UpdateMemberSources();
                }
            }
        }

        /// <summary>
        /// Posts the rebuild to the UI dispatcher rather than running it on the thread that raised
        /// the event.
        /// </summary>
        private void SourceOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            DispatcherHelper.UIDispatcher.BeginInvoke(UpdateMemberSources);
        }


        /// <summary>
        /// Set to true once a calculation has produced results. It is reset when the path count
        /// changes and after saving.
        /// </summary>
        public bool IsNewTwCalculated
        {
            get => _isNewTwCalculated;
            set => Set(ref _isNewTwCalculated, value);
        }

        public ICommand CalculateResultCommand { get; }
        public ICommand SaveCalculatedResultCommand { get; }

        public DeltaTOffsetAdjustmentViewModel()
        {
            CalculateResultCommand = new WpfCommand(Calculate);
            SaveCalculatedResultCommand = new WpfCommand(SaveCalculatedResult);
            Initialize();
        }

        /// <summary>
        /// Falls back to MetricSystemProvider when the container returns no measurement provider.
        /// It writes that provider into the shared static RowsMetadata entries, so every
        /// construction overwrites them. The closing UpdateMemberSources call runs with no Source,
        /// so it only clears the three value-list fields.
        /// </summary>
        private void Initialize()
        {
            var up = SimpleIoc.Default.GetInstance<IMesurementProvider>();
            if (up == null)
                up = MetricSystemProvider.Singleton;

            var table = new DataTable();

            foreach (var el in RowsMetadata)
            {
                el.UnitProvider = up;
                var col = table.Columns.Add(el.Key, el.Type);
                col.ReadOnly = el.IsReadonly;
                col.Caption = el.Header;
            }
            UpdateMemberSources();
        }

        /// <summary>
        /// Returns true only when the stored reference actually changed, moving the change handler
        /// to the new list. The caller uses this result to decide whether a rebuild is needed.
        /// </summary>
        private bool UpdateReplacingCollection(ref ReplacingCollection field, ReplacingCollection value)
        {
            if (ReferenceEquals(field, value)) return false;

            if (field != null)
                field.CollectionChanged -= OnReplacingCollectionChanged;
            field = value;
            if (field != null)
                field.CollectionChanged += OnReplacingCollectionChanged;

            return true;
        }

        /// <summary>
        /// With no Source, all three lists are detached and Items is left as it is. Otherwise, a
        /// missing parameter yields a null list for that field. Items are rebuilt once if at least
        /// one of the three references changed.
        /// </summary>
        private void UpdateMemberSources()
        {
            bool shouldReculculate = false;
            ParameterDataRecord dataRecord;

            if (_source == null)
            {
                UpdateReplacingCollection(ref _demodDeltaT, null);
                UpdateReplacingCollection(ref _deltaToffset, null);
                UpdateReplacingCollection(ref _flowcellType, null);
                return;
            }

            var record = _source.TryGetValue(ModbusGroups.SignalProc.DemodDeltaT, out dataRecord) ? dataRecord : null;
            if (UpdateReplacingCollection(ref _demodDeltaT, record?.ValueList))
                shouldReculculate = true;

            record = _source.TryGetValue(ModbusGroups.SignalProc.DeltaTOffset, out dataRecord) ? dataRecord : null;
            if (UpdateReplacingCollection(ref _deltaToffset, record?.ValueList))
                shouldReculculate = true;

            record = _source.TryGetValue(ModbusGroups.FlowCell.Type, out dataRecord) ? dataRecord : null;
            if (UpdateReplacingCollection(ref _flowcellType, record?.ValueList))
                shouldReculculate = true;

            if (shouldReculculate)
                ReculculateItems();
        }

        private void OnReplacingCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ReculculateItems();
        }

        /// <summary>
        /// Does nothing while calculated results are pending, so the displayed values stay as they
        /// were when the results were computed until they are saved.
        /// </summary>
        public void ReculculateItems()
        {
            if (_results.Count > 0)
                return;

            DispatcherHelper.UIDispatcher.BeginInvoke(ReculculateItemsInUI);
        }

        /// <summary>
        /// Resizes Items to the path count and refreshes the live DemodDeltaT and programmed offset
        /// of each item.
        /// </summary>
        private void ReculculateItemsInUI()
        {
            // A missing or unparsable first flowcell type value becomes 0 before the cast to
            // FlowcellType.
            var fc = (_flowcellType?.Count > 0 && StringFormatter.TryParseInt(_flowcellType[0], out var n)) ? n : 0;
            var pathes = ((FlowcellType)(ushort)fc).ToPathCount();
            // A configured second device id above zero doubles the paths. For example, 2 paths
            // become 4 rows.
            if (Device?.DeviceInfo?.SerialPortConnectionSettings?.SecondDeviceId > 0)
                pathes *= 2;
            if (Items.Count != pathes)
            {
                IsNewTwCalculated = false;
                while (Items.Count < pathes)
                {
                    Items.Add(new DeltaTOffsetAdjustmentItem() { Path = Items.Count + 1, DemodDeltaT = double.NaN, ProgrammedOffset = double.NaN, NewOffset = "N/A", AvgDemodDeltaT = "N/A" });
                }
                // Removal stops at one row, so Items never shrinks to empty here even when the
                // path count is 0.
                while (Items.Count > pathes && Items.Count > 1)
                {
                    Items.RemoveAt(Items.Count - 1);
                }
            }

            // Index i of each value list maps to path i+1. A missing or unparsable entry shows as
            // NaN rather than keeping the previous value.
            for (int i = 0; i < Items.Count; i++)
            {
                var el = Items[i];

                el.DemodDeltaT = (_demodDeltaT?.Count > i && TryParseNumeric(_demodDeltaT[i], out var value)) ? value : double.NaN;
                el.ProgrammedOffset = (_deltaToffset?.Count > i && TryParseNumeric(_deltaToffset[i], out value)) ? value : double.NaN;
            }
        }        
        
        /// <summary>
        /// _results is cleared even when SetResult stopped at one of its messages, so a rejected
        /// result must be calculated again.
        /// </summary>
        private async Task SaveCalculatedResult()
        {
            await SetResult(_results);
            _results.Clear();
            IsNewTwCalculated = false;
        }

        /// <summary>
        /// Writes each result into the DeltaTOffset value list at the same index, formatted with
        /// four decimals, and mirrors it into the matching item's ProgrammedOffset.
        /// </summary>
        private async Task SetResult(List<CalculatedResult> values)
        {
            var ds = SimpleIoc.Default.GetInstance<IMvvmDialogService>();

            if (Device == null || !Device.IsConnected)
            {
                ds.ShowMessage("Device not connected", "");
                return;
            }
            // A single NaN rejects the whole save. NaN appears when a path had no samples or its
            // old offset could not be parsed.
            if (values.Any(r => double.IsNaN(r.NewValue)))
            {
                ds.ShowNotification("Invalid values: all values must be valid numbers", "Error");
                return;
            }
            if (!Source.TryGetValue(ModbusGroups.SignalProc.DeltaTOffset, out var field) || field?.ValueList == null)
            {
                ds.ShowNotification("Current device does not support DeltaTOffset", "Error");
                return;
            }

            // Writes only as many entries as both lists hold. Extra results or extra parameter
            // slots are left untouched.
            for (int i = 0; i < values.Count && i < field.ValueList.Count; i++)
            {
                // For example, 1.21537 rounds to 1.2154 and is stored as the text "1.2154".
                var value = Math.Round(values[i].NewValue, 4);
                if (double.IsNaN(value) || double.IsInfinity(value))
                    continue;
                field.ValueList[i] = ((double)value).ToString("F4");
                if (Items.Count > i)
                {
                    Items[i].ProgrammedOffset = value;
                }
            }
        }

        /// <summary>
        /// Holds one result per path, in path order, between Calculate and SaveCalculatedResult.
        /// </summary>
        private readonly List<CalculatedResult> _results = new List<CalculatedResult>();
        private CYRORIX.modals.ReplacingCollection _demodDeltaT;
        private CYRORIX.modals.ReplacingCollection _deltaToffset;
        private ReplacingCollection _flowcellType;
        private ParametersCollection _source;

        /// <summary>
        /// Delta is the rounded average DemodDeltaT and NewValue is the proposed offset.
        /// </summary>
        private struct CalculatedResult
        {
            public double Delta;
            public double NewValue;

            public CalculatedResult(double delta, double newValue)
            {
                Delta = delta;
                NewValue = newValue;
            }
        }

        /// <summary>
        /// Shows a message and returns false when there is no device, no Source, or the device is
        /// disconnected.
        /// </summary>
        private bool CanCalculate()
        {
            var ds = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
            if (Device == null || _source == null)
            {
                ds.ShowMessage("No device selected", "");
                return false;
            }
            if (!Device.IsConnected)
            {
                ds.ShowMessage("Please connect the device first", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Item outputs are reset to "N/A" only after the dialog is confirmed. If data collection
        /// is cancelled or returns nothing, the method stops without touching _results, so earlier
        /// pending results remain.
        /// </summary>
        private async Task Calculate()
        {
            if (!CanCalculate())
                return;

            var ds = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
            var options = new DeltaTOffsetAdjustmentOptionsViewModel();

            FillForm(options);

            // The dialog is prefilled by FillForm; cancelling it leaves everything unchanged.
            options.ConfirmationReceived = ds.ShowCustomDialog(options, 400, 400, "Run options", "Ok", "Cancel");
            if (!options.ConfirmationReceived)
                return;

            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].NewOffset = "N/A";
                Items[i].AvgDemodDeltaT = "N/A";
            }

            // The path count here comes from the device's current flowcell and is doubled only
            // when UseSecondDeviceId is true. This is a different source from the one
            // ReculculateItemsInUI uses.
            var paths = Device.State.Current.Flowcell.ToPathCount();
            if (Device.DeviceInfo?.SerialPortConnectionSettings?.UseSecondDeviceId == true)
                paths *= 2;

            List<MeterState> states = null;
            
            // LoadNewData records fresh states; otherwise history newer than LogLimitDate is used.
            if (options.LoadNewData)
                states = await CollectNewData();
            else
                states = UseLastDeviceData(options.LogLimitDate);

            if (states == null || states.Count == 0)
                return;  // no new data, so nothing to calculate

            // collecting data for calculation
            var dataToCalculate = new List<double>[paths];
            for (int i = 0; i < paths; i++)
            {
                dataToCalculate[i] = new List<double>();
            }
            foreach (var state in states)
            {
                FillItems(state, ModbusGroups.SignalProc.DemodDeltaT, dataToCalculate);
            }

            // calculation
            _results.Clear();
            // Example: old offset 1.2500 and samples 0.0340 and 0.0351 give an average of 0.03455,
            // which rounds to 0.0346, so the new offset is 1.2500 − 0.0346 = 1.2154. A path with
            // no samples gets a NaN delta and therefore a NaN new offset.
            for (int i = 0; i < paths; i++)
            {
                var tOffsetOld = (_deltaToffset?.Count > i && TryParseNumeric(_deltaToffset[i], out var value)) ? value : double.NaN;
                var delta = dataToCalculate[i].Count > 0 ? dataToCalculate[i].Average() : double.NaN;
                delta = Math.Round(delta, 4);
                var tOffsetNew = tOffsetOld - delta;

                var result = new CalculatedResult((double)delta, tOffsetNew);
                _results.Add(result);

                if (Items.Count > i)
                {
                    var item = Items[i];
                    item.AvgDemodDeltaT = result.Delta.ToString("F4");
                    item.NewOffset = result.NewValue.ToString("F4");
                }
            }

            // Results are added once per path, so this is false only when the path count is 0.
            IsNewTwCalculated = _results.Count > 0;
        }

        /// <summary>
        /// Appends each finite value at index i to list i. Values beyond the number of paths are
        /// ignored, and a state lacking the parameter contributes nothing.
        /// </summary>
        private static void FillItems(MeterState state, ushort modbusId, List<double>[] destination)
        {
            var val = state.TryGetParameter(modbusId);
            if (val?.Values == null)
                return;

            for (int i = 0; i < val.Values.Length && i < destination.Length; i++)
            {
                var value = val.Values[i].Numeric;
                if (double.IsNaN(value) || double.IsInfinity(value))
                    continue;

                destination[i].Add(value);
            }
        }

        /// <summary>
        /// Keeps only states strictly newer than minDate, sorted oldest first.
        /// </summary>
        private List<MeterState> UseLastDeviceData(DateTime minDate)
        {
            return new List<MeterState>(Device.State.History.Where(x => x.StateTime > minDate).OrderBy(x => x.StateTime));
        }

        private async Task<List<MeterState>> CollectNewData()
        {
            // 600 waits of 100 ms give roughly 60 seconds of recording.
            const int count = 600;
            const int period = 100;

            var ds = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
            var pb = await ds.ShowProgressAsync("Collecting data...", "", true);

            // The list starts with a clone of the current state; each StateUpdated event appends a
            // clone of the container's current state.
            var states = new List<MeterState>() { Device.State.Current.Clone() };
            Action<MeterStateContainer> onHistoryUpdated = (container) =>
            {
                var state = container.Current.Clone();
                // States with no timestamp are stamped with the local time at which they were
                // received.
                if (!state.StateTime.HasValue)
                    state.StateTime = DateTime.Now;
                states.Add(state);
            };

            try
            {
                Device.State.StateUpdated += onHistoryUpdated;

                pb.Maximum = count;
                pb.Minimum = 0;
                pb.SetProgress(0);

                for (int i = 0; i < count; i++)
                {
                    await Task.Delay(period);
                    // Cancelling returns null, which makes Calculate stop without computing
                    // anything.
                    if (pb.IsCanceled)
                        return null;

                    pb.SetProgress(i + 1);
                    pb.SetMessage($@"Progress: {((double)(i + 1) / count):p0}");
                }

                if (pb.IsCanceled)
                    return null;
            }
            finally
            {
                // Runs on every exit path, including cancellation, so the dialog closes and the
                // handler is detached.
                await pb.CloseAsync();
                Device.State.StateUpdated -= onHistoryUpdated;
            }

            if (states.Count == 0)
                throw new Exception("No data logged");
            return states;
        }

        /// <summary>
        /// Offers existing history when it already reaches at least 60 seconds back; otherwise it
        /// preselects collecting new data. LogLimitDate limits reuse to the last 60 seconds.
        /// </summary>
        private void FillForm(DeltaTOffsetAdjustmentOptionsViewModel options)
        {
            const int DataAgeThresholdSec = 60;
            var minDate = TimeService.Default.GetCurrentTime();
            var max = minDate.AddSeconds(-DataAgeThresholdSec);

            var h = Device.State.History;
            // The earliest timestamp in the history; it is null when the history is empty or has
            // no timestamps.
            var dt = h.Count > 0 ? h.Select(x => x.StateTime).Where(x => x.HasValue).Min() : null;
            // A null timestamp compares as false, so new data is preselected. For example, if the
            // earliest entry is 90 s old it is before the 60 s mark, so the existing data is
            // offered.
            var isDataLoaded = dt <= max;

            options.IsDataLoaded = isDataLoaded;
            options.LoadNewData = !isDataLoaded;
            options.Device = Device;
            options.LogLimitDate = max;
        }

        /// <summary>
        /// Column descriptors for Path, DemodDeltaT, ProgrammedOffset, AvgDemodDeltaT and
        /// NewOffset. All are read-only string columns.
        /// </summary>
        public static List<RowMetadata> RowsMetadata = new List<RowMetadata>()
        {
            new RowMetadata("Path", "Path", PhysicalPropertyType.Unset, typeof (string), true),
            new RowMetadata("DemodDeltaT", "DemodDeltaT", PhysicalPropertyType.Unset, typeof (string), true),
            new RowMetadata("ProgrammedOffset", "Programmed offset", PhysicalPropertyType.Unset, typeof (string), true),
            new RowMetadata("AvgDemodDeltaT", "AVG DemodDeltaT", PhysicalPropertyType.Unset, typeof (string), true),
            new RowMetadata("NewOffset", "NEW offset", PhysicalPropertyType.Unset, typeof (string), true)
        };


        /// <summary>
        /// One row per flow path. Path is 1-based. The average and new offset are text so they can
        /// show "N/A" until a calculation fills them.
        /// </summary>
        public class DeltaTOffsetAdjustmentItem: BasicViewModel
        {
            private string _newOffset;
            private int _path;
            private double _demodDeltaT;
            private string _avgDemodDeltaT;
            private double _programmedOffset;

            public int Path
            {
                get => _path;
                set => Set(ref _path, value);
            }

            public double DemodDeltaT
            {
                get => _demodDeltaT;
                set => Set(ref _demodDeltaT, value);
            }

            public string AvgDemodDeltaT
            {
                get => _avgDemodDeltaT;
                set => Set(ref _avgDemodDeltaT, value);
            }

            public double ProgrammedOffset
            {
                get => _programmedOffset;
                set => Set(ref _programmedOffset, value);
            }

            public string NewOffset
            {
                get => _newOffset;
                set => Set(ref _newOffset, value);
            }
        }
    }

    public class DeltaTOffsetAdjustmentOptionsViewModel : InstrumentManager.UI.ViewModels.UimCare.UimCareTestOptionsViewModel
    {
    }
}
