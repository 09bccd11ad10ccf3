/*
 * Builds a filterable list of status-bit items and a time window of meter history for the
 * diagnostics view. A static constructor prepares sorted type-name lists for the two meter
 * families. The instance constructor subscribes to history updates, creates items for meter bits
 * and for each path/direction/bit combination, fills the name, path and type choice lists, then
 * applies the filters. Changing SelectedName, SelectedPath or SelectedType rebuilds Items from
 * AllItems. History updates trim and extend SelectedStates, and flow-cell type messages swap the
 * type filter list.
 */
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    public class MeterStatusViewModel : BasicViewModel
    {
        /// <summary>
        /// Shared by every instance: filled once by the static constructor and handed out by
        /// reference through AvailableTypesFilter.
        /// </summary>
        private static readonly List<string> _uimAvailableTypes = new List<string>();
        private static readonly List<string> _lpmAvailableTypes = new List<string>();

        #region Initialization

        static MeterStatusViewModel()
        {
            // Zero and StatusBad are skipped, so neither becomes a filter choice.
            foreach (var type in (MeterStatus[])Enum.GetValues(typeof(MeterStatus)))
            {
                if (type != 0 && type != MeterStatus.StatusBad)
                    _uimAvailableTypes.Add(type.ToString("G"));
            }

            foreach (var type in (LpmMeterStatus[])Enum.GetValues(typeof(LpmMeterStatus)))
            {
                if (type != 0 && type != LpmMeterStatus.StatusBad)
                    _lpmAvailableTypes.Add(type.ToString("G"));
            }

            // Path/transducer status names go into both lists, so both meter families offer them.
            foreach (PathTransducerStatus type in
                Enum.GetValues(typeof(PathTransducerStatus)))
            {
                if (type != PathTransducerStatus.StatusBad && type != 0)
                {
                    var strType = type.ToString("G");
                    _uimAvailableTypes.Add(strType);
                    _lpmAvailableTypes.Add(strType);
                }
            }

            // Sorting after the merge mixes meter-level and path-level names alphabetically
            // instead of keeping enum order.
            _uimAvailableTypes.Sort();
            _lpmAvailableTypes.Sort();
        }

        public MeterStatusViewModel(MeterStateContainer state)
        {
            // Starts with _uimAvailableTypes; OnFlowCellTypeChanged may switch it later.
            AvailableTypesFilter = _uimAvailableTypes;

            // Every path and direction starts selected, so PathFilter and DirectionFilter accept
            // all values until a checkbox is cleared.
            foreach (var path in Enum.GetValues(typeof(PathType)).OfType<PathType>())
            {
                _selectedPaths.Add(path);
            }

            foreach (var direction in Enum.GetValues(typeof(TransducerType)).OfType<TransducerType>())
            {
                _selectedDirections.Add(direction);
            }

            State = state;

            // Subscribed before the direct call below, so later history updates refresh the window
            // the same way.
            State.HistoryUpdated += StateOnHistoryUpdated;

            // The register ids of these three models are copied into the items built below.
            ParameterModel modelStatus = state.Current.TryGetParameter(ModbusGroups.Status.MeasStatus);
            ParameterModel modelStatusAB = state.Current.TryGetParameter(ModbusGroups.SignalProc.StatusAB);
            ParameterModel modelStatusBA = state.Current.TryGetParameter(ModbusGroups.SignalProc.StatusBA);

            // Called directly so Flowcell, EndTime and SelectedStates hold values before any
            // history event arrives.
            StateOnHistoryUpdated(State);

            // Ids run on across both loops: meter bits take 1 to n, and path items continue from
            // n+1.
            int idCounter = 0;

            foreach (var st in Enum.GetValues(typeof(MeterStatus)).OfType<MeterStatus>()
               .Where(x => x.IsDiagnosticBit()))
            {
                var meterStatusItemViewModel = new MeterStatusItemViewModel
                {
                    Id = ++idCounter,
                    Name = st.GetShortDescription(),
                    FullName = st.GetShortDescription(),
                    Source = this,
                    Filter = (uint)st,
                    FilterType = st.GetType(),
                    RegisterId = modelStatus.ModbusId,
                    Path = "-",
                    Type = "-"
                };

                AllItems.Add(meterStatusItemViewModel);
            }

            // If PathType holds only Path1 to Path4 and TransducerType only AB and BA, each
            // diagnostic bit yields eight items.
            foreach (var st in Enum.GetValues(typeof(PathTransducerStatus)).OfType<PathTransducerStatus>()
               .Where(x => x.IsDiagnosticBit()))
            {
                foreach (var path in Enum.GetValues(typeof(PathType)).OfType<PathType>())
                {
                    foreach (var td in Enum.GetValues(typeof(TransducerType)).OfType<TransducerType>())
                    {
                        // "Path2" becomes "PATH2", then "P2", giving a FullName such as
                        // "<description> AB P2". The register id comes from the AB or BA status
                        // model's value for this path.
                        var meterStatusItemViewModel = new MeterStatusItemViewModel
                        {
                            Id = ++idCounter,
                            Name = st.GetShortDescription() + " " + td.ToString().ToUpper(),
                            FullName = st.GetShortDescription() + " " + td.ToString().ToUpper() + " " +
                                       path.ToString().ToUpper().Replace("PATH", "P"),
                            Path = path.ToString().ToUpper().Replace("PATH", "P"),
                            PathType = path,
                            Type = td.ToString().ToUpper(),
                            Source = this,
                            Filter = (uint)st,
                            FilterType = st.GetType(),
                            RegisterId =
                                (td == TransducerType.AB ? modelStatusAB : modelStatusBA).TryGetValue<BasicMeterValue>(path)
                                    .RegisterId,
                        };

                        AllItems.Add(meterStatusItemViewModel);
                    }
                }
            }

            // Distinct values are sorted after the "[ANY]" entry each collection starts with.
            // Meter-level items add "-" to the path and type lists.
            foreach (var name in AllItems.Select(x => x.Name).Distinct().OrderBy(x => x))
            {
                AvailableNames.Add(name);
            }

            foreach (var name in AllItems.Select(x => x.Path).Distinct().OrderBy(x => x))
            {
                AvailablePaths.Add(name);
            }

            foreach (var name in AllItems.Select(x => x.Type).Distinct().OrderBy(x => x))
            {
                AvailableTypes.Add(name);
            }

            // All selections are still "[ANY]", so this first pass copies every item into Items.
            UpdateItems();

            // The flow-cell type group is the token, so only messages sent with that token reach
            // the handler.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(
                this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

        #endregion

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage obj)
        {
            // A null State gives false; IsLpm and the type list are updated together.
            bool isLpm = State?.Current.IsLpm() ?? false;
            IsLpm = isLpm;
            AvailableTypesFilter = isLpm ? _lpmAvailableTypes : _uimAvailableTypes;
        }

        /// <summary>
        /// The window runs from EndTime minus SelectedInterval to EndTime. EndTime is the last
        /// history entry's time, or now if History is empty. With a last entry at 12:05:00 and a
        /// one-minute interval, states from 12:04:00 to 12:05:00 are kept. The break relies on
        /// History being in time order.
        /// </summary>
        private void StateOnHistoryUpdated(MeterStateContainer meterStateContainer)
        {
            Flowcell = meterStateContainer.Current.Flowcell;
            EndTime = meterStateContainer.History.LastOrDefault()?.StateTime ?? DateTime.Now;
            // A null interval gives a zero span, so only states at exactly EndTime qualify.
            var startTime = EndTime.Value.Add(-SelectedInterval ?? TimeSpan.Zero);

            var stateEnumerable = new List<MeterState>();

            foreach (var meterState in State.History)
            {
                if (meterState.StateTime < startTime)
                    continue;

                if (meterState.StateTime > EndTime)
                    break;

                stateEnumerable.Add(meterState);
            }

            // Leading entries are dropped until the first one still in the window. Entries after
            // it are not rechecked. Missing in-window states are then appended, so unchanged
            // entries stay in place instead of the collection being cleared.
            while (SelectedStates.Count > 0)
            {
                if (stateEnumerable.Contains(SelectedStates[0]))
                    break;

                SelectedStates.RemoveAt(0);
            }

            foreach (var meterState in stateEnumerable)
            {
                if (!SelectedStates.Contains(meterState))
                    SelectedStates.Add(meterState);
            }
        }

        /// <summary>
        /// A null, empty or "[ANY]" selection matches every item; any other value must match
        /// exactly. Selecting path "P2" keeps only items whose Path is "P2", which drops
        /// meter-level items with Path "-".
        /// </summary>
        private void UpdateItems()
        {
            string selectedName = SelectedName;
            string selectedPath = SelectedPath;
            string selectedType = SelectedType;

            Items.Clear();

            foreach (MeterStatusItemViewModel allItem in AllItems)
            {
                if (!string.IsNullOrEmpty(selectedName) && selectedName != AnyValueKey &&
                    allItem.Name != selectedName)
                    continue;

                if (!string.IsNullOrEmpty(selectedPath) && selectedPath != AnyValueKey &&
                    allItem.Path != selectedPath)
                    continue;

                if (!string.IsNullOrEmpty(selectedType) && selectedType != AnyValueKey &&
                    allItem.Type != selectedType)
                    continue;

                Items.Add(allItem);
            }
        }

        public MeterStateContainer State { get; }

        #region Filters

        /// <summary>
        /// Starts at "[ANY]" so no name filtering applies. The setter reruns UpdateItems even when
        /// the value is unchanged.
        /// </summary>
        private string _selectedName = AnyValueKey;
        public string SelectedName
        {
            get => _selectedName;
            set
            {
                Set(ref _selectedName, value);
                UpdateItems();
            }
        }

        public ObservableCollection<string> AvailableNames { get; } = new ObservableCollection<string> { AnyValueKey };

        private string _selectedPath = AnyValueKey;
        public string SelectedPath
        {
            get => _selectedPath;
            set
            {
                Set(ref _selectedPath, value);
                UpdateItems();
            }
        }

        public ObservableCollection<string> AvailablePaths { get; } = new ObservableCollection<string> { AnyValueKey };

        private string _selectedType = AnyValueKey;
        public string SelectedType
        {
            get => _selectedType;
            set
            {
                Set(ref _selectedType, value);
                UpdateItems();
            }
        }

        public ObservableCollection<string> AvailableTypes { get; } = new ObservableCollection<string> { AnyValueKey };

        /// <summary>
        /// Sentinel that UpdateItems treats as "no filter"; it is also the first entry of each
        /// choice list.
        /// </summary>
        private const string AnyValueKey = "[ANY]";

        /// <summary>
        /// Holds a reference to one of the static lists, not a copy.
        /// </summary>
        private List<string> _availableTypesFilter;
        public List<string> AvailableTypesFilter
        {
            get => _availableTypesFilter;
            set => Set(ref _availableTypesFilter, value);
        }

        private bool _isLpm;
        public bool IsLpm
        {
            get => _isLpm;
            set => Set(ref _isLpm, value);
        }


        /// <summary>
        /// Defaults to one minute, the first entry of AvaliableIntervals. A new value takes effect
        /// only at the next history update, because the setter does not rebuild SelectedStates.
        /// </summary>
        private TimeSpan? _selectedInterval = TimeSpan.FromMinutes(1d);
        public TimeSpan?[] AvaliableIntervals { get; } =
        {
            TimeSpan.FromMinutes(1d),
            TimeSpan.FromMinutes(2d),
            TimeSpan.FromMinutes(5d),
            TimeSpan.FromMinutes(10d)
        };

        public TimeSpan? SelectedInterval
        {
            get => _selectedInterval;
            set => Set(ref _selectedInterval, value);
        }

        private FlowcellType _flowcell;
        public FlowcellType Flowcell
        {
            get => _flowcell;
            set => Set(ref _flowcell, value);
        }


        /// <summary>
        /// An empty set disables path filtering. The cached predicate captures the set, so later
        /// checkbox changes apply without a new delegate.
        /// </summary>
        private readonly HashSet<PathType> _selectedPaths = new HashSet<PathType>();
        private Func<PathType, bool> _pathFilter;

        /// <summary>
        /// Created on first read and cached. Unlike DirectionFilter, it has no setter.
        /// </summary>
        public Func<PathType, bool> PathFilter
            => _pathFilter ?? (_pathFilter = type => _selectedPaths.Count == 0 || _selectedPaths.Contains(type));

        private readonly HashSet<TransducerType> _selectedDirections = new HashSet<TransducerType>();
        private Func<TransducerType, bool> _directionFilter;

        public Func<TransducerType, bool> DirectionFilter
        {
            // Setting a delegate replaces this default; setting null restores it on the next read.
            get => _directionFilter ?? (_directionFilter = type => _selectedDirections.Count == 0 || _selectedDirections.Contains(type));
            set => Set(ref _directionFilter, value);
        }

        /// <summary>
        /// The checkbox setters go through UpdatePathFilter, whose CallerMemberName argument raises
        /// the matching property name.
        /// </summary>
        public bool IsPath1Checked
        {
            get => _selectedPaths.Contains(PathType.Path1);
            set => UpdatePathFilter(PathType.Path1, value);
        }

        public bool IsPath2Checked
        {
            get => _selectedPaths.Contains(PathType.Path2);
            set => UpdatePathFilter(PathType.Path2, value);
        }

        public bool IsPath3Checked
        {
            get => _selectedPaths.Contains(PathType.Path3);
            set => UpdatePathFilter(PathType.Path3, value);
        }

        public bool IsPath4Checked
        {
            get => _selectedPaths.Contains(PathType.Path4);
            set => UpdatePathFilter(PathType.Path4, value);
        }

        public bool IsAbChecked
        {
            get => _selectedDirections.Contains(TransducerType.AB);
            set => UpdateDirectionFilter(TransducerType.AB, value);
        }

        public bool IsBaChecked
        {
            get => _selectedDirections.Contains(TransducerType.BA);
            set => UpdateDirectionFilter(TransducerType.BA, value);
        }

        #endregion

        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get => _endTime;
            set => Set(ref _endTime, value);
        }

        /// <summary>
        /// Filled by StateOnHistoryUpdated with the states inside the current time window.
        /// </summary>
        public ObservableCollection<MeterState> SelectedStates { get; } = new ObservableCollection<MeterState>();

        /// <summary>
        /// Built once in the constructor; Items is always a filtered subset of it.
        /// </summary>
        public ObservableCollection<MeterStatusItemViewModel> AllItems { get; } = new ObservableCollection<MeterStatusItemViewModel>();

        public ObservableCollection<MeterStatusItemViewModel> Items { get; } = new ObservableCollection<MeterStatusItemViewModel>();

        /// <summary>
        /// HashSet Add and Remove return false when nothing changes, so notifications fire only on
        /// a real change. Raising PathFilter makes bindings re-evaluate the same cached delegate.
        /// </summary>
        private void UpdatePathFilter(PathType path, bool selected,
            [CallerMemberName] string propertyName = null)
        {
            if (selected ? _selectedPaths.Add(path) : _selectedPaths.Remove(path))
            {
                RaisePropertyChanged(propertyName);
                RaisePropertyChanged(nameof(PathFilter));
            }
        }

        /// <summary>
        /// Same pattern as UpdatePathFilter for the AB and BA direction checkboxes.
        /// </summary>
        private void UpdateDirectionFilter(TransducerType direction, bool selected,
            [CallerMemberName] string propertyName = null)
        {
            if (selected ? _selectedDirections.Add(direction) : _selectedDirections.Remove(direction))
            {
                RaisePropertyChanged(propertyName);
                RaisePropertyChanged(nameof(DirectionFilter));
            }
        }
    }
}
