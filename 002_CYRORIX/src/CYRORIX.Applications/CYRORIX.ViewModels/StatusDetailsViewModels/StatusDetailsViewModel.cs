/*
 * Turns raw meter status words, given as strings, into rows of boolean flags for a status details
 * view. Three string sources feed it: an overall list, an Ab list and a Ba list. Each is parsed
 * into numeric codes when assigned and again whenever it raises CollectionChanged, and each code
 * is then tested bit by bit against the Code of every row. The overall code drives whichever
 * overall list matches the current flowcell type, which is chosen when a flowcell-type message
 * arrives through the default messenger. The Ab and Ba codes fill the shared measurement rows for
 * paths 1 to 8. A row reads true only when its single bit is clear in the code, so the all-ones
 * starting codes show every row as false.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CYRORIX.ViewModels.StatusDetailsViewModels
{
    public class StatusDetailsViewModel : BasicViewModel
    {
        /// <summary>
        /// Overall rows used when Flowcell.IsLpm() is false, and also returned by
        /// OverallStatusCollection before any list has been assigned. The third argument is each
        /// row's single-bit mask. List order is display order, not bit order, so Prog CRC (0x100)
        /// is listed before FPGA (0x10).
        /// </summary>
        private List<StatusDetailsBooleanItemViewModel> _uimOverallStatuses = new List<StatusDetailsBooleanItemViewModel>()
        {
            new StatusDetailsBooleanItemViewModel("Warning", false, 0x00000001),
            new StatusDetailsBooleanItemViewModel("Error", false, 0x00000002),
            new StatusDetailsBooleanItemViewModel("Cal Switch", false, 0x00000004),
            new StatusDetailsBooleanItemViewModel("Prog CRC", false, 0x00000100),
            new StatusDetailsBooleanItemViewModel("Fact Defaults", false, 0x00000200),
            new StatusDetailsBooleanItemViewModel("Param CRC", false, 0x00000400),
            new StatusDetailsBooleanItemViewModel("FPGA", false, 0x00000010),
            new StatusDetailsBooleanItemViewModel("Flash Mem", false, 0x00000020),
            new StatusDetailsBooleanItemViewModel("RTC Battery", false, 0x00000040),
            new StatusDetailsBooleanItemViewModel("Power Spare", false, 0x00000080),
            new StatusDetailsBooleanItemViewModel("Option Board", false, 0x00000800),
            new StatusDetailsBooleanItemViewModel("Test Mode", false, 0x00001000),
            new StatusDetailsBooleanItemViewModel("Calibration Mode", false, 0x00020000),
        };

        /// <summary>
        /// Overall rows used when Flowcell.IsLpm() is true. Some masks carry different labels than
        /// in the UIM list (0x100 is Firmware here and Prog CRC there, 0x10 is Calibration Mode
        /// here and FPGA there), so the same overall code reads differently depending on which list
        /// is active.
        /// </summary>
        private List<StatusDetailsBooleanItemViewModel> _lpmOverallStatuses = new List<StatusDetailsBooleanItemViewModel>()
        {
            new StatusDetailsBooleanItemViewModel("Warning", false, 0x00000001),
            new StatusDetailsBooleanItemViewModel("Error", false, 0x00000002),
            new StatusDetailsBooleanItemViewModel("Tamper detect", false, 0x00000008),
            new StatusDetailsBooleanItemViewModel("Firmware", false, 0x00000100),
            new StatusDetailsBooleanItemViewModel("Fact Defaults", false, 0x00000200),
            new StatusDetailsBooleanItemViewModel("Param CRC", false, 0x00000400),
            new StatusDetailsBooleanItemViewModel("Battery Low", false, 0x00000020),
            new StatusDetailsBooleanItemViewModel("Battery EOL", false, 0x00000040),
            new StatusDetailsBooleanItemViewModel("Battery Fail", false, 0x00000080),
            new StatusDetailsBooleanItemViewModel("Test Mode", false, 0x00001000),
            new StatusDetailsBooleanItemViewModel("Calibration Mode", false, 0x00000010),
        };

        /// <summary>
        /// Measurement rows shared by both flowcell types, one per condition. The AbNCode and
        /// BaNCode setters below write each row's eight Ab flags, eight Ba flags and the combined
        /// P1 to P8 flags.
        /// </summary>
        private List<AbBaX4StateParameterViewModel> _measurementStatuses = new List<AbBaX4StateParameterViewModel>()
        {
            new AbBaX4StateParameterViewModel("Performance", 0x00000001),
            new AbBaX4StateParameterViewModel("Correlation", 0x00000002),
            new AbBaX4StateParameterViewModel("SNR", 0x00000004),
            new AbBaX4StateParameterViewModel("Sig Overflow", 0x00000008),
            new AbBaX4StateParameterViewModel("Window Range", 0x00000010),
            new AbBaX4StateParameterViewModel("Env Range", 0x00000020),
            new AbBaX4StateParameterViewModel("Env SD", 0x00000040),
            new AbBaX4StateParameterViewModel("Det Pt Range", 0x00000080),
            new AbBaX4StateParameterViewModel("Det Pt Filter", 0x00000100),
            new AbBaX4StateParameterViewModel("Delta T", 0x00000200),
            new AbBaX4StateParameterViewModel("Acceleration", 0x00000400),
            new AbBaX4StateParameterViewModel("Seeking", 0x00001000),
            new AbBaX4StateParameterViewModel("VOS Range", 0x00010000),
            new AbBaX4StateParameterViewModel("VOG Range", 0x00020000),
            new AbBaX4StateParameterViewModel("WG VOS", 0x00040000),
            new AbBaX4StateParameterViewModel("WG VOG", 0x00080000),
            new AbBaX4StateParameterViewModel("Substitution", 0x00100000),
        };

        /// <summary>
        /// Starts with every bit set, so nothing is flagged until a real code is parsed, because a
        /// row is true only when its bit is clear.
        /// </summary>
        private MeterStatus _overallStatusCode = (MeterStatus)uint.MaxValue;

        /// <summary>
        /// The path codes also start all-ones. Because the setters below act only on a change,
        /// parsing an all-ones value first leaves the rows as they are.
        /// </summary>
        private PathTransducerStatus _ab1Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab2Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab3Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab4Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab5Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab6Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab7Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ab8Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba1Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba2Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba3Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba4Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba5Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba6Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba7Code = (PathTransducerStatus)uint.MaxValue;

        private PathTransducerStatus _ba8Code = (PathTransducerStatus)uint.MaxValue;

        /// <summary>
        /// OverallStatusCollection falls back to the UIM list on its own, whatever this value
        /// holds, until a flowcell message assigns a list.
        /// </summary>
        private FlowcellType _flowcellType = FlowcellType.Uim4;

        public StatusDetailsViewModel()
        {
            // Only messages sent with the ModbusGroups.FlowCell.Type token reach
            // OnFlowCellTypeChanged.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage value)
        {
            // Takes the first value of the message and narrows it to ushort before the enum cast.
            Flowcell = (FlowcellType)(ushort) value.Values[0];
            // The explicit UpdateStatuses call is needed because the OverallStatusCode setter
            // refreshes rows only when the code changes. Without it, a newly chosen list would
            // keep whatever values it held before.
            OverallStatusCollection = Flowcell.IsLpm() ? _lpmOverallStatuses : _uimOverallStatuses;
            UpdateStatuses();
        }

        private bool _isWarning;
        /// <summary>
        /// Set from bit 0x1 of the combined overall code in OnOverallStatusSourceCollectionChanged;
        /// true when that bit is set.
        /// </summary>
        public bool IsWarning
        {
            get => _isWarning;
            set => Set(ref _isWarning, value);
        }

        private bool _isError;
        /// <summary>
        /// Set from bit 0x2 of the combined overall code in OnOverallStatusSourceCollectionChanged;
        /// true when that bit is set.
        /// </summary>
        public bool IsError
        {
            get => _isError;
            set => Set(ref _isError, value);
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            // Pushes the flag to every row of the currently selected overall list and of the
            // measurement list, even when the value is unchanged. Rows in the inactive overall
            // list receive it later, through UpdateStatuses, when a flowcell change selects them.
            set
            {
                Set(ref _isEnabled, value);
                foreach (var status in OverallStatusCollection)
                    status.IsEnabled = value;
                foreach (var status in MeasurementStatusCollection)
                    status.IsEnabled = value;
            }
        }

        private IEnumerable<string> _abSource;
        /// <summary>
        /// Assigning a new source moves the CollectionChanged subscription from the old collection
        /// to the new one and then parses the new source at once, passing null arguments that the
        /// handler ignores. A source that does not implement INotifyCollectionChanged is read only
        /// at assignment.
        /// </summary>
        public IEnumerable<string> AbSource
        {
            get { return _abSource; }
            set
            {
                // Reference comparison: assigning the same instance again does not re-parse it.
                if (_abSource != value)
                {
                    var oldCol = _abSource as INotifyCollectionChanged;
                    if (oldCol != null)
                        oldCol.CollectionChanged -= OnAbSourceCollectionChanged;
                    Set(ref _abSource, value);
                    var newCol = _abSource as INotifyCollectionChanged;
                    if (newCol != null)
                        newCol.CollectionChanged += OnAbSourceCollectionChanged;
                    OnAbSourceCollectionChanged(null, null);
                }
            }
        }

        private IEnumerable<string> _baSource;
        /// <summary>
        /// Same subscription pattern as AbSource, feeding the Ba path codes.
        /// </summary>
        public IEnumerable<string> BaSource
        {
            get { return _baSource; }
            set
            {
                if (_baSource != value)
                {
                    var oldCol = _baSource as INotifyCollectionChanged;
                    if (oldCol != null)
                        oldCol.CollectionChanged -= OnBaSourceCollectionChanged;
                    Set(ref _baSource, value);
                    var newCol = _baSource as INotifyCollectionChanged;
                    if (newCol != null)
                        newCol.CollectionChanged += OnBaSourceCollectionChanged;
                    OnBaSourceCollectionChanged(null, null);
                }
            }
        }

        private IEnumerable<string> _overallStatusSource;
        /// <summary>
        /// Same subscription pattern as AbSource, feeding OverallStatusCode, IsError and IsWarning.
        /// </summary>
        public IEnumerable<string> OverallStatusSource
        {
            get { return _overallStatusSource; }
            set
            {
                if (_overallStatusSource != value)
                {
                    var oldCol = _overallStatusSource as INotifyCollectionChanged;
                    if (oldCol != null)
                        oldCol.CollectionChanged -= OnOverallStatusSourceCollectionChanged;
                    Set(ref _overallStatusSource, value);
                    var newCol = _overallStatusSource as INotifyCollectionChanged;
                    if (newCol != null)
                        newCol.CollectionChanged += OnOverallStatusSourceCollectionChanged;
                    OnOverallStatusSourceCollectionChanged(null, null);
                }
            }
        }

        private IEnumerable<StatusDetailsBooleanItemViewModel> _overallStatusCollection;
        public IEnumerable<StatusDetailsBooleanItemViewModel> OverallStatusCollection
        {
            // The getter never returns null: with nothing assigned, or null assigned, it yields
            // the UIM list, so IsEnabled and UpdateStatuses always have a list to walk.
            get => _overallStatusCollection ?? _uimOverallStatuses;
            set => Set(ref _overallStatusCollection, value);
        }

        public IEnumerable<AbBaX4StateParameterViewModel> MeasurementStatusCollection => _measurementStatuses;

        public MeterStatus OverallStatusCode
        {
            get { return _overallStatusCode; }
            set
            {
                // Rows are recomputed only on a change, so re-parsing an identical value does no
                // work.
                if (_overallStatusCode != value)
                {
                    _overallStatusCode = value;
                    UpdateStatuses();
                }
            }
        }

        /// <summary>
        /// The code setters raise no PropertyChanged for the code itself; the visible state lives
        /// in the measurement rows they rewrite.
        /// </summary>
        public PathTransducerStatus Ab1Code
        {
            get { return _ab1Code; }
            set
            {
                if (_ab1Code != value)
                {
                    _ab1Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        // Example: for the SNR row (Code 0x4), a value of 0xFFFFFFFB has that bit
                        // clear, so Ab1 becomes true; a value of 0xFFFFFFFF makes it false.
                        item.Ab1 = ((uint)value & item.Code) != item.Code;
                        // P1 is computed from the row's current Ba1, so the Ab and Ba setters can
                        // run in either order and P1 ends up the same.
                        item.P1 = item.Ab1 || item.Ba1;
                    }
                }
            }
        }
        /// <summary>
        /// Paths 2 to 8 repeat the Ab1Code logic for their own Ab and P flags.
        /// </summary>
        public PathTransducerStatus Ab2Code
        {
            get { return _ab2Code; }
            set
            {
                if (_ab2Code != value)
                {
                    _ab2Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab2 = ((uint)value & item.Code) != item.Code;
                        item.P2 = item.Ab2 || item.Ba2;
                    }
                }
            }
        }
        public PathTransducerStatus Ab3Code
        {
            get { return _ab3Code; }
            set
            {
                if (_ab3Code != value)
                {
                    _ab3Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab3 = ((uint)value & item.Code) != item.Code;
                        item.P3 = item.Ab3 || item.Ba3;
                    }
                }
            }
        }
        public PathTransducerStatus Ab4Code
        {
            get { return _ab4Code; }
            set
            {
                if (_ab4Code != value)
                {
                    _ab4Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab4 = ((uint)value & item.Code) != item.Code;
                        item.P4 = item.Ab4 || item.Ba4;
                    }
                }
            }
        }
        public PathTransducerStatus Ab5Code
        {
            get { return _ab5Code; }
            set
            {
                if (_ab5Code != value)
                {
                    _ab5Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab5 = ((uint)value & item.Code) != item.Code;
                        item.P5 = item.Ab5 || item.Ba5;
                    }
                }
            }
        }
        public PathTransducerStatus Ab6Code
        {
            get { return _ab6Code; }
            set
            {
                if (_ab6Code != value)
                {
                    _ab6Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab6 = ((uint)value & item.Code) != item.Code;
                        item.P6 = item.Ab6 || item.Ba6;
                    }
                }
            }
        }
        public PathTransducerStatus Ab7Code
        {
            get { return _ab7Code; }
            set
            {
                if (_ab7Code != value)
                {
                    _ab7Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab7 = ((uint)value & item.Code) != item.Code;
                        item.P7 = item.Ab7 || item.Ba7;
                    }
                }
            }
        }
        public PathTransducerStatus Ab8Code
        {
            get { return _ab8Code; }
            set
            {
                if (_ab8Code != value)
                {
                    _ab8Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ab8 = ((uint)value & item.Code) != item.Code;
                        item.P8 = item.Ab8 || item.Ba8;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Ab1Code for the Ba flags. It also rewrites P1, so a path is flagged when
        /// either direction has the bit clear.
        /// </summary>
        public PathTransducerStatus Ba1Code
        {
            get { return _ba1Code; }
            set
            {
                if (_ba1Code != value)
                {
                    _ba1Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba1 = ((uint)value & item.Code) != item.Code;
                        item.P1 = item.Ab1 || item.Ba1;
                    }
                }
            }
        }
        public PathTransducerStatus Ba2Code
        {
            get { return _ba2Code; }
            set
            {
                if (_ba2Code != value)
                {
                    _ba2Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba2 = ((uint)value & item.Code) != item.Code;
                        item.P2 = item.Ab2 || item.Ba2;
                    }
                }
            }
        }
        public PathTransducerStatus Ba3Code
        {
            get { return _ba3Code; }
            set
            {
                if (_ba3Code != value)
                {
                    _ba3Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba3 = ((uint)value & item.Code) != item.Code;
                        item.P3 = item.Ab3 || item.Ba3;
                    }
                }
            }
        }
        public PathTransducerStatus Ba4Code
        {
            get { return _ba4Code; }
            set
            {
                if (_ba4Code != value)
                {
                    _ba4Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba4 = ((uint)value & item.Code) != item.Code;
                        item.P4 = item.Ab4 || item.Ba4;
                    }
                }
            }
        }
        public PathTransducerStatus Ba5Code
        {
            get { return _ba5Code; }
            set
            {
                if (_ba5Code != value)
                {
                    _ba5Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba5 = ((uint)value & item.Code) != item.Code;
                        item.P5 = item.Ab5 || item.Ba5;
                    }
                }
            }
        }
        public PathTransducerStatus Ba6Code
        {
            get { return _ba6Code; }
            set
            {
                if (_ba6Code != value)
                {
                    _ba6Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba6 = ((uint)value & item.Code) != item.Code;
                        item.P6 = item.Ab6 || item.Ba6;
                    }
                }
            }
        }
        public PathTransducerStatus Ba7Code
        {
            get { return _ba7Code; }
            set
            {
                if (_ba7Code != value)
                {
                    _ba7Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba7 = ((uint)value & item.Code) != item.Code;
                        item.P7 = item.Ab7 || item.Ba7;
                    }
                }
            }
        }
        public PathTransducerStatus Ba8Code
        {
            get { return _ba8Code; }
            set
            {
                if (_ba8Code != value)
                {
                    _ba8Code = value;
                    foreach (var item in _measurementStatuses)
                    {
                        item.Ba8 = ((uint)value & item.Code) != item.Code;
                        item.P8 = item.Ab8 || item.Ba8;
                    }
                }
            }
        }

        /// <summary>
        /// Raises change notification but does not switch overall lists; only OnFlowCellTypeChanged
        /// does that.
        /// </summary>
        public FlowcellType Flowcell
        {
            get { return _flowcellType; }
            set { Set(ref _flowcellType, value); }
        }

        /// <summary>
        /// Recomputes Value for each row of the selected overall list from _overallStatusCode and
        /// reapplies IsEnabled to both lists. Measurement row flags are left to the path code
        /// setters.
        /// </summary>
        private void UpdateStatuses()
        {
            foreach (var status in OverallStatusCollection)
            {
                status.Value = ((uint)_overallStatusCode & status.Code) != status.Code;
                status.IsEnabled = IsEnabled;
            }

            foreach (var status in MeasurementStatusCollection)
                status.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Parses with Int64Converter and returns true with the parsed number. Null, empty or
        /// whitespace text returns false with result 0, and so does any text the converter rejects,
        /// because every exception is caught.
        /// </summary>
        private bool GetLong(string value, out long result)
        {
            try
            {
                var tmp = string.IsNullOrWhiteSpace(value)
                    ? null
                    : new Int64Converter().ConvertFromString(value);
                if (tmp != null)
                {
                    result = (long)tmp;
                    return true;
                }
            }
            catch (Exception)
            { }
            result = 0;
            return false;
        }

        private void OnAbSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // An IList is indexed directly; any other sequence is copied, keeping at most its
            // first eight items, one per path. A null source returns without touching any code.
            var sources = _abSource as IList<string> ?? _abSource?.Take(8).ToList();
            if (sources == null) return;

            long value;
            // Each index is handled only when present. A short list updates the leading paths and
            // leaves later path codes unchanged, while an entry that does not parse resets its
            // path to all-ones, which makes that path's Ab flags false. Example: for
            // ["4294967294", "", "x"], path 1 gets 0xFFFFFFFE, so only Performance is flagged;
            // paths 2 and 3 reset; paths 4 to 8 keep their codes.
            if (sources.Count > 0)
            {
                if (GetLong(sources[0], out value))
                    Ab1Code = (PathTransducerStatus)value;
                else
                    Ab1Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 1)
            {
                if (GetLong(sources[1], out value))
                    Ab2Code = (PathTransducerStatus)value;
                else
                    Ab2Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 2)
            {
                if (GetLong(sources[2], out value))
                    Ab3Code = (PathTransducerStatus)value;
                else
                    Ab3Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 3)
            {
                if (GetLong(sources[3], out value))
                    Ab4Code = (PathTransducerStatus)value;
                else
                    Ab4Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 4)
            {
                if (GetLong(sources[4], out value))
                    Ab5Code = (PathTransducerStatus)value;
                else
                    Ab5Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 5)
            {
                if (GetLong(sources[5], out value))
                    Ab6Code = (PathTransducerStatus)value;
                else
                    Ab6Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 6)
            {
                if (GetLong(sources[6], out value))
                    Ab7Code = (PathTransducerStatus)value;
                else
                    Ab7Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 7)
            {
                if (GetLong(sources[7], out value))
                    Ab8Code = (PathTransducerStatus)value;
                else
                    Ab8Code = (PathTransducerStatus)uint.MaxValue;
            }
        }

        private void OnBaSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Same parsing as OnAbSourceCollectionChanged, writing Ba1Code to Ba8Code.
            var sources = _baSource as IList<string> ?? _baSource?.Take(8).ToList();
            if (sources == null) return;

            long value;
            if (sources.Count > 0)
            {
                if (GetLong(sources[0], out value))
                    Ba1Code = (PathTransducerStatus)value;
                else
                    Ba1Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 1)
            {
                if (GetLong(sources[1], out value))
                    Ba2Code = (PathTransducerStatus)value;
                else
                    Ba2Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 2)
            {
                if (GetLong(sources[2], out value))
                    Ba3Code = (PathTransducerStatus)value;
                else
                    Ba3Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 3)
            {
                if (GetLong(sources[3], out value))
                    Ba4Code = (PathTransducerStatus)value;
                else
                    Ba4Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 4)
            {
                if (GetLong(sources[4], out value))
                    Ba5Code = (PathTransducerStatus)value;
                else
                    Ba5Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 5)
            {
                if (GetLong(sources[5], out value))
                    Ba6Code = (PathTransducerStatus)value;
                else
                    Ba6Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 6)
            {
                if (GetLong(sources[6], out value))
                    Ba7Code = (PathTransducerStatus)value;
                else
                    Ba7Code = (PathTransducerStatus)uint.MaxValue;
            }
            if (sources.Count > 7)
            {
                if (GetLong(sources[7], out value))
                    Ba8Code = (PathTransducerStatus)value;
                else
                    Ba8Code = (PathTransducerStatus)uint.MaxValue;
            }
        }

        private void OnOverallStatusSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the first two entries matter: index 0 is the overall word, and index 1, when
            // present, is OR-ed into it. Other sequences are copied with at most two items.
            var sources = _overallStatusSource as IList<string> ?? _overallStatusSource?.Take(2).ToList();
            if (sources == null) return;

            // An empty source changes nothing, including IsError and IsWarning.
            if (sources.Count > 0)
            {
                long overall;
                // An unparsable first entry becomes all-ones.
                if (!GetLong(sources[0], out overall))
                    overall = uint.MaxValue;
                if (sources.Count > 1)
                {
                    if (!GetLong(sources[1], out var error))
                        error = uint.MaxValue;
                    // OR-ing means an unparsable second entry forces all of the low 32 bits on.
                    // Example: "5" and "2" combine to 7.
                    overall = overall | error;
                }

                var status = (MeterStatus) overall;
                // Goes through the property so that a changed code refreshes the overall rows via
                // UpdateStatuses.
                OverallStatusCode = status;
                // These two flags are true when their bit is set: a combined value of 2 makes
                // IsError true and IsWarning false.
                IsError = ((uint)status & 2) == 2;
                IsWarning = ((uint)status & 1) == 1;
            }
        }
    }
}
