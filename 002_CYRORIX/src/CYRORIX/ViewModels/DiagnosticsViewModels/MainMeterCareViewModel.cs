/*
 * Backs a meter-care signal screen by holding raw AB and BA points for four paths, three derived
 * signal sets named Zoom, D and DD, and per-path additional parameters, plus a list of text
 * snapshots of all of them. AppendLine and LoadFromStream add snapshots through ToDto and
 * SerializaToLine. Setting SelectedLine goes through UpdateLine, which clamps the index and
 * restores the chosen snapshot with DeserializeFromLine. Load parses a CSV of 512 rows per signal
 * into snapshots. Save can first re-read signals through the live data job, then writes every
 * snapshot in that same CSV layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using CYRORIX.AppSettings;
using CYRORIX.Jobs;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// The chart containers (Raw, SignalTypes, AdditionalData) show one snapshot at a time, while
    /// _loadedLines holds every snapshot as positional text. A snapshot therefore keeps only what
    /// ToDto writes: Y values and the sixteen parameters per path.
    /// </summary>
    public class MainMeterCareViewModel : BasicViewModel
    {
        private IMvvmDialogService _dialogService;
        private ICommand _readCommand;
        private ICommand _stopCommand;
        private ICommand _clearChartsCommand;
        private ICommand _continuousCommand;
        private ICommand _loadCommand;
        private ICommand _saveCommand;
        private ICommand _previousCommand;
        private ICommand _nextCommand;
        /// <summary>
        /// One-based position in _loadedLines of the snapshot on screen; 0 means none is selected,
        /// and UpdateLine forces 0 whenever the list is empty.
        /// </summary>
        private int _selectedLine;
        private bool _canMovePrevious;
        private bool _canMoveNext;
        /// <summary>
        /// Built once by SignalTypes; its order also sets the order in which ToDto and
        /// DeserializeFromLine walk the derived signals.
        /// </summary>
        private SignalMeterCareContainer[] _signalTypes;
        private IEnumerable<SignalMeterCareContainer> _availableSignalTypes;
        private SignalMeterCareContainer _selectedSignalType;
        private bool _isContinuousReadingOn;
        private bool _isUpdating;
        private bool _isPath2Checked;
        private bool _isPath3Checked;
        private bool _isPath4Checked;
        private bool _isPath5Checked;
        private bool _isPath6Checked;
        private bool _isPath7Checked;
        private bool _isPath8Checked;
        /// <summary>
        /// Source of the flow cell type read by OnFlowCellTypeChanged; the temporary instances
        /// built during load and save get the same state object.
        /// </summary>
        private MeterStateContainer _state;

        /// <summary>
        /// Resolved from SimpleIoc on first use rather than in the constructor, then cached in the
        /// field.
        /// </summary>
        private IMvvmDialogService DialogService => _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>());

        /// <summary>
        /// Each command is created on first access and reused afterwards, so every binding gets the
        /// same instance.
        /// </summary>
        public ICommand ReadCommand => _readCommand ?? (_readCommand = new SafeRelayCommandWithMessage(Read));

        public ICommand StopCommand => _stopCommand ?? (_stopCommand = new SafeRelayCommandWithMessage(Stop));

        public ICommand ClearChartsCommand => _clearChartsCommand ?? (_clearChartsCommand = new SafeRelayCommandWithMessage(ClearCharts));

        public ICommand ContinuousCommand => _continuousCommand ?? (_continuousCommand = new SafeRelayCommandWithMessage(Continuous));

        public ICommand LoadCommand => _loadCommand ?? (_loadCommand = new SafeRelayCommandWithMessage(Load));

        /// <summary>
        /// Save is async void, so the command returns at Save's first await; Save catches its own
        /// errors from the read and write steps.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new SafeRelayCommandWithMessage(() => Save()));

        /// <summary>
        /// Previous and Next only shift SelectedLine by one; the setter and UpdateLine clamp the
        /// result to 1..count and load that snapshot.
        /// </summary>
        public ICommand PreviousCommand =>
            _previousCommand ?? (_previousCommand = new SafeRelayCommandWithMessage(() => SelectedLine -= 1));

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new SafeRelayCommandWithMessage(() => SelectedLine += 1));

        public int SelectedLine
        {
            get => _selectedLine;
            set
            {
                Set(ref _selectedLine, value);
                UpdateLine(_selectedLine);

                CanMovePrevious = _loadedLines != null && SelectedLine > 1;
                CanMoveNext = _loadedLines != null && SelectedLine < _loadedLines.Count;
            }
        }

        public bool CanMovePrevious
        {
            get => _canMovePrevious;
            set => Set(ref _canMovePrevious, value);
        }

        public bool CanMoveNext
        {
            get => _canMoveNext;
            set => Set(ref _canMoveNext, value);
        }

        /// <summary>
        /// Nested initializers such as Ab = { ... } set properties on the Ab and Ba objects each
        /// container already owns instead of assigning new ones, so SignalMeterCareContainer must
        /// create them itself. Every container points at the same per-direction AdditionalData
        /// objects, and only Zoom shows detection points and zero crossings.
        /// </summary>
        public SignalMeterCareContainer[] SignalTypes =>
            _signalTypes ?? (_signalTypes = new[]
            {
                new SignalMeterCareContainer()
                {
                    SignalName = "Zoom",
                    Ab = { Additional = AdditionalData.Ab, IsDetectionPointVisible = true, IsZeroCrossVisible = true },
                    Ba = { Additional = AdditionalData.Ba, IsDetectionPointVisible = true, IsZeroCrossVisible = true }
                },
                new SignalMeterCareContainer()
                {
                    SignalName = "D",
                    Ab = { Additional = AdditionalData.Ab },
                    Ba = { Additional = AdditionalData.Ba }
                },
                new SignalMeterCareContainer()
                {
                    SignalName = "DD",
                    Ab = { Additional = AdditionalData.Ab },
                    Ba = { Additional = AdditionalData.Ba }
                },
            });
        /// <summary>
        /// Lookups by name into SignalTypes; they find nothing and return null if these literals
        /// drift from the names set above.
        /// </summary>
        public SignalMeterCareContainer Zoom => SignalTypes.FirstOrDefault(x => x.SignalName == "Zoom");
        public SignalMeterCareContainer D => SignalTypes.FirstOrDefault(x => x.SignalName == "D");
        public SignalMeterCareContainer DD => SignalTypes.FirstOrDefault(x => x.SignalName == "DD");

        /// <summary>
        /// Filled lazily by GetAvailableSignalTypes and replaced on each access level change
        /// message.
        /// </summary>
        public IEnumerable<SignalMeterCareContainer> AvailableSignalTypes
        {
            get => _availableSignalTypes ?? (_availableSignalTypes = GetAvailableSignalTypes());
            set => Set(ref _availableSignalTypes, value);
        }

        /// <summary>
        /// Falls back to the first signal type whenever the field is null, including after
        /// OnUserAccessLevelChangedMessage assigns null because no type is permitted.
        /// </summary>
        public SignalMeterCareContainer SelectedSignalType
        {
            get => _selectedSignalType ?? (_selectedSignalType = SignalTypes[0]);
            set => Set(ref _selectedSignalType, value);
        }

        public bool IsContinuousReadingOn
        {
            get => _isContinuousReadingOn;
            set => Set(ref _isContinuousReadingOn, value);
        }

        public bool IsUpdating
        {
            get => _isUpdating;
            set => Set(ref _isUpdating, value);
        }

        /// <summary>
        /// True for the whole run of Update, reads included.
        /// </summary>
        public bool IsSaving { get; set; }

        /// <summary>
        /// True while ReadAll waits on the live data job.
        /// </summary>
        public bool IsAll { get; set; }

        /// <summary>
        /// Checking a path passes its zero-based index to UpdateSelected, path 1 as 0 up to path 8
        /// as 7; unchecking does nothing more, and re-checking an already checked path still calls
        /// UpdateSelected. The same pattern holds for all eight paths.
        /// </summary>
        public bool IsPath1Checked
        {
            get => _isPath1Checked;
            set
            {
                Set(ref _isPath1Checked, value);
                if (value)
                {
                    UpdateSelected(0);
                }
            }
        }

        public bool IsPath2Checked
        {
            get => _isPath2Checked;
            set
            {
                Set(ref _isPath2Checked, value);
                if (value)
                {
                    UpdateSelected(1);
                }
            }
        }

        public bool IsPath3Checked
        {
            get => _isPath3Checked;
            set
            {
                Set(ref _isPath3Checked, value);
                if (value)
                {
                    UpdateSelected(2);
                }
            }
        }

        public bool IsPath4Checked
        {
            get => _isPath4Checked;
            set
            {
                Set(ref _isPath4Checked, value);
                if (value)
                {
                    UpdateSelected(3);
                }
            }
        }

        public bool IsPath5Checked
        {
            get => _isPath5Checked;
            set
            {
                Set(ref _isPath5Checked, value);
                if (value)
                {
                    UpdateSelected(4);
                }
            }
        }

        public bool IsPath6Checked
        {
            get => _isPath6Checked;
            set
            {
                Set(ref _isPath6Checked, value);
                if (value)
                {
                    UpdateSelected(5);
                }
            }
        }

        public bool IsPath7Checked
        {
            get => _isPath7Checked;
            set
            {
                Set(ref _isPath7Checked, value);
                if (value)
                {
                    UpdateSelected(6);
                }
            }
        }

        public bool IsPath8Checked
        {
            get => _isPath8Checked;
            set
            {
                Set(ref _isPath8Checked, value);
                if (value)
                {
                    UpdateSelected(7);
                }
            }
        }

        public string SigPathMask { get; set; }

        /// <summary>
        /// Set to RepeatCount by Read and to 0 by Stop; nothing in this class counts it down.
        /// </summary>
        public int CurrentRepeatCount { get; set; }
        
        /// <summary>
        /// Number of signals requested: Read rejects values below 1, Update reads this many times,
        /// and LoadFromStream overwrites it with the number of snapshots it loaded.
        /// </summary>
        public int RepeatCount
        {
            get => _repeatCount;
            set => Set(ref _repeatCount, value);
        }

        public bool IsAbVisible
        {
            get => _isAbVisible;
            set => Set(ref _isAbVisible, value);
        }

        public bool IsBaVisible
        {
            get => _isBaVisible;
            set => Set(ref _isBaVisible, value);
        }

        /// <summary>
        /// Only a real change, where Set returns true, resets the path choice: path 1 is checked,
        /// which calls UpdateSelected(0), and paths 2 to 8 are unchecked.
        /// </summary>
        public FlowcellType Flowcell
        {
            get => _flowcellType;
            set
            {
                if (Set(ref _flowcellType, value))
                {
                    IsPath1Checked = true;
                    IsPath2Checked = false;
                    IsPath3Checked = false;
                    IsPath4Checked = false;
                    IsPath5Checked = false;
                    IsPath6Checked = false;
                    IsPath7Checked = false;
                    IsPath8Checked = false;
                }
            }
        }

        /// <summary>
        /// Each entry is one SerializaToLine output of 16448 fields: 64 additional values (4 paths
        /// × 16), 2 × 4 × 512 raw values and 3 × 2 × 4 × 512 derived values.
        /// </summary>
        private readonly List<string> _loadedLines = new List<string>();

        public SignalMeterCareContainer SelectedSignal { get; } = new SignalMeterCareContainer();

        /// <summary>
        /// DeserializeFromLine writes paths 0 to 3 into PointsAb and PointsBa, so both arrays need
        /// at least four entries.
        /// </summary>
        public RawMeterCareViewModel Raw { get; } = new RawMeterCareViewModel();

        /// <summary>
        /// The constructor gives Raw these same objects, and SignalTypes references them too, so a
        /// change to a path's parameters is seen through all three.
        /// </summary>
        public SignalMeterCareAdditionalDataAbBaContainer AdditionalData { get; } = new SignalMeterCareAdditionalDataAbBaContainer();


        /// <summary>
        /// SetValue writes this for rows past the end of a point list, and LoadFromStream treats it
        /// as an absent cell that adds no point.
        /// </summary>
        private const string EmptySignalText = "-0";

        /// <summary>
        /// Field initializers like these and _loadedLines run before the constructor body, so the
        /// defaults are in place when the constructor calls the access level handler.
        /// </summary>
        private bool _isPath1Checked = true;
        private int _repeatCount = 1;
        private bool _isAbVisible = true;
        private bool _isBaVisible = true;
        private FlowcellType _flowcellType = FlowcellType.Uim4;

        // ReSharper disable InconsistentNaming

        /*
         RAW_AB[P1][1],RAW_AB[P1][2]    <- path, line индекс
         */

        private const string RawAbKey = "RAW_AB";
        /// <summary>
        /// These names only label entries in ToDto; SerializaToLine drops every key, so stored
        /// fields are matched by position alone.
        /// </summary>
        private const string RawBaKey = "RAW_BA";
        private const string AbSuffixKey = "_AB";
        private const string BaSuffixKey = "_BA";
        /// <summary>
        /// Each of these keys gets a one-based path suffix such as [1] in ToDto, and ToDto emits
        /// them in this declared order.
        /// </summary>
        private const string DetectionPointAbKey = "DemodDtPtCorAB";
        private const string DetectionPointBaKey = "DemodDtPtCorBA";
        private const string InterceptXAbKey = "XInterceptAB";
        private const string InterceptXBaKey = "XInterceptBA";
        private const string SnrAbKey = "SNR_AB";
        private const string SnrBaKey = "SNR_BA";
        private const string ZeroCrossAbKey = "DemodZCrossAB";
        private const string ZeroCrossBaKey = "DemodZCrossBA";
        private const string ZoomStartAbRdKey = "ZoomStartABRD";
        private const string ZoomStartBaRdKey = "ZoomStartBARD";
        private const string DemodTAbKey = "DemodTAB";
        private const string DemodTBaKey = "DemodTBA";
        private const string EnvSlopeAbKey = "EnvSlopeAB";
        private const string EnvSlopeBaKey = "EnvSlopeBA";
        private const string PktSkipAbKey = "PktSkipAB";
        private const string PktSkipBaKey = "PktSkipBA";

        // ReSharper restore InconsistentNaming


        public MainMeterCareViewModel(MeterStateContainer state)
        {
            // The access level handler runs once with null so AvailableSignalTypes and
            // SelectedSignalType are filled before any message arrives. The flow cell registration
            // uses ModbusGroups.FlowCell.Type as the token, so only messages sent with that token
            // reach OnFlowCellTypeChanged.
            _state = state;
            Raw.Ab.Additional = AdditionalData.Ab;
            Raw.Ba.Additional = AdditionalData.Ba;
            Messenger.Default.Register<UserAccessLevelChangedMessage>(this, OnUserAccessLevelChangedMessage);
            OnUserAccessLevelChangedMessage(null);

            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(
                this,
                ModbusGroups.FlowCell.Type,
                OnFlowCellTypeChanged);
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage value)
        {
            // The message payload is ignored; the type is re-read from the shared state, and the
            // Flowcell setter resets the paths only when it changed.
            Flowcell = _state.Current.Flowcell;
        }

        private void Read()
        {
            // A count of 0 or less shows a message and leaves the loaded lines as they are.
            if (RepeatCount <= 0)
            {
                DialogService.ShowMessage("'# of signal' should be greater than 0", "");
                return;
            }

            // Clearing before UpdateLine(0) makes UpdateLine drop SelectedLine to 0 and turn off
            // both navigation flags; this method reads nothing itself and only sets the counter
            // and IsUpdating.
            _loadedLines.Clear();
            UpdateLine(0);
            CurrentRepeatCount = RepeatCount;
            IsUpdating = true;
        }

        private void Stop()
        {
            // IsUpdating is left as it is; only the counter and the continuous flag are reset.
            CurrentRepeatCount = 0;
            IsContinuousReadingOn = false;
        }

        private void Continuous()
        {
            // Same reset as Read, without the count check and without setting CurrentRepeatCount.
            _loadedLines.Clear();
            UpdateLine(0);

            IsContinuousReadingOn = true;
            IsUpdating = true;
        }

        public void ClearCharts()
        {
            // Clears plotted points only; AdditionalData and _loadedLines stay, so selecting a
            // line again restores the charts. PointsBa is indexed with the length of PointsAb, so
            // the two arrays need the same size.
            for (int j = 0; j < Raw.PointsAb.Length; j++)
            {
                Raw.PointsAb[j].Clear();
                Raw.PointsBa[j].Clear();
            }

            foreach (var containerToClear in SignalTypes)
            {
                foreach (var pts in containerToClear.Ab.Points)
                {
                    pts.Clear();
                }

                foreach (var pts in containerToClear.Ba.Points)
                {
                    pts.Clear();
                }
            }
        }

        public void ClearCharts(int pathIndex)
        {
            // Out-of-range indexes are ignored. Unlike the overload above, this one also resets
            // the path's additional data: numeric fields to null, text fields to empty strings.
            if (pathIndex < 0 || pathIndex >= Raw.PointsAb.Length)
            {
                return;
            }

            Raw.PointsAb[pathIndex].Clear();
            Raw.PointsBa[pathIndex].Clear();

            foreach (var containerToClear in SignalTypes)
            {
                // Each container is checked against its own path count, which may differ from the
                // count in Raw.
                if (pathIndex >= 0 && pathIndex < containerToClear.Ab.Points.Length)
                {
                    containerToClear.Ab.Points[pathIndex].Clear();
                    containerToClear.Ba.Points[pathIndex].Clear();
                }
            }

            var dataAb = AdditionalData.Ab[pathIndex];
            var dataBa = AdditionalData.Ba[pathIndex];
            dataAb.DetectionPoint = null;
            dataBa.DetectionPoint = null;
            dataAb.ZeroCross = null;
            dataBa.ZeroCross = null;
            dataAb.Snr = "";
            dataBa.Snr = "";
            dataAb.InterceptX = "";
            dataBa.InterceptX = "";
            dataAb.ZoomStartRd = "";
            dataBa.ZoomStartRd = "";
            dataAb.DemodT = "";
            dataBa.DemodT = "";
            dataAb.EnvSlope = "";
            dataBa.EnvSlope = "";
            dataAb.PktSkip = "";
            dataBa.PktSkip = "";
        }

        private void Load()
        {
            LoadFormat3();
        }

        private void LoadFormat3()
        {
            // Opens the dialog in the selected meter's signal folder, falling back to the devices
            // root when that folder is null or the meter is marked deleted; LoadFromStream does
            // the parsing.
            var mainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();

            string initialDirectory = mainViewModel?.SidePanel.SelectedMeterInfo?.FileManager.SignalFilesRoot;
            if (initialDirectory == null || mainViewModel.SidePanel.SelectedMeterInfo.IsDeleted)
            {
                initialDirectory = SelrevoFileManager.Default.DevicesRoot;
            }

            DialogService.LoadFromFileStream(
                LoadFromStream,
                false,
                null,
                initialDirectory,
                ".csv");
        }

        private void LoadFromStream(Stream stream, string filename)
        {
            // Replaces all snapshots. The expected layout is what SaveWithFormat3 writes: one
            // header, then rows whose first cell is the signal number, followed by eight cells for
            // each path (raw AB, raw BA, Zoom AB, Zoom BA, D AB, D BA, DD AB, DD BA), 33 cells in
            // all.
            _loadedLines.Clear();

            using (var sr = new StreamReader(stream))
            {
                // Each signal is parsed into a fresh view model, so ToDto can serialize it without
                // touching the charts of this instance.
                MainMeterCareViewModel curr = null;
                sr.ReadLine(); // Skip header
                string firstCell = null;
                int loadedPointsCount = 0;
                while (true)
                {
                    var line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    var cols = line.Split(',');
                    int index = 0;
                    // Rows are grouped by runs of an equal first cell. When the value changes, the
                    // finished group becomes a line and the row counter restarts at 0, so a number
                    // repeated later in the file starts a new group.
                    if (firstCell != cols[0])
                    {
                        firstCell = cols[0];
                        if (curr != null)
                        {
                            _loadedLines.Add(SerializaToLine(curr.ToDto()));
                        }

                        curr = new MainMeterCareViewModel(_state);
                        loadedPointsCount = 0;
                    }

                    // Four paths per row; index is pre-incremented, so path 0 reads cells 1 to 8,
                    // path 1 reads cells 9 to 16, and so on.
                    const int lineCount = 4;
                    for (int i = 0; i < lineCount; i++)
                    {
                        // In the first ten rows of a group, counters 0 to 9, the raw columns carry
                        // additional parameters: the raw chart gets a zero point and
                        // UpdateAdditionalDataByIndex stores the value. Example: counter 2 with
                        // 12.5 in RAWAB[1] adds (3, 0) to path 0 and sets its AB Snr to 12.5 in
                        // the UI culture. A raw cell that fails to parse and is not the empty
                        // marker still adds a zero point.
                        if (StringFormatter.TryParseNumeric(cols[++index], out double value))
                        {
                            if (loadedPointsCount > 9)
                            {
                                curr.Raw.PointsAb[i].Add(new DataPoint(loadedPointsCount + 1, value));
                            }
                            else
                            {
                                // store in additional data
                                curr.Raw.PointsAb[i].Add(new DataPoint(loadedPointsCount + 1, 0));
                                UpdateAdditionalDataByIndex(curr.AdditionalData.Ab[i], loadedPointsCount, value.ToString(Conventions.Formatting.UiCulture));
                            }
                        }
                        else if (cols[index] != EmptySignalText)
                        {
                            curr.Raw.PointsAb[i].Add(new DataPoint(loadedPointsCount + 1, 0));
                        }

                        // Same handling for the raw BA cell, which feeds the BA side of the path's
                        // additional data.
                        if (StringFormatter.TryParseNumeric(cols[++index], out var value2))
                        {
                            if (loadedPointsCount > 9)
                            {
                                curr.Raw.PointsBa[i].Add(new DataPoint(loadedPointsCount + 1, value2));
                            }
                            else
                            {
                                // store in additional data
                                curr.Raw.PointsBa[i].Add(new DataPoint(loadedPointsCount + 1, 0));
                                UpdateAdditionalDataByIndex(curr.AdditionalData.Ba[i], loadedPointsCount, value2.ToString(Conventions.Formatting.UiCulture));
                            }
                        }
                        else if (cols[index] != EmptySignalText)
                        {
                            curr.Raw.PointsBa[i].Add(new DataPoint(loadedPointsCount + 1, 0));
                        }

                        // A derived cell adds a point only when it is not the empty marker and
                        // parses; anything else is skipped, so a short signal leaves its list
                        // shorter instead of padding it.
                        if (cols[++index] != EmptySignalText)
                        {
                            // try to parse AB
                            if (StringFormatter.TryParseNumeric(cols[index], out var value3))
                            {
                                curr.Zoom.Ab.Points[i].Add(new DataPoint(loadedPointsCount + 1, value3));
                            }
                        }

                        if (cols[++index] != EmptySignalText)
                        {
                            // try to parse BA
                            if (StringFormatter.TryParseNumeric(cols[index], out var value4))
                            {
                                curr.Zoom.Ba.Points[i].Add(new DataPoint(loadedPointsCount + 1, value4));
                            }
                        }

                        if (cols[++index] != EmptySignalText)
                        {
                            // try to parse AB
                            if (StringFormatter.TryParseNumeric(cols[index], out var value3))
                            {
                                curr.D.Ab.Points[i].Add(new DataPoint(loadedPointsCount + 1, value3));
                            }
                        }

                        if (cols[++index] != EmptySignalText)
                        {
                            // try to parse BA
                            if (StringFormatter.TryParseNumeric(cols[index], out var value4))
                            {
                                curr.D.Ba.Points[i].Add(new DataPoint(loadedPointsCount + 1, value4));
                            }
                        }

                        if (cols[++index] != EmptySignalText)
                        {
                            // try to parse AB
                            if (StringFormatter.TryParseNumeric(cols[index], out var value3))
                            {
                                curr.DD.Ab.Points[i].Add(new DataPoint(loadedPointsCount + 1, value3));
                            }
                        }

                        if (cols[++index] != EmptySignalText)
                        {
                            // try to parse BA
                            if (StringFormatter.TryParseNumeric(cols[index], out var value4))
                            {
                                curr.DD.Ba.Points[i].Add(new DataPoint(loadedPointsCount + 1, value4));
                            }
                        }
                    }

                    // Counts rows within the current group and supplies X as counter + 1.
                    ++loadedPointsCount;
                }

                // The last group is never followed by a change of signal number, so it is flushed
                // here.
                if (curr != null)
                {
                    _loadedLines.Add(SerializaToLine(curr.ToDto()));
                }
            }

            // RepeatCount becomes the number of snapshots, and UpdateLine(0) selects and shows the
            // first one; if the file had no data rows, the selection falls back to 0.
            RepeatCount = _loadedLines.Count;
            UpdateLine(0);
        }

        /// <summary>
        /// Maps a row within a group to one parameter, mirroring the switch in UpdateContainers: 0
        /// ZoomStartRd, 1 DemodT, 2 Snr, 3 DetectionPoint, 4 ZeroCross, 5 InterceptX, 6 EnvSlope, 7
        /// PktSkip; rows 8 and 9 and any others are ignored. The two numeric fields are parsed
        /// again and become null if parsing fails.
        /// </summary>
        private void UpdateAdditionalDataByIndex(SignalMeterCareAdditionalParameters additionalData, int rowIndex, string value)
        {
            switch (rowIndex)
            {
                case 0:
                    additionalData.ZoomStartRd = value;
                    break;
                case 1:
                    additionalData.DemodT = value;
                    break;
                case 2:
                    additionalData.Snr = value;
                    break;
                case 3:
                    additionalData.DetectionPoint = StringFormatter.TryParseNumeric(value, out var value4) ? value4 : null;
                    break;
                case 4:
                    additionalData.ZeroCross = StringFormatter.TryParseNumeric(value, out var value5) ? value5 : null;
                    break;
                case 5:
                    additionalData.InterceptX = value;
                    break;
                case 6:
                    additionalData.EnvSlope = value;
                    break;
                case 7:
                    additionalData.PktSkip = value;
                    break;
            }
        }

        private void UpdateLine(int selectedLine)
        {
            int tmpLine = selectedLine;
            // With no snapshots the selection drops to 0 and both flags go false; nothing is
            // deserialized, so the charts keep what they showed.
            if (_loadedLines == null || _loadedLines.Count == 0)
            {
                if (SelectedLine != 0)
                {
                    SelectedLine = 0;
                }

                CanMovePrevious = false;
                CanMoveNext = false;
                return;
            }

            if (selectedLine <= 0 || tmpLine <= 0)
            {
                tmpLine = 1;
            }
            else if (selectedLine > _loadedLines.Count || tmpLine >= _loadedLines.Count)
            {
                tmpLine = _loadedLines.Count;
            }

            if (SelectedLine != tmpLine)
            {
                SelectedLine = tmpLine;
                return;
            }

            CanMovePrevious = SelectedLine > 1;
            CanMoveNext = SelectedLine < _loadedLines.Count;
            // Overwrites Raw, every signal type and AdditionalData of this instance with the
            // chosen snapshot.
            DeserializeFromLine(_loadedLines[tmpLine - 1]);
        }

        private async void Save()
        {
            // Picks a target file, decides whether to keep the current snapshots or read new ones,
            // reads if asked to, then writes format 3.
            var mainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
            var selectedDevice = mainViewModel.SidePanel.DeviceViewModel;
            string initialDirectory = mainViewModel.SidePanel.SelectedMeterInfo?.FileManager.SignalFilesRoot;
            if (initialDirectory == null || mainViewModel.SidePanel.SelectedMeterInfo.IsDeleted)
            {
                initialDirectory = SelrevoFileManager.Default.DevicesRoot;
            }
            var defaultName = GenerateName(selectedDevice);
            string filename = DialogService.ShowSaveToFileStreamDialog(defaultName, initialDirectory, null, true);
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // An empty file is created and its handle closed at once, so the path exists during
            // the reads; SaveWithFormat3 later opens it with FileMode.Create and overwrites it.
            if (!File.Exists(filename))
            {
                File.Create(filename).Dispose();
            }

            // With no snapshots, new signals are read without asking. Otherwise only the Negative
            // result, labelled Read new signals, triggers a read; any other result saves the
            // current lines.
            var result = _loadedLines.Count == 0
                ? MessageDialogResult.Negative
                : await DialogService.ShowMessageAsync(
                    "Save current signals to files?",
                    "",
                    MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Save current signals to file",
                        NegativeButtonText = "Read new signals"
                    });

            // The progress text starts at 1 of RepeatCount and Update rewrites it for each read.
            // Errors from reading or writing are logged and shown, and the progress dialog is
            // closed in every case.
            var progress = await DialogService.ShowProgressAsync("Saving signals to file", $"Saving signal data 1 of {RepeatCount}");
            progress.SetIndeterminate();
            try
            {
                await Update(
                    s =>
                    {
                        progress.SetMessage(s);
                    },
                    result == MessageDialogResult.Negative);

                SaveWithFormat3(filename);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                DialogService.ShowMessage(e.Message, "");
            }
            finally
            {
                await progress.CloseAsync();
            }
        }

        /// <summary>
        /// Builds signals_, model, electronics serial and the local time as yyyyMMdd_HHmm, joined
        /// by underscores, ending in .csv. It reads device, MeterInformation and GeneralInformation
        /// without null checks, so all must be set.
        /// </summary>
        public static string GenerateName(MainDeviceViewModel device)
        {
            var model = device.MeterInformation.GeneralInformation.MeterType.SelectedValue;
            var meterBodyNumber = device.MeterInformation.GeneralInformation.MeterbodySerialNumber.Value;
            var electronicsNumber = device.MeterInformation.GeneralInformation.ElectronicsSerialNumber.Value;
            return $"signals_{model}_{electronicsNumber}_{DateTime.Now:yyyyMMdd_HHmm}.csv";
        }

        /// <summary>
        /// IsSaving stays true for the whole run and is reset in finally even if a read throws.
        /// With readNewValues the snapshots are cleared and ReadAll is awaited RepeatCount times in
        /// sequence; this method adds no line itself, so the list grows only if AppendLine is
        /// called during those reads. Without readNewValues the current lines are kept.
        /// </summary>
        public async Task Update(Action<string> setText, bool readNewValues)
        {
            try
            {
                IsSaving = true;
                if (readNewValues)
                {
                    _loadedLines.Clear();
                    for (int i = 0; i < RepeatCount; i++)
                    {
                        setText?.Invoke($"Saving signal data {i + 1} of {RepeatCount}");
                        await ReadAll(setText);
                    }
                }
            }
            finally
            {
                IsSaving = false;
            }
        }

        private void SaveWithFormat2(string filename)
        {
            var dto = ToDto();
            var cells = new List<string[]>()
            {
                dto.Select(x => x.Key).ToArray()
            };

            foreach (var line in _loadedLines)
            {
                cells.Add(line.Split(','));
            }

            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            using (var sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
            {
                for (int i = 0; i < cells[0].Length; i++)
                {
                    sw.WriteLine(string.Join(",", Enumerable.Range(0, cells.Count).Select(j => cells[j][i])));
                }
            }
        }

        /// <summary>
        /// Writes the Y of the point at rowIndex in the UI culture, or the empty marker when the
        /// list is shorter. Example: a list of 300 points gives values for rows 0 to 299 and the
        /// marker for rows 300 to 511.
        /// </summary>
        private void SetValue(string[] data, int rowIndex, int colIndex, IList<DataPoint> points)
        {
            if (points.Count > rowIndex)
            {
                data[colIndex] = points[rowIndex].Y.ToString(Conventions.Formatting.UiCulture);
            }
            else
            {
                data[colIndex] = EmptySignalText;
            }
        }

        /// <summary>
        /// Passes the zero-based path index on to the shared additional data.
        /// </summary>
        private void UpdateSelected(int index)
        {
            AdditionalData.UpdateSelected(index);
        }

        /// <summary>
        /// Fills the eight cells of one path in one row and leaves colIndex on the last cell
        /// written, so four calls in a row cover cells 1 to 32; rowIndex is passed by ref but never
        /// changed.
        /// </summary>
        private void UpdateContainers(
            string[] data,
            ref int rowIndex,
            ref int colIndex,
            int pathIndex,
            MainMeterCareViewModel vm,
            SignalMeterCareContainer zoom,
            SignalMeterCareContainer d,
            SignalMeterCareContainer dd)
        {
            // Saving raw
            SetValue(data, rowIndex, ++colIndex, vm.Raw.PointsAb[pathIndex]);
            SetValue(data, rowIndex, ++colIndex, vm.Raw.PointsBa[pathIndex]);

            // In rows 0 to 9 the two raw cells just written are replaced: rows 0 to 7 by the
            // path's parameters, in the order UpdateAdditionalDataByIndex reads them back, and
            // rows 8 and 9 by empty text. colIndex - 1 is the raw AB cell and colIndex the raw BA
            // cell.
            switch (rowIndex)
            {
                case 0:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].ZoomStartRd;
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].ZoomStartRd;
                    break;
                case 1:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].DemodT;
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].DemodT;
                    break;
                case 2:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].Snr;
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].Snr;
                    break;
                case 3:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].DetectionPoint?.ToString(Conventions.Formatting.UiCulture);
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].DetectionPoint?.ToString(Conventions.Formatting.UiCulture);
                    break;
                case 4:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].ZeroCross?.ToString(Conventions.Formatting.UiCulture);
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].ZeroCross?.ToString(Conventions.Formatting.UiCulture);
                    break;
                case 5:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].InterceptX;
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].InterceptX;
                    break;
                case 6:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].EnvSlope;
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].EnvSlope;
                    break;
                case 7:
                    data[colIndex - 1] = vm.AdditionalData.Ab.Data[pathIndex].PktSkip;
                    data[colIndex] = vm.AdditionalData.Ba.Data[pathIndex].PktSkip;
                    break;
                case 8:
                    data[colIndex - 1] = "";
                    data[colIndex] = "";
                    break;
                case 9:
                    data[colIndex - 1] = "";
                    data[colIndex] = "";
                    break;
            }

            // The derived cells follow the raw pair in Zoom, D, DD order, AB before BA, matching
            // the header and the column order LoadFromStream reads.
            SetValue(data, rowIndex, ++colIndex, zoom?.Ab.Points[pathIndex]);
            SetValue(data, rowIndex, ++colIndex, zoom?.Ba.Points[pathIndex]);
            SetValue(data, rowIndex, ++colIndex, d?.Ab.Points[pathIndex]);
            SetValue(data, rowIndex, ++colIndex, d?.Ba.Points[pathIndex]);
            SetValue(data, rowIndex, ++colIndex, dd?.Ab.Points[pathIndex]);
            SetValue(data, rowIndex, ++colIndex, dd?.Ba.Points[pathIndex]);
        }

        /// <summary>
        /// Writes a header of 33 names, then 512 rows for each snapshot, each row holding the
        /// one-based signal number and eight cells for each of four paths. Example: three snapshots
        /// give 1 + 3 × 512 = 1537 lines.
        /// </summary>
        public void SaveWithFormat3(string filename)
        {
            var dto = new List<string[]>();

            var header = new[]
            {
                "Signalno",

                // #1
                "RAWAB[1]",
                "RAWBA[1]",
                "ZOOMAB[1]",
                "ZOOMBA[1]",
                "DAB[1]",
                "DBA[1]",
                "DDAB[1]",
                "DDBA[1]",

                // #2
                "RAWAB[2]",
                "RAWBA[2]",
                "ZOOMAB[2]",
                "ZOOMBA[2]",
                "DAB[2]",
                "DBA[2]",
                "DDAB[2]",
                "DDBA[2]",

                // #3
                "RAWAB[3]",
                "RAWBA[3]",
                "ZOOMAB[3]",
                "ZOOMBA[3]",
                "DAB[3]",
                "DBA[3]",
                "DDAB[3]",
                "DDBA[3]",

                // #4
                "RAWAB[4]",
                "RAWBA[4]",
                "ZOOMAB[4]",
                "ZOOMBA[4]",
                "DAB[4]",
                "DBA[4]",
                "DDAB[4]",
                "DDBA[4]",
            };
            dto.Add(header);

            for (int k = 0; k < _loadedLines.Count; k++)
            {
                // Each snapshot is rebuilt in a temporary view model, so the charts of this
                // instance stay as they are.
                MainMeterCareViewModel vm = new MainMeterCareViewModel(_state);
                vm.DeserializeFromLine(_loadedLines[k]);
                var zoom = vm.SignalTypes.FirstOrDefault(x => x.SignalName == "Zoom");
                var d = vm.SignalTypes.FirstOrDefault(x => x.SignalName == "D");
                var dd = vm.SignalTypes.FirstOrDefault(x => x.SignalName == "DD");

                for (int i = 0; i < 512; i++)
                {
                    var item = new string[header.Length];
                    item[0] = (k + 1).ToString();

                    try
                    {
                        int j = 0;
                        // j restarts at 0 for every row, and each call advances it by eight.
                        UpdateContainers(item, ref i, ref j, 0, vm, zoom, d, dd);
                        UpdateContainers(item, ref i, ref j, 1, vm, zoom, d, dd);
                        UpdateContainers(item, ref i, ref j, 2, vm, zoom, d, dd);
                        UpdateContainers(item, ref i, ref j, 3, vm, zoom, d, dd);

                        dto.Add(item);
                    }
                    catch (Exception e)
                    {
                        // Failures are logged and rethrown for Save to show; the target file is
                        // not opened until every row is built.
                        Console.WriteLine(e);
                        throw;
                    }
                }
            }

            // FileMode.Create truncates an existing file; cells are joined with commas, the
            // separator LoadFromStream splits on.
            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            using (var sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
            {
                foreach (var rawPointsAb in dto)
                {
                    sw.WriteLine(string.Join(",", rawPointsAb));
                }
            }
        }

        /// <summary>
        /// Queues UpdateMetercareData on the live data job and waits for it, with IsAll true
        /// meanwhile. Exceptions are logged and swallowed, so Update continues with the next read
        /// after a failed one.
        /// </summary>
        private async Task ReadAll(Action<string> setText)
        {
            IsAll = true;
            var mainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
            LiveDataJob job = mainViewModel.SidePanel.RealTimeDeviceViewModel.LiveDataJob;
            try
            {
                await job.AppendTask(async () =>
                {
                    await job.UpdateMetercareData(setText);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            finally
            {
                IsAll = false;
            }
        }

        /// <summary>
        /// The message argument is unused, which lets the constructor pass null. Selection moves to
        /// the first permitted type, or to null when none is permitted, in which case the
        /// SelectedSignalType getter falls back to SignalTypes[0].
        /// </summary>
        private void OnUserAccessLevelChangedMessage(UserAccessLevelChangedMessage obj)
        {
            AvailableSignalTypes = GetAvailableSignalTypes();
            SelectedSignalType = AvailableSignalTypes.FirstOrDefault();
        }

        /// <summary>
        /// Filters by signal name through the current access settings and copies the result to an
        /// array, so a later access change takes effect only when this runs again.
        /// </summary>
        private IEnumerable<SignalMeterCareContainer> GetAvailableSignalTypes()
        {
            var access = AppConfig.Default.AccessSettings.Current;
            return SignalTypes.Where(x => access.CanAccessSignalType(x.SignalName)).ToArray();
        }

        /// <summary>
        /// Snapshots the current charts and parameters, then selects the new last line. Through the
        /// SelectedLine setter, UpdateLine deserializes that line straight back, so the display is
        /// rebuilt from the text: points past 512 per list are dropped and each X becomes its list
        /// position plus one.
        /// </summary>
        public void AppendLine()
        {
            var line = SerializaToLine(ToDto());
            _loadedLines.Add(line);
            UpdateLine(_loadedLines.Count);
        }

        /// <summary>
        /// This field order is the contract for every stored line. It runs through the 16
        /// parameters for each of four paths, AB before BA per parameter, then 4 × 512 raw AB
        /// values and 4 × 512 raw BA values, then each signal type in SignalTypes order with its AB
        /// values before its BA values: 16448 fields in all. Missing points become empty text, and
        /// null numbers stay null.
        /// </summary>
        private List<KeyValuePair<string, string>> ToDto()
        {
            var dto = new List<KeyValuePair<string, string>>();

            for (int i = 0; i < 4; i++)
            {
                var dataAb = AdditionalData.Ab[i];
                var dataBa = AdditionalData.Ba[i];
                dto.Add(new KeyValuePair<string, string>(DetectionPointAbKey + $"[{i + 1}]", dataAb.DetectionPoint?.ToString(Conventions.Formatting.UiCulture)));
                dto.Add(new KeyValuePair<string, string>(DetectionPointBaKey + $"[{i + 1}]", dataBa.DetectionPoint?.ToString(Conventions.Formatting.UiCulture)));
                dto.Add(new KeyValuePair<string, string>(InterceptXAbKey + $"[{i + 1}]", dataAb.InterceptX));
                dto.Add(new KeyValuePair<string, string>(InterceptXBaKey + $"[{i + 1}]", dataBa.InterceptX));
                dto.Add(new KeyValuePair<string, string>(SnrAbKey + $"[{i + 1}]", dataAb.Snr));
                dto.Add(new KeyValuePair<string, string>(SnrBaKey + $"[{i + 1}]", dataBa.Snr));
                dto.Add(new KeyValuePair<string, string>(ZeroCrossAbKey + $"[{i + 1}]", dataAb.ZeroCross?.ToString(Conventions.Formatting.UiCulture)));
                dto.Add(new KeyValuePair<string, string>(ZeroCrossBaKey + $"[{i + 1}]", dataBa.ZeroCross?.ToString(Conventions.Formatting.UiCulture)));

                dto.Add(new KeyValuePair<string, string>(ZoomStartAbRdKey + $"[{i + 1}]", dataAb.ZoomStartRd));
                dto.Add(new KeyValuePair<string, string>(ZoomStartBaRdKey + $"[{i + 1}]", dataBa.ZoomStartRd));
                dto.Add(new KeyValuePair<string, string>(DemodTAbKey + $"[{i + 1}]", dataAb.DemodT));
                dto.Add(new KeyValuePair<string, string>(DemodTBaKey + $"[{i + 1}]", dataBa.DemodT));
                dto.Add(new KeyValuePair<string, string>(EnvSlopeAbKey + $"[{i + 1}]", dataAb.EnvSlope));
                dto.Add(new KeyValuePair<string, string>(EnvSlopeBaKey + $"[{i + 1}]", dataBa.EnvSlope));
                dto.Add(new KeyValuePair<string, string>(PktSkipAbKey + $"[{i + 1}]", dataAb.PktSkip));
                dto.Add(new KeyValuePair<string, string>(PktSkipBaKey + $"[{i + 1}]", dataBa.PktSkip));
            }

            var formatProvider = Conventions.Formatting.UiCulture;
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 512; i++)
                {
                    var points = Raw.PointsAb;
                    // Only Y is stored, and a point's position in its list, not its X, decides its
                    // slot.
                    var cellText = (points.Length > j && points[j].Count > i) ? points[j][i].Y.ToString(formatProvider) : "";
                    dto.Add(new KeyValuePair<string, string>(RawAbKey + $"[P{j + 1}][{i + 1}]", cellText));
                }
            }

            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 512; i++)
                {
                    var points = Raw.PointsBa;
                    var cellText = (points.Length > j && points[j].Count > i) ? points[j][i].Y.ToString(formatProvider) : "";
                    dto.Add(new KeyValuePair<string, string>(RawBaKey + $"[P{j + 1}][{i + 1}]", cellText));
                }
            }

            foreach (var a in SignalTypes)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < 512; i++)
                    {
                        var points = a.Ab.Points;
                        var cellText = (points.Length > j && points[j].Count > i) ? points[j][i].Y.ToString(formatProvider) : "";
                        dto.Add(new KeyValuePair<string, string>(a.SignalName + AbSuffixKey + $"[P{j + 1}][{i + 1}]", cellText));
                    }
                }

                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < 512; i++)
                    {
                        var points = a.Ba.Points;
                        var cellText = (points.Length > j && points[j].Count > i) ? points[j][i].Y.ToString(formatProvider) : "";
                        dto.Add(new KeyValuePair<string, string>(a.SignalName + BaSuffixKey + $"[P{j + 1}][{i + 1}]", cellText));
                    }
                }
            }

            return dto;
        }

        private static string SerializaToLine(IEnumerable<KeyValuePair<string, string>> dto)
        {
            // Keeps only the values, joined with semicolons, writing null as empty text.
            return string.Join(";", dto.Select(kvp => kvp.Value ?? ""));
        }

        private static string SerializaToLineHeaders(IEnumerable<KeyValuePair<string, string>> dto)
        {
            return string.Join(";", dto.Select(kvp => kvp.Key ?? ""));
        }

        private void DeserializeFromLine(string line)
        {
            // Reads fields strictly in ToDto order, so the line needs at least 16448 fields or
            // data[i++] throws IndexOutOfRangeException. A line with no semicolon is split on
            // commas instead.
            var data = line.Contains(';') ? line.Split(';') : line.Split(',');
            int i = 0;
            for (int index = 0; index < 4; index++)
            {
                var dataAb = AdditionalData.Ab[index];
                var dataBa = AdditionalData.Ba[index];
                // Numeric parameters become null when parsing fails; text parameters are copied as
                // they are.
                dataAb.DetectionPoint = StringFormatter.TryParseNumeric(data[i++], out var value) ? value : null;
                dataBa.DetectionPoint = StringFormatter.TryParseNumeric(data[i++], out var value2) ? value2 : null;
                dataAb.InterceptX = data[i++];
                dataBa.InterceptX = data[i++];
                dataAb.Snr = data[i++];
                dataBa.Snr = data[i++];
                dataAb.ZeroCross = StringFormatter.TryParseNumeric(data[i++], out var value3) ? value3 : null;
                dataBa.ZeroCross = StringFormatter.TryParseNumeric(data[i++], out var value4) ? value4 : null;
                dataAb.ZoomStartRd = data[i++];
                dataBa.ZoomStartRd = data[i++];
                dataAb.DemodT = data[i++];
                dataBa.DemodT = data[i++];
                dataAb.EnvSlope = data[i++];
                dataBa.EnvSlope = data[i++];
                dataAb.PktSkip = data[i++];
                dataBa.PktSkip = data[i++];
            }

            double tempValue;
            // Each list is cleared and refilled with only the slots that parse, each at X = slot +
            // 1, so a failed slot leaves a gap in X instead of shifting later points. Example:
            // slot 0 unparseable and slots 1 and 2 holding 5 and 7 give (2, 5) and (3, 7).
            for (int j = 0; j < 4; j++)
            {
                var points = Raw.PointsAb;
                points[j].Clear();
                for (int pointIndex = 0; pointIndex < 512; pointIndex++)
                {
                    if (StringFormatter.TryParseNumeric(data[i++], out tempValue))
                    {
                        points[j].Add(new DataPoint(pointIndex + 1, tempValue));
                    }
                }
            }

            for (int j = 0; j < 4; j++)
            {
                var points = Raw.PointsBa;
                points[j].Clear();
                for (int pointIndex = 0; pointIndex < 512; pointIndex++)
                {
                    if (StringFormatter.TryParseNumeric(data[i++], out tempValue))
                    {
                        points[j].Add(new DataPoint(pointIndex + 1, tempValue));
                    }
                }
            }

            foreach (var a in SignalTypes)
            {
                for (int j = 0; j < 4; j++)
                {
                    var points = a.Ab.Points;
                    points[j].Clear();
                    for (int pointIndex = 0; pointIndex < 512; pointIndex++)
                    {
                        if (StringFormatter.TryParseNumeric(data[i++], out tempValue))
                        {
                            points[j].Add(new DataPoint(pointIndex + 1, tempValue));
                        }
                    }
                }

                for (int j = 0; j < 4; j++)
                {
                    var points = a.Ba.Points;
                    points[j].Clear();
                    for (int pointIndex = 0; pointIndex < 512; pointIndex++)
                    {
                        if (StringFormatter.TryParseNumeric(data[i++], out tempValue))
                        {
                            points[j].Add(new DataPoint(pointIndex + 1, tempValue));
                        }
                    }
                }
            }
        }
    }
}
