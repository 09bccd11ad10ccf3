/*
 * Fills a text report template by replacing fixed placeholder tokens with values taken from a
 * MeterState. BuildReport reads the whole template, then walks a lazily built table that maps each
 * token to a converter. Most converters call TryGetParameterValue, which finds a parameter by its
 * Modbus id, picks one value by index, formats it with the report culture and may pass it through
 * a post-filter such as GetFromDictionary. The token table is built on the first use of Keys or
 * BuildReport and reused for every later report from the same instance, while the model and
 * culture are supplied fresh on each call. Unit labels go through EncodeNonAsciiCharacters so that
 * only ASCII reaches the report.
 */
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace InstrumentManager.Core.Reports
{
    /// <summary>
    /// Holds no per-report state beyond the cached token table, so one instance can build any
    /// number of reports; each BuildReport call evaluates every converter against the model it is
    /// given.
    /// </summary>
    public class ConfigReportBuilder
    {
        /// <summary>
        /// Converter for one token: gets the meter snapshot and the culture already resolved by
        /// BuildReport, and returns the replacement text; a null return removes the token from the
        /// report, because StringBuilder.Replace treats a null new value as deletion.
        /// </summary>
        public delegate string ConverterDelegate(MeterState model, CultureInfo culture);

        /// <summary>
        /// Backing field for ReplaceList; stays null until the first access, after which the same
        /// dictionary and its lambdas serve every report from this instance.
        /// </summary>
        private Dictionary<string, ConverterDelegate> _replaceList;

        /// <summary>
        /// Maps the linearization mode text to a label, case-insensitively, and accepts both the
        /// "0x0000"-style and the plain decimal forms, so "0X0002" and "2" both give "Reynolds";
        /// xLINMODEx uses it.
        /// </summary>
        public static Dictionary<string, string> LinModes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "0x0000", "Off" }, { "0x0001", "Volumetric" }, { "0x0002", "Reynolds" }, { "0", "Off" }, { "1", "Volumetric" }, { "2", "Reynolds" } };
        /// <summary>
        /// Integer-keyed mode labels; unlike LinModes, value 1 is labelled "Qline" here rather than
        /// "Volumetric".
        /// </summary>
        public static Dictionary<int, string> LinModeValues { get; } = new Dictionary<int, string>() { { 0, "Off" }, { 1, "Qline" }, { 2, "Reynolds" } };
        /// <summary>
        /// Labels for the communication mode register, keyed by its decimal text; xCOMMMODEx uses
        /// it, and any other value is printed as read.
        /// </summary>
        public static Dictionary<string, string> CommModes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "0", "Modbus D1" }, { "1", "USB Console" }, { "2", "Modbus USB" } };
        /// <summary>
        /// Labels for the unit-system register; xMETERUNITSx prints "Not detected" for a value
        /// missing from this table.
        /// </summary>
        public static Dictionary<string, string> MeterUnits { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "0", "Metric" }, { "1", "US customary" } };
        /// <summary>
        /// Read through Config.Singlton on every access rather than copied, so a change to
        /// DeviceNames shows up in the next report.
        /// </summary>
        public static Dictionary<int, string> MeterTypes => Config.Singlton.DeviceNames;
        /// <summary>
        /// Reading this property builds the token table if it is not built yet; it lists the
        /// placeholders a template may contain.
        /// </summary>
        public IEnumerable<string> Keys => ReplaceList.Keys;

        /// <summary>
        /// Lazy token table. Every key starts and ends with 'x', so a numbered token such as
        /// xTESTVALI1x is never contained in xTESTVALI10x and replacing one cannot corrupt the
        /// other; new keys should keep that form. Dictionary.Add throws ArgumentException on a
        /// duplicate key, which would surface on the first access of Keys or BuildReport.
        /// </summary>
        private Dictionary<string, ConverterDelegate> ReplaceList
        {
            get
            {
                if (_replaceList != null)
                    return _replaceList;

                _replaceList = new Dictionary<string, ConverterDelegate>();

                // Run-time values not taken from the meter: they are read anew on every
                // BuildReport, even when the template lacks the token.
                _replaceList.Add("xVERSIONx", (model, culture) => VersionService.Default.GetAppVersion().ToString(3));
                // The single-argument ToString overload is used, so the date and time follow the
                // thread's current culture, not the culture passed to the converter.
                _replaceList.Add("xDATEx", (model, culture) => TimeService.Default.GetCurrentTime().ToString("d"));
                _replaceList.Add("xTIMEx", (model, culture) => TimeService.Default.GetCurrentTime().ToString("T"));

                // Site fields return null when SiteInformation is null, which blanks the token in
                // the report.
                _replaceList.Add("xSITENAMEx", (model, culture) => model.SiteInformation?.SiteOrStationName);
                _replaceList.Add("xSITEMETERNAMEx", (model, culture) => model.SiteInformation?.MeterName);
                _replaceList.Add("xSITEDESCRIPTIONx", (model, culture) => model.SiteInformation?.Description);
                _replaceList.Add("xSITECOMPANYx", (model, culture) => model.SiteInformation?.Company);
                _replaceList.Add("xSITEADDRESSx", (model, culture) => model.SiteInformation?.Address);
                // Joins only non-empty parts with a comma: city "A" and zip "B" give "A,B", a
                // missing zip gives "A", and a null SiteInformation gives "" since both parts are
                // filtered out.
                _replaceList.Add("xSITECITYANDZIPx", (model, culture) => String.Join(",", new string[] { model.SiteInformation?.City, model.SiteInformation?.ZipCode }.Where(x => !string.IsNullOrEmpty(x))));
                _replaceList.Add("xSITECOUNTRYx", (model, culture) => model.SiteInformation?.Country);

                // Reads the same register as xFLOWCELLx but turns it into a device name: the text
                // is parsed to an int and looked up in MeterTypes; an unparsable or unknown value
                // is printed as read, and a missing parameter gives "".
                _replaceList.Add("xMETERTYPEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.Type, 0, culture, defaultValue: "", postFilter: s => GetFromDictionary(s, MeterTypes)));
                // Index 0 of the serial number parameter; xMBSERIALx reads index 1 of the same
                // parameter.
                _replaceList.Add("xExSERIALx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.MeterSerialNums, 0, culture));
                _replaceList.Add("xCUSTOMIDx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.CustomerIDNum, 0, culture));
                _replaceList.Add("xFWVERSIONx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.FWVersion, 0, culture));
                _replaceList.Add("xPRMVERSIONx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.ParamVersion, 0, culture));

                // Taken straight from a MeterState method instead of a parameter lookup, so no
                // default or culture applies here.
                _replaceList.Add("xFPGAVx", (model, culture) => model.GetFgpaVersion());

                // Unlike most tokens, a missing option value shows "Not detected" rather than an
                // empty string.
                _replaceList.Add("xOPTION1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.OptionVersion, 0, culture, defaultValue: "Not detected"));
                // Both second-option tokens are fixed text and never read the meter.
                _replaceList.Add("xOPTION2x", (model, culture) => "Not detected");
                // Two different fallbacks: a missing parameter gives "" from TryGetParameterValue,
                // while a value other than "0" or "1" gives "Not detected" from the dictionary
                // lookup.
                _replaceList.Add("xMETERUNITSx", (model, culture) => TryGetParameterValue(model, ModbusGroups.GeneralOptions.UnitSystem, 0, culture, defaultValue: "", postFilter: s => GetFromDictionary(s, MeterUnits, "Not detected")));

                _replaceList.Add("xMBSERIALx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.MeterSerialNums, 1, culture));

                // The culture here is never null, because BuildReport substitutes
                // Formatting.ReportsCulture before calling any converter.
                _replaceList.Add("xFACTORD0x", (model, culture) => model.MeterFactorD0.ToString(culture));

                // Checksums are printed in whatever form the value's ToString gives; no format
                // string is passed.
                _replaceList.Add("xFWCHECKSUMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.FWCRC, 0, culture));
                _replaceList.Add("xPRMCHECKSUMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.ParamCRC, 0, culture));
                _replaceList.Add("xOPT1CHECKSUMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Status.OptionCRC, 0, culture));
                _replaceList.Add("xOPT2CHECKSUMx", (model, culture) => "");

                // Prints the raw register value, where xMETERTYPEx maps the same value to a name.
                _replaceList.Add("xFLOWCELLx", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.Type, 0, culture, defaultValue: ""));
                // Per-path tokens number their paths from 1 while the value index starts at 0, so
                // xPATHLEN1x reads index 0 and xPATHLEN4x reads index 3; the groups below follow
                // the same shift.
                _replaceList.Add("xINSIDEDMTRx", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.InsideDiameter, 0, culture));
                _replaceList.Add("xPATHLEN1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathLength, 0, culture));
                _replaceList.Add("xPATHLEN2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathLength, 1, culture));
                _replaceList.Add("xPATHLEN3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathLength, 2, culture));
                _replaceList.Add("xPATHLEN4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathLength, 3, culture));
                _replaceList.Add("xAXIALLEN1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.AxialLength, 0, culture));
                _replaceList.Add("xAXIALLEN2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.AxialLength, 1, culture));
                _replaceList.Add("xAXIALLEN3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.AxialLength, 2, culture));
                _replaceList.Add("xAXIALLEN4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.AxialLength, 3, culture));
                _replaceList.Add("xTW1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.Tw, 0, culture));
                _replaceList.Add("xTW2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.Tw, 1, culture));
                _replaceList.Add("xTW3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.Tw, 2, culture));
                _replaceList.Add("xTW4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.Tw, 3, culture));
                _replaceList.Add("xPATHTYPE1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathTypes, 0, culture));
                _replaceList.Add("xPATHTYPE2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathTypes, 1, culture));
                _replaceList.Add("xPATHTYPE3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathTypes, 2, culture));
                _replaceList.Add("xPATHTYPE4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.FlowCell.PathTypes, 3, culture));

                // Single-value limits and fluid properties, all read at index 0.
                _replaceList.Add("xVOGLOWx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Limits.VOGMin, 0, culture));
                _replaceList.Add("xVOGHIGHx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Limits.VOGMax, 0, culture));
                _replaceList.Add("xVOSLOWx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Limits.VOSMin, 0, culture));
                _replaceList.Add("xVOSHIGHx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Limits.VOSMax, 0, culture));
                _replaceList.Add("xZEROCUTx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Limits.ZeroFlowCut, 0, culture));
                _replaceList.Add("xDENSITYx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Fluid.Density, 0, culture));
                _replaceList.Add("xVISCOSITYx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Fluid.ViscosityAbs, 0, culture));

                // Digital output tokens are suffixed 0, 2 and 3 but read value indexes 0, 1 and 2
                // in that order, so xDOUTMODE2x shows the second stored value.
                _replaceList.Add("xDOUTMODE0x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Mode, 0, culture));
                _replaceList.Add("xDOUTMODE2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Mode, 1, culture));
                _replaceList.Add("xDOUTMODE3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Mode, 2, culture));
                _replaceList.Add("xDOUTERRMODE0x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.ErrorMode, 0, culture));
                _replaceList.Add("xDOUTERRMODE2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.ErrorMode, 1, culture));
                _replaceList.Add("xDOUTERRMODE3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.ErrorMode, 2, culture));
                _replaceList.Add("xDOUTZERO0x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Zero, 0, culture));
                _replaceList.Add("xDOUTZERO2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Zero, 1, culture));
                _replaceList.Add("xDOUTZERO3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Zero, 2, culture));
                _replaceList.Add("xDOUTSPAN0x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Span, 0, culture));
                _replaceList.Add("xDOUTSPAN2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Span, 1, culture));
                _replaceList.Add("xDOUTSPAN3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.Span, 2, culture));
                _replaceList.Add("xDOUTMINHZ0x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.MinHz, 0, culture));
                _replaceList.Add("xDOUTMINHZ2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.MinHz, 1, culture));
                _replaceList.Add("xDOUTMINHZ3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.MinHz, 2, culture));
                _replaceList.Add("xDOUTMAXHZ0x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.MaxHz, 0, culture));
                _replaceList.Add("xDOUTMAXHZ2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.MaxHz, 1, culture));
                _replaceList.Add("xDOUTMAXHZ3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.DigitalOut.MaxHz, 2, culture));

                // Timer event settings each hold one value, read at index 0.
                _replaceList.Add("xSETUPTIMEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.TimerEvent.SetupTime, 0, culture));
                _replaceList.Add("xREPTIMEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.TimerEvent.RepTime, 0, culture));
                _replaceList.Add("xSLEEPTIMEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.TimerEvent.SleepTime, 0, culture));
                _replaceList.Add("xNUMREPSx", (model, culture) => TryGetParameterValue(model, ModbusGroups.TimerEvent.NumReps, 0, culture));
                _replaceList.Add("xSAMPLEPERIODx", (model, culture) => TryGetParameterValue(model, ModbusGroups.TimerEvent.SamplePeriod, 0, culture));
                _replaceList.Add("xCYCLEOPTIONSWx", (model, culture) => TryGetParameterValue(model, ModbusGroups.TimerEvent.CycleOptionSw, 0, culture));

                // Transmit group: ten parameters with four values each, tokens 1 to 4 mapping to
                // indexes 0 to 3.
                _replaceList.Add("xTMTSTIME1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtStartTime, 0, culture));
                _replaceList.Add("xTMTSTIME2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtStartTime, 1, culture));
                _replaceList.Add("xTMTSTIME3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtStartTime, 2, culture));
                _replaceList.Add("xTMTSTIME4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtStartTime, 3, culture));
                _replaceList.Add("xCYCLCNT1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CycleCount, 0, culture));
                _replaceList.Add("xCYCLCNT2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CycleCount, 1, culture));
                _replaceList.Add("xCYCLCNT3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CycleCount, 2, culture));
                _replaceList.Add("xCYCLCNT4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CycleCount, 3, culture));
                _replaceList.Add("xCYCLCHIP1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CyclesChip, 0, culture));
                _replaceList.Add("xCYCLCHIP2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CyclesChip, 1, culture));
                _replaceList.Add("xCYCLCHIP3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CyclesChip, 2, culture));
                _replaceList.Add("xCYCLCHIP4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CyclesChip, 3, culture));
                _replaceList.Add("xTMTDB1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtDeadband, 0, culture));
                _replaceList.Add("xTMTDB2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtDeadband, 1, culture));
                _replaceList.Add("xTMTDB3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtDeadband, 2, culture));
                _replaceList.Add("xTMTDB4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TmtDeadband, 3, culture));
                _replaceList.Add("xTESTMOD1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TestMode, 0, culture));
                _replaceList.Add("xTESTMOD2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TestMode, 1, culture));
                _replaceList.Add("xTESTMOD3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TestMode, 2, culture));
                _replaceList.Add("xTESTMOD4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.TestMode, 3, culture));
                _replaceList.Add("xCODETYPE1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeType, 0, culture));
                _replaceList.Add("xCODETYPE2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeType, 1, culture));
                _replaceList.Add("xCODETYPE3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeType, 2, culture));
                _replaceList.Add("xCODETYPE4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeType, 3, culture));
                _replaceList.Add("xMASKSIZE1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskSize, 0, culture));
                _replaceList.Add("xMASKSIZE2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskSize, 1, culture));
                _replaceList.Add("xMASKSIZE3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskSize, 2, culture));
                _replaceList.Add("xMASKSIZE4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskSize, 3, culture));
                _replaceList.Add("xMASKNUM1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskNumber, 0, culture));
                _replaceList.Add("xMASKNUM2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskNumber, 1, culture));
                _replaceList.Add("xMASKNUM3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskNumber, 2, culture));
                _replaceList.Add("xMASKNUM4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.MaskNumber, 3, culture));
                _replaceList.Add("xSEEDNUM1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.SeedNumber, 0, culture));
                _replaceList.Add("xSEEDNUM2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.SeedNumber, 1, culture));
                _replaceList.Add("xSEEDNUM3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.SeedNumber, 2, culture));
                _replaceList.Add("xSEEDNUM4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.SeedNumber, 3, culture));
                _replaceList.Add("xCODEOPT1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeOptions, 0, culture));
                _replaceList.Add("xCODEOPT2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeOptions, 1, culture));
                _replaceList.Add("xCODEOPT3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeOptions, 2, culture));
                _replaceList.Add("xCODEOPT4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Transmit.CodeOptions, 3, culture));

                // AGC group: three parameters with four values each, same 1-to-0 index shift.
                _replaceList.Add("xSATSPOINT1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatSetPoint, 0, culture));
                _replaceList.Add("xSATSPOINT2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatSetPoint, 1, culture));
                _replaceList.Add("xSATSPOINT3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatSetPoint, 2, culture));
                _replaceList.Add("xSATSPOINT4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatSetPoint, 3, culture));
                _replaceList.Add("xAGSOPT1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.AgcOptions, 0, culture));
                _replaceList.Add("xAGSOPT2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.AgcOptions, 1, culture));
                _replaceList.Add("xAGSOPT3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.AgcOptions, 2, culture));
                _replaceList.Add("xAGSOPT4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.AgcOptions, 3, culture));
                _replaceList.Add("xSATAVG1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatAverage, 0, culture));
                _replaceList.Add("xSATAVG2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatAverage, 1, culture));
                _replaceList.Add("xSATAVG3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatAverage, 2, culture));
                _replaceList.Add("xSATAVG4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.AGC.SatAverage, 3, culture));

                // Receive start times A and B, four values each; the token names differ only in
                // the AB/BA letters, so edits here need care.
                _replaceList.Add("xRCVSTAB1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeA, 0, culture));
                _replaceList.Add("xRCVSTAB2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeA, 1, culture));
                _replaceList.Add("xRCVSTAB3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeA, 2, culture));
                _replaceList.Add("xRCVSTAB4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeA, 3, culture));
                _replaceList.Add("xRCVSTBA1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeB, 0, culture));
                _replaceList.Add("xRCVSTBA2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeB, 1, culture));
                _replaceList.Add("xRCVSTBA3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeB, 2, culture));
                _replaceList.Add("xRCVSTBA4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Receive.RcvStartTimeB, 3, culture));

                // Signal processing values: per-path offsets and SNR use four indexes, the
                // envelope limits, averaging points and correction factor read only index 0.
                _replaceList.Add("xDETPOFST1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.DetPointOfst, 0, culture));
                _replaceList.Add("xDETPOFST2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.DetPointOfst, 1, culture));
                _replaceList.Add("xDETPOFST3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.DetPointOfst, 2, culture));
                _replaceList.Add("xDETPOFST4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.DetPointOfst, 3, culture));
                _replaceList.Add("xENVSIGLOWx", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.EnvSigLowLimit, 0, culture));
                // Only index 0 of the high limit is exposed, although the token carries a 1
                // suffix.
                _replaceList.Add("xENVSIGHIGH1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.EnvSigHighLimit, 0, culture));
                _replaceList.Add("xENVSIGAVGx", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.EnvSigAvgPts, 0, culture));
                _replaceList.Add("xDETCORFACTORx", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.DetCorFactors, 0, culture));
                _replaceList.Add("xMINSNR1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.MinSNR, 0, culture));
                _replaceList.Add("xMINSNR2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.MinSNR, 1, culture));
                _replaceList.Add("xMINSNR3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.MinSNR, 2, culture));
                _replaceList.Add("xMINSNR4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.MinSNR, 3, culture));

                // Three twelve-value test arrays; tokens 1 to 12 map to indexes 0 to 11, and the
                // trailing 'x' keeps xTESTVALI1x distinct from xTESTVALI10x to xTESTVALI12x.
                _replaceList.Add("xTESTVALI1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 0, culture));
                _replaceList.Add("xTESTVALI2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 1, culture));
                _replaceList.Add("xTESTVALI3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 2, culture));
                _replaceList.Add("xTESTVALI4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 3, culture));
                _replaceList.Add("xTESTVALI5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 4, culture));
                _replaceList.Add("xTESTVALI6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 5, culture));
                _replaceList.Add("xTESTVALI7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 6, culture));
                _replaceList.Add("xTESTVALI8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 7, culture));
                _replaceList.Add("xTESTVALI9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 8, culture));
                _replaceList.Add("xTESTVALI10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 9, culture));
                _replaceList.Add("xTESTVALI11x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 10, culture));
                _replaceList.Add("xTESTVALI12x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValI, 11, culture));
                // Same twelve-slot layout for the second test array.
                _replaceList.Add("xTESTVALUI1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 0, culture));
                _replaceList.Add("xTESTVALUI2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 1, culture));
                _replaceList.Add("xTESTVALUI3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 2, culture));
                _replaceList.Add("xTESTVALUI4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 3, culture));
                _replaceList.Add("xTESTVALUI5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 4, culture));
                _replaceList.Add("xTESTVALUI6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 5, culture));
                _replaceList.Add("xTESTVALUI7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 6, culture));
                _replaceList.Add("xTESTVALUI8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 7, culture));
                _replaceList.Add("xTESTVALUI9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 8, culture));
                _replaceList.Add("xTESTVALUI10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 9, culture));
                _replaceList.Add("xTESTVALUI11x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 10, culture));
                _replaceList.Add("xTESTVALUI12x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValUI, 11, culture));
                // Same twelve-slot layout for the third test array.
                _replaceList.Add("xTESTVALD1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 0, culture));
                _replaceList.Add("xTESTVALD2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 1, culture));
                _replaceList.Add("xTESTVALD3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 2, culture));
                _replaceList.Add("xTESTVALD4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 3, culture));
                _replaceList.Add("xTESTVALD5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 4, culture));
                _replaceList.Add("xTESTVALD6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 5, culture));
                _replaceList.Add("xTESTVALD7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 6, culture));
                _replaceList.Add("xTESTVALD8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 7, culture));
                _replaceList.Add("xTESTVALD9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 8, culture));
                _replaceList.Add("xTESTVALD10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 9, culture));
                _replaceList.Add("xTESTVALD11x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 10, culture));
                _replaceList.Add("xTESTVALD12x", (model, culture) => TryGetParameterValue(model, ModbusGroups.SignalProc.TestValD, 11, culture));

                // Correction group: a single offset, then four velocity weights at indexes 0 to 3.
                _replaceList.Add("xVOGOFSTx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.VOGOffset, 0, culture));
                _replaceList.Add("xCOMPVWG1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.CompVelWeights, 0, culture));
                _replaceList.Add("xCOMPVWG2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.CompVelWeights, 1, culture));
                _replaceList.Add("xCOMPVWG3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.CompVelWeights, 2, culture));
                _replaceList.Add("xCOMPVWG4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.CompVelWeights, 3, culture));
                // Only correction token with a post-filter: the raw text is looked up in LinModes,
                // and an unknown value is printed unchanged; a missing parameter gives "" without
                // reaching the filter.
                _replaceList.Add("xLINMODEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinMode, 0, culture, postFilter: s => GetFromDictionary(s, LinModes)));
                // Printed raw, with no label mapping.
                _replaceList.Add("xREYMODEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyMode, 0, culture));
                // Each Reynolds constant set has three values, tokens 1 to 3 mapping to indexes 0
                // to 2.
                _replaceList.Add("xREYCONST11x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyConst1, 0, culture));
                _replaceList.Add("xREYCONST12x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyConst1, 1, culture));
                _replaceList.Add("xREYCONST13x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyConst1, 2, culture));
                _replaceList.Add("xREYCONST21x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyConst2, 0, culture));
                _replaceList.Add("xREYCONST22x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyConst2, 1, culture));
                _replaceList.Add("xREYCONST23x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyConst2, 2, culture));
                _replaceList.Add("xREYPOLYCF1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyPolyColeFact, 0, culture));
                _replaceList.Add("xREYPOLYCF2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyPolyColeFact, 1, culture));
                _replaceList.Add("xREYPOLYCF3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReyPolyColeFact, 2, culture));
                // Three Reynolds factors, indexes 0 to 2.
                _replaceList.Add("xREYFACTORS1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReynoldsFactor, 0, culture));
                _replaceList.Add("xREYFACTORS2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReynoldsFactor, 1, culture));
                _replaceList.Add("xREYFACTORS3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.ReynoldsFactor, 2, culture));
                _replaceList.Add("xMACHADJx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.MachAdjust, 0, culture));
                _replaceList.Add("xSUBSTMODEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.SubstMode, 0, culture));
                _replaceList.Add("xSUBSTVOGTx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.SubstVOGTrig, 0, culture));
                _replaceList.Add("xSUBSTVOSTx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.SubstVOSTrig, 0, culture));
                // Forward and reverse meter factors share one parameter: index 0 feeds the FWD
                // token and index 1 the REV token.
                _replaceList.Add("xMFACTORFWDx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.MeterFactor, 0, culture));
                _replaceList.Add("xMFACTORREVx", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.MeterFactor, 1, culture));

                // Ten forward linearization points, tokens 1 to 10 reading indexes 0 to 9.
                _replaceList.Add("xLINFWD1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 0, culture));
                _replaceList.Add("xLINFWD2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 1, culture));
                _replaceList.Add("xLINFWD3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 2, culture));
                _replaceList.Add("xLINFWD4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 3, culture));
                _replaceList.Add("xLINFWD5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 4, culture));
                _replaceList.Add("xLINFWD6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 5, culture));
                _replaceList.Add("xLINFWD7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 6, culture));
                _replaceList.Add("xLINFWD8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 7, culture));
                _replaceList.Add("xLINFWD9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 8, culture));
                _replaceList.Add("xLINFWD10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdQ_Rey, 9, culture));
                // Matching ten forward error values at the same indexes as the points above.
                _replaceList.Add("xLINFWDERR1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 0, culture));
                _replaceList.Add("xLINFWDERR2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 1, culture));
                _replaceList.Add("xLINFWDERR3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 2, culture));
                _replaceList.Add("xLINFWDERR4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 3, culture));
                _replaceList.Add("xLINFWDERR5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 4, culture));
                _replaceList.Add("xLINFWDERR6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 5, culture));
                _replaceList.Add("xLINFWDERR7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 6, culture));
                _replaceList.Add("xLINFWDERR8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 7, culture));
                _replaceList.Add("xLINFWDERR9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 8, culture));
                _replaceList.Add("xLINFWDERR10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinFwdErr, 9, culture));

                // Ten reverse linearization points, indexes 0 to 9.
                _replaceList.Add("xLINREV1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 0, culture));
                _replaceList.Add("xLINREV2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 1, culture));
                _replaceList.Add("xLINREV3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 2, culture));
                _replaceList.Add("xLINREV4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 3, culture));
                _replaceList.Add("xLINREV5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 4, culture));
                _replaceList.Add("xLINREV6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 5, culture));
                _replaceList.Add("xLINREV7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 6, culture));
                _replaceList.Add("xLINREV8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 7, culture));
                _replaceList.Add("xLINREV9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 8, culture));
                _replaceList.Add("xLINREV10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevQ_Rey, 9, culture));
                // Matching ten reverse error values.
                _replaceList.Add("xLINREVERR1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 0, culture));
                _replaceList.Add("xLINREVERR2x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 1, culture));
                _replaceList.Add("xLINREVERR3x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 2, culture));
                _replaceList.Add("xLINREVERR4x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 3, culture));
                _replaceList.Add("xLINREVERR5x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 4, culture));
                _replaceList.Add("xLINREVERR6x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 5, culture));
                _replaceList.Add("xLINREVERR7x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 6, culture));
                _replaceList.Add("xLINREVERR8x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 7, culture));
                _replaceList.Add("xLINREVERR9x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 8, culture));
                _replaceList.Add("xLINREVERR10x", (model, culture) => TryGetParameterValue(model, ModbusGroups.Correction.LinRevErr, 9, culture));

                // Mapped through CommModes; a missing parameter gives "" and an unlisted mode is
                // printed as read.
                _replaceList.Add("xCOMMMODEx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.Mode, 0, culture, defaultValue: "", postFilter: s => GetFromDictionary(s, CommModes)));
                // The filter appends two zero characters to the text, so a stored "96" prints as
                // "9600"; the C, M and D1 tokens read indexes 0, 1 and 2, and the same order is
                // used for parity, data bits and stop bits below.
                _replaceList.Add("xBAUDRATECx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusBaudRate, 0, culture, postFilter: s => s != null ? s + "00" : null));
                _replaceList.Add("xBAUDRATEMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusBaudRate, 1, culture, postFilter: s => s != null ? s + "00" : null));
                _replaceList.Add("xBAUDRATED1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusBaudRate, 2, culture, postFilter: s => s != null ? s + "00" : null));
                // Parity, data bits and stop bits are printed raw, one value per interface index 0
                // to 2.
                _replaceList.Add("xPARITYCx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusParity, 0, culture));
                _replaceList.Add("xPARITYMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusParity, 1, culture));
                _replaceList.Add("xPARITYD1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusParity, 2, culture));
                _replaceList.Add("xDATABITSCx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusDataBits, 0, culture));
                _replaceList.Add("xDATABITSMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusDataBits, 1, culture));
                _replaceList.Add("xDATABITSD1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusDataBits, 2, culture));
                _replaceList.Add("xSTOPBITSCx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusStopBits, 0, culture));
                _replaceList.Add("xSTOPBITSMx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusStopBits, 1, culture));
                _replaceList.Add("xSTOPBITSD1x", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusStopBits, 2, culture));

                // Address and register offset are single values at index 0.
                _replaceList.Add("xMBADDRx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusAddress, 0, culture));
                _replaceList.Add("xMBREGOFSTx", (model, culture) => TryGetParameterValue(model, ModbusGroups.CommInterface.ModbusRegOffst, 0, culture));

                // Unit labels come from the model's measurement system, not from a parameter, so
                // they are present even when no parameters were read; a label with non-ASCII
                // characters is escaped before insertion.
                _replaceList.Add("xMx", (model, culture) => EncodeNonAsciiCharacters(model.MesurementSystemType.ToFormatProvider(false).ConvertToMesurementUnit(PhysicalPropertyType.Length)));
                _replaceList.Add("xMSx", (model, culture) => EncodeNonAsciiCharacters(model.MesurementSystemType.ToFormatProvider(false).ConvertToMesurementUnit(PhysicalPropertyType.Velocity)));
                _replaceList.Add("xMSECx", (model, culture) => EncodeNonAsciiCharacters(model.MesurementSystemType.ToFormatProvider(false).ConvertToMesurementUnit(PhysicalPropertyType.MicroSeconds)));
                _replaceList.Add("xKGM3x", (model, culture) => EncodeNonAsciiCharacters(model.MesurementSystemType.ToFormatProvider(false).ConvertToMesurementUnit(PhysicalPropertyType.Density)));
                _replaceList.Add("xPASx", (model, culture) => EncodeNonAsciiCharacters(model.MesurementSystemType.ToFormatProvider(false).ConvertToMesurementUnit(PhysicalPropertyType.Viscosity)));

                // From here on every access returns the cached table.
                return _replaceList;
            }
        }

        /// <summary>
        /// Shared lookup for parameter tokens: finds the parameter by Modbus id, takes value
        /// valueNumber (0-based), formats it, then filters it. The default is returned unfiltered,
        /// so a post-filter never sees a missing value.
        /// </summary>
        private string TryGetParameterValue(MeterState model, int parameterModbusId, int valueNumber, CultureInfo culture, string format = null, string defaultValue = "", Func<string, string> postFilter = null)
        {
            // The null-conditional on the next line means a parameter absent from the model yields
            // a null value instead of an exception.
            var param = model.TryGetParameter(parameterModbusId);
            // Only a BasicMeterValue at that index is used; when the lookup gives null the result
            // falls through to defaultValue.
            var val = param?.TryGetValue<BasicMeterValue>(valueNumber);
            string valStr = null;

            if (val != null)
            {
                // No converter in this class passes format, so the culture-only overload is the
                // one used; the ReportsCulture fallback matters only if culture is null, which
                // BuildReport already prevents.
                valStr = format == null ? val.ToString(culture ?? Formatting.ReportsCulture) : val.ToString(format, culture ?? Formatting.ReportsCulture);
            }

            // The filter runs only on a real value string, which keeps null away from
            // GetFromDictionary, whose Dictionary.TryGetValue would throw ArgumentNullException
            // for a null key.
            if (valStr != null && postFilter != null)
                valStr = postFilter(valStr);

            // With defaults left as declared, a missing parameter becomes "" and so blanks the
            // token.
            return valStr ?? defaultValue;
        }

        public static string EncodeNonAsciiCharacters(string value)
        {
            StringBuilder sb = new StringBuilder();
            // Works per UTF-16 char, so a character outside the basic plane comes out as two
            // escapes, one for each surrogate.
            foreach (char c in value)
            {
                // Formatting as "x4" pads to four digits, which covers every char value up to
                // 0xffff.
                sb.Append(c < 128 ? c.ToString() : $"\\u{((int)c).ToString("x4")}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Text-key lookup used for the static label tables; their case-insensitive comparers let
        /// "0X0001" and "0x0001" match. When the key is absent, defaultValue wins if given,
        /// otherwise the key itself is echoed.
        /// </summary>
        private string GetFromDictionary(string key, Dictionary<string, string> dictionary, string defaultValue = null)
        {
            if (dictionary.TryGetValue(key, out var val))
                return val;
            else return defaultValue ?? key;
        }

        /// <summary>
        /// Integer-key lookup used for MeterTypes: parses the text first, so "2" finds entry 2. Any
        /// parse failure or missing entry falls through to defaultValue or, when that is null, to
        /// the original text.
        /// </summary>
        private string GetFromDictionary(string key, Dictionary<int, string> dictionary, string defaultValue = null)
        {
            try
            {
                // Int32Converter throws on text it cannot parse; the empty catch below turns that
                // into the fallback path.
                var c = new Int32Converter();
                var k = (int)c.ConvertFromString(key);

                // A parsed number absent from the dictionary also ends at the fallback: "7" with
                // no entry 7 returns "7".
                if (dictionary.TryGetValue(k, out var val))
                    return val;
            }
            catch { }

            // Reached after an exception or a missed lookup, so "abc" returns "abc" unless a
            // default is supplied.
            return defaultValue ?? key;
        }

        /// <summary>
        /// Produces the finished report text. The reader is read to its end but not closed here, so
        /// the caller keeps ownership of it; a null culture is replaced by
        /// Formatting.ReportsCulture before any converter runs.
        /// </summary>
        public string BuildReport(StreamReader reader, MeterState model, CultureInfo culture)
        {
            // The whole template is loaded into memory so each token can be replaced across the
            // full text in one pass per key.
            StringBuilder sb = new StringBuilder(reader.ReadToEnd());
            // Every converter is called once per report, whether or not its token occurs, and
            // replaces all occurrences; keys are applied one after another, so text inserted by an
            // earlier key is still searched by later keys.
            foreach (var kvp in ReplaceList)
                sb.Replace(kvp.Key, kvp.Value(model, culture ?? Formatting.ReportsCulture));
            // Tokens with no table entry are left in the output as written in the template.
            return sb.ToString();
        }
    }
}
