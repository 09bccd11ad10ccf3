/*
 * Computes and saves per-path Tw values from parameters read from a device. Setting Source
 * subscribes to that parameter collection, and UpdateMemberSources attaches the path length,
 * DemodTAB, DemodTBA, Tw and flowcell type value lists to ReplacingCollection fields. Any change
 * in them queues ReculculateItemsInUI on the UI dispatcher, which resizes Items to the path count
 * and refills the rows from live values. CalculateTwCommand checks the device and VoS, runs the
 * precondition warning and the options dialog, and gathers samples (a new 30-second capture or
 * stored history). It then averages them per path and stores the new Tw values in _results.
 * SaveCalculatedTwCommand writes _results into the Tw record and clears them; while _results holds
 * values, live recalculation is skipped so the calculated rows stay on screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.MesurementUnitProviders;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels.Aga10ViewModels;
using MahApps.Metro.Controls.Dialogs;
using CYRORIX.modals;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class AutoTwViewModel : BasicViewModel
    {
        /// <summary>
        /// One display row per path. NewTw is a string so a row can show "N/A" until a calculation
        /// has run.
        /// </summary>
        public class AutoTwItem : BasicViewModel
        {
            private double _avgTreveltime;
            private double _deltaTrevelTime;
            private string _newTw;
            private int _path;
            private double _programmedTw;
            private double _theorLength;
            private double _theorTreveltime;

            public int Path
            {
                get { return _path; }
                set { Set(ref _path, value); }
            }

            public double TheorLength
            {
                get { return _theorLength; }
                set { Set(ref _theorLength, value); }
            }

            public double TheorTreveltime
            {
                get { return _theorTreveltime; }
                set { Set(ref _theorTreveltime, value); }
            }

            public double AvgTrevelTime
            {
                get { return _avgTreveltime; }
                set { Set(ref _avgTreveltime, value); }
            }

            public double DeltaTrevelTime
            {
                get { return _deltaTrevelTime; }
                set { Set(ref _deltaTrevelTime, value); }
            }

            public double ProgrammedTw
            {
                get { return _programmedTw; }
                set { Set(ref _programmedTw, value); }
            }

            public string NewTw
            {
                get { return _newTw; }
                set { Set(ref _newTw, value); }
            }
        }

        private readonly List<ParameterObjectViewModel> _parameterItems = new List<ParameterObjectViewModel>();
        /// <summary>
        /// New Tw per path from the last CalculateTw, indexed from 0. While it is non-empty
        /// ReculculateItems does nothing, and SaveCalculatedTw writes exactly these values.
        /// </summary>
        private readonly List<double> _results = new List<double>();

        /// <summary>
        /// Static, so it is shared by every instance. Keys match the AutoTwItem property names, and
        /// PhysicalPropertyType gives each column's unit kind (delta in nanoseconds, the other
        /// times in microseconds).
        /// </summary>
        public static List<RowMetadata> RowsMetadata = new List<RowMetadata>
        {
            new RowMetadata("Path", "PATH",
                PhysicalPropertyType.Unset, typeof (string), true),
            new RowMetadata("TheorLength", "THEOR LENGTH",
                PhysicalPropertyType.Length, typeof (string), true),
            new RowMetadata("TheorTreveltime", "THEOR TREVELTIME",
                PhysicalPropertyType.MicroSeconds, typeof (string), true),
            new RowMetadata("AvgTrevelTime", "AVGTREVELTIME",
                PhysicalPropertyType.MicroSeconds, typeof (string), true),
            new RowMetadata("DeltaTrevelTime", "DELTA TRAVELTIME",
                PhysicalPropertyType.NanoSeconds, typeof (string), true),
            new RowMetadata("ProgrammedTw", "Programmed Tw",
                PhysicalPropertyType.MicroSeconds, typeof (string), true),
            new RowMetadata("NewTw", "NEW Tw",
                PhysicalPropertyType.MicroSeconds, typeof (string), true)
        };

        /// <summary>
        /// Live value lists of the tracked parameters, one entry per path (the flowcell type uses
        /// only its first entry). Each is subscribed through UpdateReplacingCollection, so edits
        /// inside a list trigger a recalculation.
        /// </summary>
        private ReplacingCollection _demodTAB;
        private ReplacingCollection _demodTBA;
        private ReplacingCollection _pathLength;
        private ParametersCollection _source;
        private ReplacingCollection _tw;
        private ReplacingCollection _flowcellType;
        private bool _isNewTwCalculated;

        /// <summary>
        /// Velocity of sound used as the divisor in Calculate. It is set through SetVosAga10 or
        /// from the options dialog in metric units, and CanCalculateTw requires it to be positive
        /// before a run.
        /// </summary>
        private double VosAga10;

        /// <summary>
        /// Initialize runs while Source and Device are still null, so the first UpdateMemberSources
        /// only clears the lists; rows appear once Source is assigned.
        /// </summary>
        public AutoTwViewModel(SignalSetupViewModel signalSetup)
        {
            SignalSetup = signalSetup;
            CalculateTwCommand = new WpfCommand(CalculateTw);
            SaveCalculatedTwCommand = new WpfCommand(SaveCalculatedTw);
            Initialize();
        }

        public SignalSetupViewModel SignalSetup { get; }

        public ObservableCollection<AutoTwItem> Items { get; } = new ObservableCollection<AutoTwItem>();

        public ICommand CalculateTwCommand { get; }

        public ICommand SaveCalculatedTwCommand { get; }

        public bool IsNewTwCalculated
        {
            get { return _isNewTwCalculated; }
            set { Set(ref _isNewTwCalculated, value); }
        }

        public MainDeviceViewModel Device { get; set; }

        /// <summary>
        /// The handler moves from the old collection to the new one so a replaced collection no
        /// longer triggers updates. UpdateMemberSources runs synchronously on the setter's thread,
        /// while later collection events are marshalled to the UI thread.
        /// </summary>
        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    if (_source != null)
                    {
                        _source.CollectionChanged -= SourceOnCollectionChanged;
                    }

                    _source = value;

                    if (_source != null)
                    {
                        _source.CollectionChanged += SourceOnCollectionChanged;
                    }

                    UpdateMemberSources();
                }
            }
        }

        public void SetVosAga10(double value)
        {
            VosAga10 = value;
        }

        /// <summary>
        /// Collection events can be raised on any thread, so reattaching the member lists is queued
        /// on the UI dispatcher.
        /// </summary>
        private void SourceOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            DispatcherHelper.UIDispatcher.BeginInvoke(new Action(UpdateMemberSources));
        }

        /// <summary>
        /// Looks up each parameter by its Modbus group ID; a missing record yields a null list,
        /// which detaches that field. A recalculation is requested only when at least one list
        /// reference changed, because edits inside an unchanged list arrive through
        /// OnReplacingCollectionChanged.
        /// </summary>
        private void UpdateMemberSources()
        {
            var hasChanges = false;
            ParameterDataRecord record = null;
            // With no source the four value lists are detached and the function returns without
            // recalculating, so the rows keep their last values and the flowcell type list stays
            // attached.
            if (_source == null)
            {
                UpdateReplacingCollection(ref _pathLength, null);
                UpdateReplacingCollection(ref _demodTAB, null);
                UpdateReplacingCollection(ref _demodTBA, null);
                UpdateReplacingCollection(ref _tw, null);
                return;
            }

            var path = _source.TryGetValue(ModbusGroups.FlowCell.PathLength, out record) ?
                record : null;

            if (UpdateReplacingCollection(ref _pathLength, path?.ValueList))
                hasChanges = true;

            var demodTAB = _source.TryGetValue(ModbusGroups.SignalProc.DemodTAB, out record) ? record : null;
            if (UpdateReplacingCollection(ref _demodTAB, demodTAB?.ValueList))
                hasChanges = true;

            var demodTBA = _source.TryGetValue(ModbusGroups.SignalProc.DemodTBA, out record) ? record : null;
            if (UpdateReplacingCollection(ref _demodTBA, demodTBA?.ValueList))
                hasChanges = true;


            var tw = _source.TryGetValue(ModbusGroups.FlowCell.Tw, out record) ? record : null;

            if (UpdateReplacingCollection(ref _tw, tw?.ValueList))
                hasChanges = true;

            var flowcellType = _source.TryGetValue(ModbusGroups.FlowCell.Type, out record) ? record : null;

            if (UpdateReplacingCollection(ref _flowcellType, flowcellType?.ValueList))
                hasChanges = true;


            if (hasChanges)
                ReculculateItems();
        }

        /// <summary>
        /// Resolves the measurement provider from the IoC container, falling back to the metric
        /// singleton when the lookup yields null. It assigns the provider to the shared
        /// RowsMetadata entries, so the most recently constructed instance decides their unit
        /// provider.
        /// </summary>
        private void Initialize()
        {
            var svc = SimpleIoc.Default.GetInstance<IMesurementProvider>() ?? MetricSystemProvider.Singleton;

            var dt = new DataTable();
            foreach (var metadata in RowsMetadata)
            {
                metadata.UnitProvider = svc;
                var column = dt.Columns.Add(metadata.Key, metadata.Type);
                column.ReadOnly = metadata.IsReadonly;
                column.Caption = metadata.Header;
            }

            UpdateMemberSources();
        }



        /// <summary>
        /// Compares references only and moves the change handler from the old list to the new one.
        /// It returns true only when the reference changed; passing the same instance again returns
        /// false and does not subscribe a second handler.
        /// </summary>
        private bool UpdateReplacingCollection(ref ReplacingCollection field, ReplacingCollection value)
        {
            if (field != value)
            {
                if (field != null)
                {
                    //Unsubscibe
                    field.CollectionChanged -= OnReplacingCollectionChanged;
                }

                field = value;

                if (field != null)
                {
                    //Subscribe
                    field.CollectionChanged += OnReplacingCollectionChanged;
                }

                return true;
            }

            return false;
        }

        private void OnReplacingCollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ReculculateItems();
        }

        /// <summary>
        /// Skipped while _results holds an unsaved calculation, so live values don't overwrite the
        /// averaged rows. The work is queued on the UI dispatcher because Items is changed there.
        /// </summary>
        public void ReculculateItems()
        {
            if (_results.Count > 0)
                return;

            DispatcherHelper.UIDispatcher.BeginInvoke(new Action(ReculculateItemsInUI));
        }

        /// <summary>
        /// Path count comes from the first flowcell type value parsed as an integer and mapped
        /// through ToPathCount. A missing or unparsable value is treated as type 0, and the count
        /// is doubled when a second device ID is configured; for example, ToPathCount of 4 with a
        /// second device gives 8 rows.
        /// </summary>
        private void ReculculateItemsInUI()
        {
            double val;
            int pathType;
            var pathCount = (Device?.DeviceInfo?.SerialPortConnectionSettings?.SecondDeviceId > 0)
                ? ((FlowcellType)(ushort)(_flowcellType != null && _flowcellType.Count > 0 &&
                                          StringFormatter.TryParseInt(_flowcellType[0], out pathType)
                    ? pathType
                    : 0)).ToPathCount()*2
                : ((FlowcellType) (ushort) (_flowcellType != null && _flowcellType.Count > 0 &&
                                            StringFormatter.TryParseInt(_flowcellType[0], out pathType)
                    ? pathType
                    : 0)).ToPathCount();

            // A change in row count clears the calculated flag, so Save is offered only for rows
            // that match the current path layout.
            if (Items.Count != pathCount)
                IsNewTwCalculated = false;

            while (Items.Count < pathCount)
            {
                // New rows start as NaN placeholders and take 1-based path numbers from their
                // position.
                Items.Add(new AutoTwItem
                {
                    Path = Items.Count + 1,
                    TheorLength = double.NaN,
                    TheorTreveltime = double.NaN,
                    AvgTrevelTime = double.NaN,
                    DeltaTrevelTime = double.NaN,
                    ProgrammedTw = double.NaN,
                    NewTw = "N/A"
                });
            }

            // Removal stops at one row, so a path count of 0 leaves a single row in place when any
            // rows exist.
            while (Items.Count > pathCount && Items.Count > 1)
            {
                Items.RemoveAt(Items.Count - 1);
            }

            // With the default VoS of 0, Calculate divides by zero, so theoretical travel time
            // becomes infinity (or NaN for a zero length) until a VoS is set.
            var vos = VosAga10;

            for (var i = 0; i < Items.Count; i++)
            {
                var vm = Items[i];

                // Each list is indexed by row. A missing entry or unparsable text gives NaN, which
                // passes through Calculate and through Math.Round unchanged. The new Tw output is
                // discarded here, so NewTw keeps "N/A" or the last calculated text.
                var theorLength = _pathLength != null && _pathLength.Count > i &&
                                  StringFormatter.TryParseNumeric(_pathLength[i], out val)
                    ? val
                    : double.NaN;
                var demodTab = _demodTAB != null && _demodTAB.Count > i &&
                               StringFormatter.TryParseNumeric(_demodTAB[i], out val)
                    ? val
                    : double.NaN;
                var demodTba = _demodTBA != null && _demodTBA.Count > i &&
                               StringFormatter.TryParseNumeric(_demodTBA[i], out val)
                    ? val
                    : double.NaN;
                var tw = _tw != null && _tw.Count > i && StringFormatter.TryParseNumeric(_tw[i], out val)
                    ? val
                    : double.NaN;
                double theorTreveltime, avgTime, delta;
                Calculate(vos, tw, theorLength, demodTab, demodTba, out theorTreveltime, out avgTime, out delta, out _);

                vm.TheorLength = Math.Round(theorLength, 4);
                vm.TheorTreveltime = Math.Round(theorTreveltime, 6);
                vm.AvgTrevelTime = Math.Round(avgTime, 4);
                vm.DeltaTrevelTime = Math.Round(delta, 6);
                vm.ProgrammedTw = Math.Round(tw, 4);
            }
        }


        /// <summary>
        /// Order matters: CanCalculateTw guarantees Device is set before it is dereferenced, and
        /// the VoS check runs on the stored value before the dialog can replace it. The path count
        /// here comes from the device state rather than the parsed parameter, so rows are resynced
        /// first, but Items may still differ in size; later loops guard on Items.Count.
        /// </summary>
        private async Task CalculateTw()
        {
            if (!CanCalculateTw())
                return;

            var unitSystem = Device.State.Current.MesurementSystemType.ToFormatProvider(false);

            var pathCount = Device.State.Current.Flowcell.ToPathCount();
            if (Device.DeviceInfo?.SerialPortConnectionSettings?.SecondDeviceId > 0)
            {
                pathCount *= 2;
            }

            if (Items.Count != pathCount)
            {
                // Off the UI thread the row refresh is queued and awaited; on the UI thread it
                // runs directly.
                if (Dispatcher.CurrentDispatcher != DispatcherHelper.UIDispatcher)
                {
                    await DispatcherHelper.UIDispatcher.BeginInvoke(new Action(ReculculateItemsInUI));
                }
                else
                {
                    //already in UI thread
                    ReculculateItemsInUI();
                }
            }


            if (!CheckPreconditions(pathCount))
                return;

            var dataSettingsDialog = SimpleIoc.Default.GetInstance<IMvvmDialogService>();

            var dialogOptions = new AutoTwViewModelOptionsViewModel();

            FillForm(dialogOptions);

            dialogOptions.ConfirmationReceived = dataSettingsDialog.ShowCustomDialog(dialogOptions, 400, 400, "Run options", "Ok", "Cancel");
            if (!dialogOptions.ConfirmationReceived)
            {
                return;
            }

            // The dialog's VoS, converted to metric velocity, replaces the stored value and is
            // used for this run and for later live recalculations.
            VosAga10 = dialogOptions.CalculatedVoS.GetMetricVelocity();


            List<MeterState> sourceData = null;
            if (dialogOptions.LoadNewData)
            {
                sourceData = await CollectNewData();
            }
            else
            {
                sourceData = UseLastDeviceData(dialogOptions.LogLimitDate);
            }
            
            // A cancelled capture returns null and an empty history returns an empty list. Both
            // end the run with earlier results untouched.
            if (sourceData == null || sourceData.Count == 0)
                return;

            //Calculate new Tw

            var pathLengthValues = new List<double>[pathCount];
            var demodTABValues = new List<double>[pathCount];
            var demodTBAValues = new List<double>[pathCount];
            var twValues = new List<double>[pathCount];

            for (var i = 0; i < pathCount; i++)
            {
                pathLengthValues[i] = new List<double>();
                demodTABValues[i] = new List<double>();
                demodTBAValues[i] = new List<double>();
                twValues[i] = new List<double>();
            }

            foreach (var state in sourceData)
            {
                FillItems(state, ModbusGroups.FlowCell.PathLength, pathLengthValues);
                FillItems(state, ModbusGroups.SignalProc.DemodTAB, demodTABValues);
                FillItems(state, ModbusGroups.SignalProc.DemodTBA, demodTBAValues);
                FillItems(state, ModbusGroups.FlowCell.Tw, twValues);
            }

            _results.Clear();

            for (var i = 0; i < pathCount; i++)
            {
                // Tw takes the last sample, while the other inputs are averaged. An empty Tw list
                // gives 0 from LastOrDefault, and DefaultIfEmpty turns an empty list into NaN so
                // Average does not throw; for example, DemodTAB samples 100.2 and 100.4 average to
                // 100.3.
                var tw = twValues[i].LastOrDefault();
                var pathLength = pathLengthValues[i].DefaultIfEmpty(double.NaN).Average();
                var demodTAB = demodTABValues[i].DefaultIfEmpty(double.NaN).Average();
                var demodTBA = demodTBAValues[i].DefaultIfEmpty(double.NaN).Average();

                double theorTreveltime, avgTime, delta, newTw;
                Calculate(VosAga10, tw, pathLength, demodTAB, demodTBA, out theorTreveltime, out avgTime, out delta, out newTw);

                // _results gets exactly pathCount entries even when fewer rows exist, and all of
                // them are written on save.
                _results.Add(newTw);

                if (Items.Count > i)
                {
                    var vm = Items[i];
                    vm.TheorLength = pathLength;
                    vm.TheorTreveltime = theorTreveltime;
                    vm.AvgTrevelTime = avgTime;
                    vm.DeltaTrevelTime = delta;
                    vm.ProgrammedTw = tw;
                    // F4 keeps four decimals; a NaN result shows as "NaN".
                    vm.NewTw = newTw.ToString("F4");
                }
            }

            // From here ReculculateItems stays suppressed until SaveCalculatedTw clears _results.
            IsNewTwCalculated = _results.Count > 0;
        }

        /// <summary>
        /// Array index equals the path index. NaN and infinite samples are skipped so averages use
        /// only finite values, and an absent parameter leaves the lists unchanged.
        /// </summary>
        private static void FillItems(MeterState state, ushort modbusId, List<double>[] destination)
        {
            var demodTABModel = state.TryGetParameter(modbusId);
            if (demodTABModel?.Values == null)
                return;

            for (var i = 0; i < demodTABModel.Values.Length && i < destination.Length; i++)
            {
                var val = demodTABModel.Values[i].Numeric;
                if (!double.IsNaN(val) && !double.IsInfinity(val))
                    destination[i].Add(val);
            }
        }

        /// <summary>
        /// Every failed check shows its own message and returns false. The VoS test treats anything
        /// below double.Epsilon as unset: negative values get the positive-value message, while 0
        /// or a tiny positive value gets the enter-a-value message.
        /// </summary>
        private bool CanCalculateTw()
        {
            var dataSettingsDialog = SimpleIoc.Default.GetInstance<IMvvmDialogService>();

            if (Device == null || _source == null)
            {
                dataSettingsDialog.ShowMessage("No device selected", "");
                return false;
            }

            if (!Device.IsConnected)
            {
                dataSettingsDialog.ShowMessage("Please connect the device first", "");
                return false;
            }

            if (VosAga10 < double.Epsilon)
            {
                if (VosAga10 < 0)
                {
                    dataSettingsDialog.ShowMessage("Theoretical VoS value must be a positive value", "");
                    return false;
                }
                else
                {
                    dataSettingsDialog.ShowMessage("Please enter theoretical VoS value before starting the calculation", "");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts with a clone of the current state, then appends a clone on every StateUpdated
        /// event for 300 steps of 100 ms, about 30 seconds. Samples without a timestamp get the
        /// local time. The finally block closes the progress dialog and removes the handler on
        /// completion, cancel or exception, so later updates are no longer recorded.
        /// </summary>
        private async Task<List<MeterState>> CollectNewData()
        {
            var dataSettingsDialog = SimpleIoc.Default.GetInstance<IMvvmDialogService>();

            var pb = await dataSettingsDialog.ShowProgressAsync("Collecting data...", "");
            var records = new List<MeterState>();
            records.Add(Device.State.Current.Clone());
            Action<MeterStateContainer> onHistoryUpdated = container =>
            {
                var item = container.Current.Clone();
                if (!item.StateTime.HasValue)
                {
                    item.StateTime = DateTime.Now;
                }
                records.Add(item);
            };

            try
            {
                Device.State.StateUpdated += onHistoryUpdated;

                const int max = 300;
                pb.Maximum = max;
                pb.Minimum = 0;

                pb.SetProgress(0);
                for (var i = 0; i < max; i++)
                {
                    await Task.Delay(100);
                    if (pb.IsCanceled)
                        return null;

                    pb.SetProgress(i + 1);
                    // For example, step i = 149 gives 150 / 300 = 0.5, shown as 50 percent in the
                    // culture's percent format.
                    pb.SetMessage(string.Format("Progress: {0:p0}", (i + 1.0) / max));
                }

                if (pb.IsCanceled)
                    return null;
            }
            finally
            {
                await pb.CloseAsync();
                Device.State.StateUpdated -= onHistoryUpdated;
            }

            if (records.Count == 0)
                throw new Exception("No data logged");

            return records;
        }

        /// <summary>
        /// Keeps history strictly after minDate in ascending time order. Entries with no StateTime
        /// drop out because a lifted comparison with null is false.
        /// </summary>
        private List<MeterState> UseLastDeviceData(DateTime minDate)
        {
            return new List<MeterState>(Device.State.History.Where(x => x.StateTime > minDate).OrderBy(x => x.StateTime));
        }

        /// <summary>
        /// History counts as sufficient when its earliest timestamp is at least 30 seconds old; for
        /// example, an earliest sample 40 s old sets IsDataLoaded and defaults to reusing history.
        /// If no entry has a timestamp, Min returns null and the null comparison is false, so a new
        /// capture is proposed.
        /// </summary>
        private void FillForm(AutoTwViewModelOptionsViewModel options)
        {
            var logLimit = TimeService.Default.GetCurrentTime();
            bool isDataLoaded;
            var logLimitDate = logLimit.AddSeconds(-30);

            if (Device.State.History.Count > 0)
            {
                var historyMinDate = Device.State.History
                    .Select(x => x.StateTime)
                    .Where(x => x.HasValue)
                    .Min();

                logLimit = logLimitDate;
                isDataLoaded = historyMinDate <= logLimit;
            }
            else
            {
                isDataLoaded = false;
            }

            options.IsDataLoaded = isDataLoaded;
            options.LoadNewData = !isDataLoaded;
            options.Aga10Calculator = Device.UimCare.TabContent.Aga10Calculator;
            options.Device = Device;
            options.LogLimitDate = logLimitDate;

            // The VoS field is pre-filled with the stored value and labelled with the velocity
            // unit of the device's measurement system.
            var velocityUnitName = Device.State.Current.MesurementSystemType == MesurementSystemType.UsCustomary
                ? UsCustomarySystemResources.Velocity : MetricSystemResources.Velocity;

            options.CalculatedVoS.Reset(VosAga10, velocityUnitName);
        }


        /// <summary>
        /// Gathers live per-path performance and SNR values plus the first VOGCor value, then adds
        /// one warning entry per failed check. NaN values compare false and raise no warning.
        /// Warnings label paths from 0, while rows number them from 1. The function returns true
        /// when all checks pass, otherwise the dialog result, where Continue proceeds.
        /// </summary>
        private bool CheckPreconditions(int pathCount)
        {
            var collection = new AutoTwViewPreconditionCollection
            {
                Title = "The next preconditions are not met. Press 'Continue' to ignore this warning"
            };

            var profilePerformance = new List<double>();
            var demodPerfSnrAb = new List<double>();
            var demodPerfSnrBa = new List<double>();
            ParameterDataRecord record;
            double val;
            if (_source.TryGetValue(ModbusGroups.SignalProc.DemodPerf, out record) && record != null)
            {
                if (record.ValueList?.Count > 0 == true)
                {
                    foreach (var rawVal in record.ValueList)
                    {
                        profilePerformance.Add(StringFormatter.TryParseNumeric(rawVal, out val) ? val : double.NaN);
                    }
                }
            }

            if (_source.TryGetValue(ModbusGroups.SignalProc.SNR_AB, out record) && record != null)
            {
                if (record.ValueList?.Count > 0 == true)
                {
                    foreach (var rawVal in record.ValueList)
                    {
                        demodPerfSnrAb.Add(StringFormatter.TryParseNumeric(rawVal, out val) ? val : double.NaN);
                    }
                }
            }

            if (_source.TryGetValue(ModbusGroups.SignalProc.SNR_BA, out record) && record != null)
            {
                if (record.ValueList?.Count > 0 == true)
                {
                    foreach (var rawVal in record.ValueList)
                    {
                        demodPerfSnrBa.Add(StringFormatter.TryParseNumeric(rawVal, out val) ? val : double.NaN);
                    }
                }
            }

            var vogCorVal = double.NaN;
            if (_source.TryGetValue(ModbusGroups.Velocity.VOGCor, out record) && record != null)
            {
                if (record.ValueList?.Count > 0 == true)
                {
                    var rawVal = record.ValueList[0];
                    if (StringFormatter.TryParseNumeric(rawVal, out val))
                        vogCorVal = val;
                }
            }
            
            // The limit is 3 in metric velocity, read back in the device's unit system so it
            // matches the units of the VOGCor value.
            var vogcomb = new VelocityViewModel();
            vogcomb.SetMetric(3);
            var newUnitProvider = Device.State.Current.MesurementSystemType;
            var vogcombVal = newUnitProvider == MesurementSystemType.UsCustomary ? vogcomb.GetUsCustomary() : vogcomb.GetMetricVelocity();
            var unitSys = newUnitProvider.ToFormatProvider(false);
            var allMeetConditions = true;
            // With no readable VOGCor value, vogCorVal stays NaN and this test is false.
            if (Math.Abs(vogCorVal) > vogcombVal)
            {
                collection.Add(new AutoTwViewPrecondition
                {
                    Title = string.Format("|VoGcomb| < {0:0.####} {1}", vogcombVal, unitSys.ConvertToMesurementUnit(PhysicalPropertyType.Velocity)),
                    Actual = vogCorVal.ToString("0.####")
                });

                allMeetConditions = false;
            }

            if (!Device.Model.MeterStatus.HasFlag(MeterStatus.CalibrationSwitch))
            {
                collection.Add(new AutoTwViewPrecondition
                {
                    Title = "Calibration switch unlocked",
                    Actual = "Calibration switch on"
                });
                allMeetConditions = false;
            }

            for (var i = 0; i < profilePerformance.Count && i < pathCount; i++)
            {
                // Performance must be at least 99.9999, so a value that prints as 100 still
                // passes.
                if (profilePerformance[i] < 99.9999)
                {
                    collection.Add(new AutoTwViewPrecondition
                    {
                        Title = $"Path{i} performance is 100%",
                        Actual = profilePerformance[i].ToString("0.####")
                    });
                    allMeetConditions = false;
                }
            }

            for (var i = 0; i < demodPerfSnrAb.Count && i < pathCount; i++)
            {
                if (demodPerfSnrAb[i] < 45.0)
                {
                    collection.Add(new AutoTwViewPrecondition
                    {
                        Title = $"Path{i} SNR AB > 45 {unitSys.ConvertToMesurementUnit(PhysicalPropertyType.Loudness)}",
                        Actual = demodPerfSnrAb[i].ToString("0.####")
                    });
                    allMeetConditions = false;
                }
            }

            for (var i = 0; i < demodPerfSnrBa.Count && i < pathCount; i++)
            {
                if (demodPerfSnrBa[i] < 45.0)
                {
                    collection.Add(new AutoTwViewPrecondition()
                    {
                        Title = $"Path{i} SNR BA > 45 {unitSys.ConvertToMesurementUnit(PhysicalPropertyType.Loudness)}",
                        Actual = demodPerfSnrBa[i].ToString("0.####")
                    });
                    allMeetConditions = false;
                }
            }

            if (allMeetConditions)
                return true;

            var dataSettingsDialog = SimpleIoc.Default.GetInstance<IMvvmDialogService>();

            return dataSettingsDialog.ShowCustomDialog(collection, 400, 400, "Warning", "Continue", "Cancel");
        }

        /// <summary>
        /// Example: vos 400 and pathLength 0.5 give theorTreveltime 1,000,000 × 0.5 / 400 = 1250.
        /// TAB 1251 and TBA 1253 average to 1252, and delta = 1000 × (1250 − 1252) = −2000. With tw
        /// 10, newTw = 10 − (−2000 / 1000) = 12. Delta is scaled by 1000 for display and scaled
        /// back before it is applied.
        /// </summary>
        private void Calculate(double vos, double tw, double pathLength, double domodTab, double demodTba, out double theorTreveltime, out double avgTime, out double delta, out double newTw)
        {
            theorTreveltime = 1000000.0 * pathLength / vos;
            avgTime = (domodTab + demodTba) / 2.0;
            delta = 1000.0 * (theorTreveltime - avgTime);
            newTw = Math.Round(tw - delta / 1000.0, 4);
        }

        /// <summary>
        /// _results and the flag are cleared after SetTw returns, even when SetTw rejected the
        /// values or the device was disconnected.
        /// </summary>
        private async Task SaveCalculatedTw()
        {
            await SetTw(_results);
            _results.Clear();
            IsNewTwCalculated = false;
        }


        /// <summary>
        /// Validation covers the whole list: one value below double.Epsilon or NaN rejects every
        /// value, and any value above 100 needs confirmation (infinity also triggers that prompt).
        /// Values are written as default-format strings into the Tw record's value list by path
        /// index, and only finite values are written or shown in the ProgrammedTw column.
        /// </summary>
        public async Task SetTw(List<double> values)
        {
            var dataSettingsDialog = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
            if (Device == null || !Device.IsConnected)
            {
                dataSettingsDialog.ShowMessage("Device not connected", "");
                return;
            }

            if (values.Any(x => x < double.Epsilon || double.IsNaN(x)))
            {
                dataSettingsDialog.ShowNotification("New Tw values must be positive", "Error");
                return;
            }


            if (values.Any(x => x > 100))
            {
                var result = await dataSettingsDialog.ShowMessageAsync("Warning", "Some Tw values are greater than 100",
                    MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Continue",
                        NegativeButtonText = "Cancel"
                    });

                if (result != MessageDialogResult.Affirmative)
                    return;
            }

            ParameterDataRecord record;
            if (!Source.TryGetValue(ModbusGroups.FlowCell.Tw, out record) || record?.ValueList == null) return;
            for (var i = 0; i < values.Count && i < record.ValueList.Count; i++)
            {
                var newVal = values[i];
                if (!double.IsNaN(newVal) && !double.IsInfinity(newVal))
                {
                    record.ValueList[i] = newVal.ToString();

                    if (Items.Count > i)
                    {
                        Items[i].ProgrammedTw = newVal;
                    }
                }
            }
        }
    }
}
