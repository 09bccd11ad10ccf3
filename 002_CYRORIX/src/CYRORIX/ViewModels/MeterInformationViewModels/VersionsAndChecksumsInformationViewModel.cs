/*
 * Provides firmware, FPGA, parameter, option-board and slot version and checksum values for
 * display. Assigning Source binds each display item to the ValueList of its status register in the
 * parameter collection, and assigning null clears those bindings. Changes to the parameter-version
 * list recompute, from the device model, whether the major version is at least 3, which drives
 * IsVersionGe3 and IsVersionLe2. FPGA versions are built from two 16-bit words as four hex bytes.
 * Slot IDs are converted from an integer to ASCII text with a fixed prefix.
 */
using System;
using System.Collections.Specialized;
using CYRORIX.modals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.ViewModels;
using CYRORIX.Extensions;
using CYRORIX.Resources;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{

    public class VersionsAndChecksumsInformationViewModel : BasicViewModel
    {
        private ParametersCollection _source;
        private CYRORIX.ViewModel.MainDeviceViewModel _device;
        /// <summary>
        /// Starts false, so IsVersionLe2 is true until UpdateVersion runs.
        /// </summary>
        private bool _isVersion3 = false;
        public CYRORIX.ViewModel.MainDeviceViewModel Device
        {
            get { return _device; }
            // Every assignment recomputes the version flag, even if the same device is assigned
            // again.
            set
            {
                _device = value;
                UpdateVersion();
            }
        }

        /// <summary>
        /// Has no backing field. Its change notification is raised by the IsVersionGe3 setter.
        /// </summary>
        public bool IsVersionLe2 => !_isVersion3;

        public bool IsVersionGe3
        {
            get { return _isVersion3; }
            set
            {
                // Set returns true only when the value actually changes, so IsVersionLe2 is
                // announced only then.
                if (Set(ref _isVersion3, value))
                {
                    RaisePropertyChanged("IsVersionLe2");
                }
            }
        }

        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                if (!ReferenceEquals(_source, value))
                {
                    // The handler is removed from the current parameter-version list before the
                    // collection is replaced, so the old list stops triggering UpdateVersion.
                    if (ParamVersion != null)
                        ParamVersion.CollectionChanged -= ParamVersionOnCollectionChanged;
                    _source = value;
                    // The null branch clears the bound sources and returns early, which also skips
                    // the DeviceVersion reset at the end of the setter.
                    if (_source == null)
                    {
                        FirmwareVersion.Value.Source = null;
                        FirmwareVersion.Checksum.Source = null;

                        FpgaVersion.MajorSource = null;
                        FpgaVersion.MinorSource = null;
                        FpgaVersionCntl.MajorSource = null;
                        FpgaVersionCntl.MinorSource = null;
                        FpgaVersionDaq.MajorSource = null;
                        FpgaVersionDaq.MinorSource = null;
                        ParameterVersion.Value.Source = null;
                        ParameterVersion.Checksum.Source = null;
                        OptionBoard1Version.Value.Source = null;
                        OptionBoard1Version.Checksum.Source = null;

                        Slot1.Parameters = null;

                        Slot1.Id.Source = null;
                        Slot1.FwVersion.Source = null;
                        Slot1.Checksum.Source = null;
                        Slot2.Parameters = null;
                        Slot2.Id.Source = null;
                        Slot2.FwVersion.Source = null;
                        Slot2.Checksum.Source = null;

                        DeviceType.Source = null;
                        return;
                    }
                  
                    // Each slot keeps the whole collection so its GetVersion can look up the
                    // firmware version when an ID is converted.
                    Slot1.Parameters = _source;
                    Slot2.Parameters = _source;
                    Slot1.Checksum.IsBlank = false;
                    Slot2.Checksum.IsBlank = false;
                    ParameterDataRecord record;
                    // Each binding is made only when its register exists. A register missing from
                    // a new collection leaves that item's earlier Source in place.
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.FWVersion, out record))
                        FirmwareVersion.Value.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.FWCRC, out record))
                        FirmwareVersion.Checksum.Source = record.ValueList;



                    if (_source.TryGetValue((ushort) ModbusGroups.Status.FPGAFwMsw, out record))
                        FpgaVersion.MajorSource = record.ValueList;
                    if (_source.TryGetValue((ushort) ModbusGroups.Status.FPGAFwLsw, out record))
                        FpgaVersion.MinorSource = record.ValueList;

                    if (_source.TryGetValue((ushort)ModbusGroups.Status.CntrlFPGAFwMsw, out record))
                       FpgaVersionCntl.MajorSource = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.CntrlFPGAFwLsw, out record))
                        FpgaVersionCntl.MinorSource = record.ValueList;

                    if (_source.TryGetValue((ushort)ModbusGroups.Status.DAQFPGAFwMsw, out record))
                        FpgaVersionDaq.MajorSource = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.DAQFPGAFwLsw, out record))
                        FpgaVersionDaq.MinorSource = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.ParamVersion, out record))
                        ParameterVersion.Value.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.ParamCRC, out record))
                        ParameterVersion.Checksum.Source = record.ValueList;

                    if (_source.TryGetValue((ushort)ModbusGroups.Status.OptionVersion, out record))
                        OptionBoard1Version.Value.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.OptionCRC, out record))
                        OptionBoard1Version.Checksum.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.Slot1CRC, out record))
                        Slot1.Checksum.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.Slot1ID, out record))
                    {
                        // The register address is set together with the ID source, and only when
                        // the ID register exists.
                        Slot1.Id.RegisterAddress = ModbusGroups.Status.Slot1ID;
                        Slot1.Id.Source = record.ValueList;
                    }
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.Slot1FWVer, out record))
                        Slot1.FwVersion.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.Slot2CRC, out record))
                        Slot2.Checksum.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.Slot2ID, out record))
                    {
                        Slot2.Id.RegisterAddress = ModbusGroups.Status.Slot2ID;
                        Slot2.Id.Source = record.ValueList;
                    }
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.Slot2FWVer, out record))
                        Slot2.FwVersion.Source = record.ValueList;
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.DeviceType, out record))
                        DeviceType.Source = record.ValueList;
                    // The parameter-version register is looked up a second time to subscribe to
                    // it. Without it, or with a null ValueList, ParamVersion keeps its previous
                    // reference but has no handler.
                    if (_source.TryGetValue((ushort)ModbusGroups.Status.ParamVersion, out record))
                    {
                        var version = record.ValueList;
                        if (version != null)
                        {
                            ParamVersion = version;
                            ParamVersion.CollectionChanged += ParamVersionOnCollectionChanged;
                        }
                    }
                }
                // Runs on every non-null assignment, including the same reference. Clearing the
                // cached versions makes the next slot ID conversion read the firmware version
                // again from the current collection.
                Slot1.DeviceVersion = null;
                Slot2.DeviceVersion = null;
            }
        }

        private void ParamVersionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateVersion();
        }

        /// <summary>
        /// With no device or model, the major version counts as 1, which gives IsVersionGe3 false.
        /// A major version of 3 or higher gives true.
        /// </summary>
        private void UpdateVersion()
        {
            var majorVersion = Device?.Model?.GetMajorVersion() ?? 1;
            IsVersionGe3 = majorVersion >= 3;
        }

        public ReplacingCollection ParamVersion { get; set; } = null;

        /// <summary>
        /// Builds the display string for each FpgaVersionViewModel. A missing or empty first entry
        /// in either word gives "N/A" and writes the raw texts to Major and Minor. A parse failure
        /// or any exception also gives "N/A", but leaves Major and Minor untouched.
        /// </summary>
        private static string FpgaVersionVersionBuilder(FpgaVersionViewModel vm)
        {
            try
            {
                var majorText = vm.MajorSource==null || vm.MajorSource.Count == 0 || string.IsNullOrEmpty(vm.MajorSource[0]) ? "N/A" : vm.MajorSource[0];
                var minorText = vm.MinorSource ==null || vm.MinorSource.Count == 0 || string.IsNullOrEmpty(vm.MinorSource[0]) ? "N/A" : vm.MinorSource[0];
                if (majorText == "N/A" || minorText == "N/A")
                {
                    vm.Major = majorText;
                    vm.Minor = minorText;
                    return "N/A";
                }
                int major, minor;
                if (!InstrumentManager.Core.Utilities.StringFormatter.TryParseInt(majorText, out major)||
                    !InstrumentManager.Core.Utilities.StringFormatter.TryParseInt(minorText, out minor))
                {
                    return "N/A";
                }
                int majorHigh = (major >> 8) & 0xFF;
                int majorLow = (major) & 0xFF;
                int minorHigh = (minor >> 8) & 0xFF;
                int minorLow = (minor) & 0xFF;

                return string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", majorHigh, majorLow, minorHigh, minorLow);
            }
            catch (Exception)
            {
                return "N/A";
            }
        }

        public ValueChecksumPair FirmwareVersion { get; set; } = new ValueChecksumPair();
        public FpgaVersionViewModel FpgaVersion { get; set; } = new FpgaVersionViewModel(FpgaVersionVersionBuilder);

        public FpgaVersionViewModel FpgaVersionCntl { get; set; } = new FpgaVersionViewModel(FpgaVersionVersionBuilder);

        public FpgaVersionViewModel FpgaVersionDaq { get; set; } = new FpgaVersionViewModel(FpgaVersionVersionBuilder);
        public ValueChecksumPair ParameterVersion { get; set; } = new ValueChecksumPair();
        public ValueChecksumPair OptionBoard1Version { get; set; } = new ValueChecksumPair();
        public ValueChecksumPair OptionBoard2Version { get; set; } = new ValueChecksumPair();
        public SlotInformation Slot1 { get; set; } = new SlotInformation();
        public SlotInformation Slot2 { get; set; } = new SlotInformation();
        public MeterInformationValue DeviceType { get; set; } = new MeterInformationValue();

        /// <summary>
        /// Numbers the two slots and sets the placeholder text shown for option boards when no
        /// value is present.
        /// </summary>
        public VersionsAndChecksumsInformationViewModel()
        {
            Slot1.SlotNumber = 1;
            Slot2.SlotNumber = 2;
            OptionBoard1Version.Value.PlaceholderText = MeterInformationResources.NotDetected;
            OptionBoard2Version.Value.PlaceholderText = MeterInformationResources.NotDetected;
        }

        public class ValueChecksumPair
        {
            public VersionMeterInformationValue Value { get; set; } = new VersionMeterInformationValue();
            public TextMeterInformationValue Checksum { get; set; } = new TextMeterInformationValue();
        }

        /// <summary>
        /// Display values for one option slot. The slot caches the device firmware version, read
        /// from Parameters on demand, until DeviceVersion is reset.
        /// </summary>
        public class SlotInformation
        {
            public ParametersCollection Parameters { get; set; }

            public Version DeviceVersion { get; set; }

            public int SlotNumber { get; set; }

            /// <summary>
            /// Used as the ID text converter. It parses the text with Int32Converter and returns an
            /// empty string for empty input or 0. It also reads and caches the firmware version and
            /// marks the checksum as not blank. On failure it writes the exception to the console
            /// and returns the input unchanged.
            /// </summary>
            private string ConvertToAsci(string text)
            {
                try
                {
                    if (string.IsNullOrEmpty(text))
                        return "";
                    var val = (int)new System.ComponentModel.Int32Converter().ConvertFromString(text);
                    
                    GetVersion();
                    Checksum.IsBlank = false;
                    if (val == 0)
                        return "";
                    var bytes = BitConverter.GetBytes(val);
                    // Reversing on little-endian machines puts the most significant byte first.
                    // For example, 0x41424344 becomes bytes 41 42 43 44, which gives "TIP0ABCD".
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(bytes);
                    return "TIP0" + System.Text.Encoding.ASCII.GetString(bytes);
                }
                catch (Exception e)
                {                    
                    Console.WriteLine(e);
                    return text;
                }
            }

            public TextMeterInformationValue Id { get; set; } = new TextMeterInformationValue();
            public VersionMeterInformationValue FwVersion { get; set; } = new VersionMeterInformationValue();
            public TextMeterInformationValue Checksum { get; set; } = new TextMeterInformationValue();

            public SlotInformation()
            {
                // Installed in the constructor so every ID value passes through ConvertToAsci.
                Id.TextConverter = ConvertToAsci;
            }
            /// <summary>
            /// Returns null without Parameters. DeviceVersion is read only while it is null, using
            /// the first FWVersion entry, or "0x0" if the list is empty. It is set only when
            /// Version.TryParse succeeds, so a failed parse is retried on the next call.
            /// </summary>
            private System.Version GetVersion()
            {
                if (Parameters == null)
                    return null;
                if (DeviceVersion == null && Parameters.TryGetValue((ushort) ModbusGroups.Status.FWVersion, out var record))
                {
                    System.Version version;
                    var list = record.ValueList;
                    if (System.Version.TryParse(StringFormatter.HexToVersion(list != null && list.Count>0 ? list[0] : "0x0"), out version))
                        DeviceVersion = version;
                }
                return DeviceVersion;
            }
            private static Version Version2 = new Version(2,0,0);
        }
    }
}
