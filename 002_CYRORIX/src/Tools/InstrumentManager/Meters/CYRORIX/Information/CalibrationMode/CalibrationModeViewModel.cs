/*
 * Backs an editor for the three ReyConst correction rows and for density, viscosity and
 * calibration-mode values. It moves these values between view-bound collections and the device
 * parameter collections found in Source. Preset rows for each meter size come from a CSV under
 * SelrevoFileManager.DefaultRoot, which is loaded once into static tables shared by all instances.
 * Setting Source resolves the device collections and subscribes to them, so any device-side change
 * re-copies every value into the view. The inside diameter selects the matching preset, and the
 * status registers drive CalModeState. Writing detaches those subscriptions while view values are
 * copied back, then reattaches them and refreshes the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.modals;
using File = System.IO.File;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class CalibrationModeViewModel : BasicViewModel
    {
        private const string NA = "N/A";
        /// <summary>
        /// Static, so the CSV is read or created at most once per process, however many instances
        /// are built.
        /// </summary>
        private static bool IsInitialized = false;
        /// <summary>
        /// Three "N/A" placeholders, shown for any row whose device parameter is missing.
        /// </summary>
        private static readonly IList<string> _emptyParameters = new[] { NA, NA, NA };
        /// <summary>
        /// Preset names, index-aligned with _modeValues; replaced as a whole when the CSV yields at
        /// least one valid row.
        /// </summary>
        private static List<string> _modes = new List<string>() { "Custom", "3\"/DN80", "4\"/DN100", "6\"/DN150" };
        /// <summary>
        /// One entry per preset, each holding three rows of three strings: row 0 feeds ReyConst1,
        /// row 1 ReyConst2 and row 2 ReyConst3.
        /// </summary>
        private static List<string[][]> _modeValues = new List<string[][]>()
        {
            new []
            {
                new [] {"21000", "0.65", "0.968"},
                new [] {"1", "0", "1.0275 "},
                new [] {"0.090", "0.015", "1"}
            },
            new []
            {
                new [] {"10000", "1.20", "0.965"},
                new [] {"1", "0", "1.0630"},
                new [] {"0.115", "0.015", "1"}
            },
            new []
            {
                new [] {"21000", "0.65", "0.968"},
                new [] {"1", "0", "1.0275"},
                new [] {"0.090", "0.015", "1"}
            },
            new []
            {
                new [] {"21000", "0.65", "0.968"},
                new [] {"1", "0", "1.0275"},
                new [] {"0.090", "0.015", "1"}
            }
        };

        /// <summary>
        /// Device-side collections currently subscribed to OnCollectionChanged; it can hold nulls
        /// for parameters the Source lacks, hence the null checks in every loop over it.
        /// </summary>
        private readonly List<ReplacingCollection> _collections = new List<ReplacingCollection>();
        private PhysicalPropertyType _densityUnit = PhysicalPropertyType.Density;
        /// <summary>
        /// -1 means no preset is selected; the setter loads preset values only for non-negative
        /// indices.
        /// </summary>
        private int _selectedModeIndex = -1;
        private PhysicalPropertyType _viscosityUnit = PhysicalPropertyType.Viscosity;
        /// <summary>
        /// The settings load runs first so Modes is ready for binding. Every view collection starts
        /// with three placeholders so bindings have content before a Source is assigned.
        /// </summary>
        public CalibrationModeViewModel()
        {
            InitSettings();
            ReyConst1 = new ReplacingCollection();
            ReyConst2 = new ReplacingCollection();
            ReyConst3 = new ReplacingCollection();
            Density = new ReplacingCollection();
            Viscosity = new ReplacingCollection();
            CalibrationMode = new ReplacingCollection();
            ReyConst1.Replace(_emptyParameters);
            ReyConst2.Replace(_emptyParameters);
            ReyConst3.Replace(_emptyParameters);
            Density.Replace(_emptyParameters);
            Viscosity.Replace(_emptyParameters);
            CalibrationMode.Replace(_emptyParameters);
            Density.CollectionChanged += DensityOnCollectionChanged;
            ReadFromDeviceCommand = new WpfCommand(ReadFromDevice);
            WriteToDeviceCommand = new WpfCommand(WriteToDevice);
            ToggleCalModeCommand = new WpfCommand(ToggleCalMode);
        }

        /// <summary>
        /// When the CSV is missing, the defaults are written to disk for later runs, while the
        /// current run keeps the built-in tables.
        /// </summary>
        private static void InitSettings()
        {
            if (false == IsInitialized)
            {
                var path = Path.Combine(SelrevoFileManager.DefaultRoot, "Correction mode parameters.csv");

                if (File.Exists(path))
                {
                    LoadSettingsFromFile(path);
                }
                else
                {
                    SaveDefaultSettingsToFile(path);
                }

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Any exception is swallowed. Rows collected before an error are still used, and an empty
        /// result leaves the built-in tables in place.
        /// </summary>
        private static void LoadSettingsFromFile(string path)
        {
            var modes = new List<string>();
            var modeValues = new List<string[][]>();
            try
            {
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read), Encoding.UTF8))
                {
                    // Skips the header row.
                    reader.ReadLine();
                    while (true)
                    {
                        var line = reader.ReadLine();
                        // A blank line or end of file ends the table, so any rows after a blank
                        // line are ignored.
                        if (string.IsNullOrEmpty(line))
                        {
                            break;
                        }

                        var values = line.Split(new[] { ',' });
                        if (values != null)
                        {
                            // Rows with fewer than ten fields are skipped. The layout is a name
                            // followed by the ReyConst1, ReyConst2 and ReyConst3 triples; for
                            // example, the Custom row written below gives ReyConst1 {10000, 1.5,
                            // 0.978}.
                            if (values.Length >= 10)
                            {
                                // Split does not unescape CSV quoting, so a name written as
                                // "3""/DN80" keeps its quote characters; GetIndexOf's substring
                                // match on DN80 still finds it.
                                modes.Add(values[0]);
                                modeValues.Add(new [] {
                                    new[] {values[1], values[2], values[3]},
                                    new[] {values[4], values[5], values[6]},
                                    new[] {values[7], values[8], values[9]}});
                            }
                            
                        }
                    }
                }
            }
            catch (Exception) { }
            if (modes.Count == 0)
            {
                return;
            }
            _modes = modes;
            _modeValues = modeValues;
        }

        /// <summary>
        /// Writes a header and four preset rows in the layout LoadSettingsFromFile expects. Write
        /// failures are ignored.
        /// </summary>
        private static void SaveDefaultSettingsToFile(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(stream, Encoding.UTF8))
                {
                    writer.WriteLine("Meter size,ReyConst1[0],ReyConst1[1],ReyConst1[2],ReyConst2[0],ReyConst2[1],ReyConst2[2],ReyConst3[0],ReyConst3[1],ReyConst3[2]");
                    writer.WriteLine("Custom,10000,1.5,0.978,1,0,1.0275,0.09,0.015,1.004");
                    writer.WriteLine("\"3\"\"/DN80\",10000,1.2,0.965,1,0,1.07,0.115,0.015,1.006");
                    writer.WriteLine("\"4\"\"/DN100\",10000,1.5,0.978,1,0,1.035,0.09,0.015,1.002");
                    writer.WriteLine("\"6\"\"/DN150\",10000,1.5,0.978,1,0,1.0275,0.09,0.015,1.004");
                    writer.Close();
                    stream.Close();
                }
            }
            catch (Exception) { }
        }

        private void DensityOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Triggers the lazy settings load, so a binding that reads this before any construction
        /// still gets the loaded names.
        /// </summary>
        public List<string> Modes
        {
            get
            {
                if (!IsInitialized)
                {
                    InitSettings();
                }
                return _modes;
            }
        }

        /// <summary>
        /// Assigning a different collection rebinds every device subscription and resets the
        /// selection; assigning the same instance does nothing.
        /// </summary>
        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    UpdateMemberSources();
                }
            }
        }

        public bool CalModeState
        {
            get { return _calModeState; }
            set { Set(ref _calModeState, value); }
        }

        /// <summary>
        /// The load runs even when the index did not change, so reselecting a preset reapplies its
        /// values over any edits.
        /// </summary>
        public int SelectedModeIndex
        {
            get { return _selectedModeIndex; }
            set
            {
                Set(ref _selectedModeIndex, value);
                if (_selectedModeIndex >= 0)
                {
                    UpdateFromDefaultValues(_selectedModeIndex);
                }
            }
        }

        public ICommand ReadFromDeviceCommand { get; }
        public ICommand WriteToDeviceCommand { get; }
        public ICommand ToggleCalModeCommand { get; }

        public ReplacingCollection ReyConst1 { get; }
        public ReplacingCollection ReyConst2 { get; }
        public ReplacingCollection ReyConst3 { get; }
        public ReplacingCollection Density { get; }
        public ReplacingCollection Viscosity { get; }
        public ReplacingCollection CalibrationMode { get; }

        public PhysicalPropertyType DensityUnit
        {
            get { return _densityUnit; }
            private set { Set(ref _densityUnit, value); }
        }

        public PhysicalPropertyType ViscosityUnit
        {
            get { return _viscosityUnit; }
            private set { Set(ref _viscosityUnit, value); }
        }

        /// <summary>
        /// Connection state gates CalModeState, so it is recomputed whenever the device changes.
        /// </summary>
        public ViewModel.MainDeviceViewModel Device
        {
            get { return _device; }
            set
            {
                Set(ref _device, value);
                UpdateCalModeState();
            }
        }

        /// <summary>
        /// Copies the chosen preset's three rows into the ReyConst view collections; density,
        /// viscosity and calibration mode stay untouched. It returns early while UpdateMeterSize is
        /// selecting a preset, so an automatic size match changes only the selection.
        /// </summary>
        private void UpdateFromDefaultValues(int selectedModeIndex)
        {
            if (selectedModeIndex < 0 || _selectedModeIndex >= _modeValues.Count)
            {
                return;
            }
            if (_skipOnSelectedModeIndexChanged)
            {
                return;
            }
            foreach (var collection in _collections)
            {
                if (collection != null)
                {
                    collection.CollectionChanged -= OnCollectionChanged;
                }
            }
            var values = _modeValues[selectedModeIndex];
            ReyConst1.Replace(values[0]);
            ReyConst2.Replace(values[1]);
            ReyConst3.Replace(values[2]);
        }

        private ReplacingCollection _calibrationMode;
        private bool _calModeState;
        private ReplacingCollection _density;
        private ViewModel.MainDeviceViewModel _device;

        /// <summary>
        /// Status registers read by UpdateCalModeState; kept out of _collections with its own
        /// handler.
        /// </summary>
        private ReplacingCollection _measStatus;

        

        /// <summary>
        /// Requires a connected Device and a ResetOptions parameter with at least one value;
        /// otherwise it shows a notification and changes nothing. It writes "6" into the first
        /// value when CalModeState is currently true and "5" when it is false.
        /// </summary>
        private void ToggleCalMode()
        {
            ParameterDataRecord parameter;
            if (Device == null || Device.IsConnected == false || _source == null || !_source.TryGetValue(ModbusGroups.Commands.ResetOptions, out parameter) ||
                parameter?.ValueList == null || parameter.ValueList.Count < 1)
            {
                SimpleIoc.Default.GetInstance<IMvvmDialogService>()?.ShowNotification("Command failed. Please check connection", string.Empty);
                return;
            }

            parameter.ValueList[0] = CalModeState ? "6" : "5";
        }

        /// <summary>
        /// Copies a whole view collection into the device collection. When the device lacks that
        /// parameter, the view is reset to placeholders instead.
        /// </summary>
        private void SetValues(ReplacingCollection destination, ReplacingCollection source)
        {
            if (destination == null)
            {
                source.Replace(_emptyParameters);
            }
            else
            {
                destination.Replace(source);
            }
            
        }

        /// <summary>
        /// Copies one element only. A source shorter than index is left alone, and a missing or
        /// too-short destination resets that view element to "N/A". WriteToDevice uses index 0 for
        /// density and viscosity.
        /// </summary>
        private void SetValues(ReplacingCollection destination, ReplacingCollection source, int index)
        {
            if (source.Count <= index)
            {
                return;
            }
            if (destination == null || destination.Count <= index)
            {
                source[index] = _emptyParameters[0];
            }
            else
            {
                destination[index] = source[index];
            }
        }

        /// <summary>
        /// Handlers are detached during the copy. Otherwise the first device write would fire
        /// UpdateValuesFromDevice and overwrite the pending view values of the remaining rows with
        /// the old device values.
        /// </summary>
        private void WriteToDevice()
        {
            foreach (var collection in _collections)
            {
                if (collection != null)
                {
                    collection.CollectionChanged -= OnCollectionChanged;
                }
            }
            SetValues(_reyConst1, ReyConst1);
            SetValues(_reyConst2, ReyConst2);
            SetValues(_reyConst3, ReyConst3);
            SetValues(_density, Density, 0);
            SetValues(_viscosity, Viscosity, 0);
            SetValues(_calibrationMode, CalibrationMode);
            // The device inside diameter may map to a preset, so the selection is realigned after
            // the copy.
            UpdateMeterSize();
            foreach (var collection in _collections)
            {
                if (collection != null)
                {
                    collection.CollectionChanged += OnCollectionChanged;
                }
            }

            // One explicit refresh replaces the view with what the device collections now hold,
            // covering the notifications missed while the handlers were detached.
            OnCollectionChanged(null, null);
            // Each non-null device collection is then told to raise its change notification.
            foreach (var collection in _collections)
            {
                collection?.RaiseCollectionChanged();                
            }
        }

        /// <summary>
        /// Clears the selection first, which loads nothing for -1. It then copies device values
        /// into the view and reselects the preset matching the inside diameter.
        /// </summary>
        private void ReadFromDevice()
        {
            SelectedModeIndex = -1;
            UpdateValuesFromDevice();
            UpdateMeterSize();
        }

        /// <summary>
        /// A missing device collection shows as three placeholders; the casts give both sides of ??
        /// the type IList&lt;string&gt;.
        /// </summary>
        private void UpdateValuesFromDevice()
        {
            ReyConst1.Replace((IList<string>)_reyConst1 ?? _emptyParameters);
            ReyConst2.Replace((IList<string>)_reyConst2 ?? _emptyParameters);
            ReyConst3.Replace((IList<string>)_reyConst3 ?? _emptyParameters);
            Density.Replace((IList<string>)_density ?? _emptyParameters);
            Viscosity.Replace((IList<string>)_viscosity ?? _emptyParameters);
            CalibrationMode.Replace((IList<string>)_calibrationMode ?? _emptyParameters);

            UpdateCalModeState();
        }

        private ParametersCollection _source;
        private ReplacingCollection _viscosity;
        private ReplacingCollection _reyConst1;
        private ReplacingCollection _reyConst2;
        private ReplacingCollection _reyConst3;
        /// <summary>
        /// Flow-cell inside diameter, watched separately so that a change reselects the preset via
        /// UpdateMeterSize.
        /// </summary>
        private ReplacingCollection _insideDiameter;
        /// <summary>
        /// True only while UpdateMeterSize sets SelectedModeIndex, so that the automatic selection
        /// does not load preset values.
        /// </summary>
        private volatile bool _skipOnSelectedModeIndexChanged;

        /// <summary>
        /// Detaches from the old collections before clearing the list, so no stale collection keeps
        /// calling into this instance.
        /// </summary>
        private void UpdateMemberSources()
        {
            var source = Source;
            foreach (var collection in _collections)
            {
                if (collection != null)
                {
                    collection.CollectionChanged -= OnCollectionChanged;
                }
            }
            _collections.Clear();

            if (source == null)
            {
                _reyConst1 = null;
                _reyConst2 = null;
                _reyConst3 = null;
                _density = null;
                _viscosity = null;
                _calibrationMode = null;
                _measStatus = null;
            }
            else
            {
                ParameterDataRecord parameter;
                // A parameter that is absent or has no value list yields null, and a null stays in
                // _collections as a placeholder.
                _reyConst1 = source.TryGetValue(ModbusGroups.Correction.ReyConst1, out parameter) ? parameter?.ValueList : null;
                _reyConst2 = source.TryGetValue(ModbusGroups.Correction.ReyConst2, out parameter) ? parameter?.ValueList : null;
                _reyConst3 = source.TryGetValue(ModbusGroups.Correction.ReyConst3, out parameter) ? parameter?.ValueList : null;
                _density = source.TryGetValue(ModbusGroups.Fluid.Density, out parameter) ? parameter?.ValueList : null;
                _viscosity = source.TryGetValue(ModbusGroups.Fluid.ViscosityAbs, out parameter) ? parameter?.ValueList : null;
                _calibrationMode = source.TryGetValue(ModbusGroups.Correction.CalibrationMode, out parameter) ? parameter?.ValueList : null;
                _collections.Add(_reyConst1);
                _collections.Add(_reyConst2);
                _collections.Add(_reyConst3);
                _collections.Add(_density);
                _collections.Add(_viscosity);
                _collections.Add(_calibrationMode);
                foreach (var collection in _collections)
                {
                    if (collection != null)
                    {
                        collection.CollectionChanged += OnCollectionChanged;
                    }
                }
                // The old status subscription is removed before the lookup replaces the field.
                if (_measStatus != null)
                {
                    _measStatus.CollectionChanged -= OnOverallStatusSourceCollectionChanged;
                }
                _measStatus = source.TryGetValue(ModbusGroups.Status.MeasStatus, out parameter) ? parameter?.ValueList : null;

                if (_measStatus != null)
                {
                    _measStatus.CollectionChanged += OnOverallStatusSourceCollectionChanged;
                }

                if (_insideDiameter != null)
                {
                    _insideDiameter.CollectionChanged -= OnInsideDiameterChanged;
                }
                _insideDiameter = source.TryGetValue(ModbusGroups.FlowCell.InsideDiameter, out parameter) ? parameter?.ValueList : null;
                if (_insideDiameter != null)
                {
                    _insideDiameter.CollectionChanged += OnInsideDiameterChanged;
                }
            }
            // Starts the new source with no preset selected and recomputes CalModeState.
            SelectedModeIndex = -1;
            UpdateCalModeState();
        }

        private void OnInsideDiameterChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateMeterSize();
        }

        /// <summary>
        /// Returns the first preset whose name contains either filter, or -1 if none does; it
        /// searches the current _modes, which may come from the CSV.
        /// </summary>
        private static int GetIndexOf(string filter1, string filter2)
        {
            for (int index = 0; index < _modes.Count; index++)
            {
                var mode = _modes[index];
                if (mode.Contains(filter1) || mode.Contains(filter2))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps the inside diameter to a meter-size preset: [0.065, 0.090) gives 3"/DN80, [0.090,
        /// 0.130) gives 4"/DN100 and [0.130, 0.160] gives 6"/DN150. For example, 0.1 selects the
        /// DN100 entry. Unparsable text or an out-of-range value clears the selection to -1.
        /// </summary>
        private void UpdateMeterSize()
        {
            if (_insideDiameter == null || _insideDiameter.Count < 1)
            {
                return;
            }
            var index = -1;
            double insideDiameter;
            if (StringFormatter.TryParseNumeric(_insideDiameter[0], out insideDiameter))
            {
                if (insideDiameter >= 0.065 && insideDiameter < 0.090)
                {
                    index = GetIndexOf("3\"", "DN80");
                }
                else if (insideDiameter >= 0.090 && insideDiameter < 0.130)
                {
                    index = GetIndexOf("4\"", "DN100");
                }
                else if (insideDiameter >= 0.130 && insideDiameter <= 0.160)
                {
                    index = GetIndexOf("6\"", "DN150");
                }
                else
                {
                    index = -1;
                }
            }
            // The finally block clears the skip flag even if a property-change handler throws, so
            // later manual selections still load values.
            try
            {
                _skipOnSelectedModeIndexChanged = true;
                SelectedModeIndex = index;
            }finally
            {
                _skipOnSelectedModeIndexChanged = false;
            }
            
        }
        
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateValuesFromDevice();
        }

        private void OnOverallStatusSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCalModeState();
        }

        /// <summary>
        /// Reports calibration mode only for a connected device with status data. Up to two status
        /// words are ORed together; for example, "4" and "0" give 4, and the result is then tested
        /// for the CalibrationMode flag.
        /// </summary>
        private void UpdateCalModeState()
        {
            var collection = _measStatus;
            if (collection == null || Device == null || Device.IsConnected == false)
            {
                CalModeState = false;
            }
            else
            {
                if (collection.Count > 0)
                {
                    long result;
                    // An unreadable word counts as all 32 low bits set, so the flag test then
                    // reports true.
                    if (!GetLong(collection[0], out result))
                        result = 0xffffffff;

                    if (collection.Count > 1)
                    {
                        long result2;
                        if (!GetLong(collection[1], out result2))
                            result2 = 0xffffffff;

                        result |= result2;
                    }

                    // Only the low 32 bits survive the uint cast.
                    var meterStatus = (MeterStatus)((uint)result);

                    CalModeState = meterStatus.HasFlag(MeterStatus.CalibrationMode);
                }
            }
        }

        /// <summary>
        /// Returns false with result 0 for blank or unconvertible text, and converter exceptions
        /// are swallowed.
        /// </summary>
        private bool GetLong(string value, out long result)
        {
            try
            {
                var longValue = string.IsNullOrWhiteSpace(value) ? null : new Int64Converter().ConvertFromString(value);
                if (longValue != null)
                {
                    result = (long)longValue;
                    return true;
                }
            }
            catch
            {
            }
            result = 0;
            return false;
        }
    }
}
