/*
 * Fills an RTF configuration-report template with a meter's identity, versions, checksums, units
 * and parameter values. BuildReport picks a template stream from the firmware major version and
 * the flow cell's path count. It then walks ReplaceList, a lazily built map from '#TOKEN#'
 * placeholders to functions that read current values from the MainDeviceViewModel given to the
 * constructor. Most parameter tokens go through TryGetParameterValue, which looks up a register id
 * and array index in the current device state and formats the number, with optional post-filters
 * that turn codes into labels. After substitution the app name and an embedded icon may be
 * swapped, leftover '#' characters are logged, and the finished RTF text is returned, or null on
 * any exception.
 */
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Contracts.Services;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CYRORIX.Models;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.MeterInformationViewModels;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.AGC;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.AnalogOut;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.Conversion;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.Correction;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.PTInput;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.Tracking;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups.Transmit;

namespace CYRORIX.Reports.Builders
{
    /// <summary>
    /// Holds no state beyond the view model and the cached token map, so one instance can build the
    /// report repeatedly; each build re-reads every value because the map stores functions, not
    /// results.
    /// </summary>
    public class TimConfigReportBuilder
    {
        /// <summary>
        /// Source of every value in the report: meter information, unit formatting, device state,
        /// flow-cell model and firmware major version are all read through it at build time. Set
        /// once by the constructor and never replaced.
        /// </summary>
        MainDeviceViewModel _main;

        /// <summary>
        /// Expression-bodied shortcut evaluated on each use, so it follows whatever
        /// MeterInformation currently holds rather than a snapshot taken at construction.
        /// </summary>
        SiteInformationViewModel SiteInformation => _main.MeterInformation.SiteInformation;

        /// <summary>
        /// Supplies meter type, meter units, serial numbers, custom id and the stored D0 meter
        /// factor for the identity tokens below.
        /// </summary>
        GeneralInformationViewModel GeneralInformation => _main.MeterInformation.GeneralInformation;

        /// <summary>
        /// Supplies firmware, parameter, FPGA and option-board versions, their checksums, and the
        /// two slot records used by the #SLOT...# tokens.
        /// </summary>
        VersionsAndChecksumsInformationViewModel VersionsAndChecksums => _main.MeterInformation.VersionsAndChecksums;

        /// <summary>
        /// Turns a physical property type or a parameter's unit type into the unit text printed
        /// next to values; every result is passed through EncodeNonAsciiCharacters before it
        /// reaches the RTF.
        /// </summary>
        IMesurementProvider FormatProvider => _main.UnitTypeFormatProvider;
        /// <summary>
        /// Backing field for ReplaceList; null until the first read, after which the same
        /// dictionary is reused for the life of the instance.
        /// </summary>
        Dictionary<string, Func<string>> _replaceList;

        /// <summary>
        /// Maps each placeholder, written as #NAME# in the template, to a function that produces
        /// its replacement text. Only the functions are stored, so values are fetched when
        /// BuildReport calls them and reflect the device state at that moment. Dictionary.Add
        /// throws on a repeated key, so adding a token that already exists makes the first access
        /// fail, and BuildReport then returns null.
        /// </summary>
        Dictionary<string, Func<string>> ReplaceList
        {
            get
            {
                // Later reads return the cached map as it is; the block below runs only on the
                // first access.
                if (_replaceList != null)
                    return _replaceList;

                _replaceList = new Dictionary<string, Func<string>>();

                _replaceList.Add("#VERSION#", () => VersionService.Default.GetAppVersion().ToString(3));
                // Date and time use the standard "d" (short date) and "T" (long time) patterns of
                // the current thread culture, not Formatting.ReportsCulture, so their layout
                // follows the machine's regional settings rather than the reports culture used for
                // numbers.
                _replaceList.Add("#DATE#", () => DateTime.Now.ToString("d"));
                _replaceList.Add("#TIME#", () => DateTime.Now.ToString("T"));
                // Site tokens copy the site fields unchanged; a null field reaches
                // StringBuilder.Replace as null, which removes the token and leaves empty text in
                // the report.
                _replaceList.Add("#SITENAME#", () => SiteInformation.SiteOrStationName);
                _replaceList.Add("#SITEMETERNAME#", () => SiteInformation.MeterName);
                _replaceList.Add("#SITEDESCRIPTION#", () => SiteInformation.Description);
                _replaceList.Add("#SITECOMPANY#", () => SiteInformation.Company);
                _replaceList.Add("#SITEADDRESS#", () => SiteInformation.Address);
                // Joins city and zip code with a comma after dropping null or empty parts: City
                // "A" and ZipCode "123" give "A,123", City "A" with an empty ZipCode gives just
                // "A", and both empty give an empty string.
                _replaceList.Add("#SITECITYANDZIP#", () => string.Join(",", new[] { SiteInformation.City, SiteInformation.ZipCode }.Where(x => !string.IsNullOrEmpty(x))));
                _replaceList.Add("#SITECOUNTRY#", () => SiteInformation.Country);
                // Identity tokens read values straight from the view models; if a sub-object in
                // the chain is null the call throws inside BuildReport's try block, so the whole
                // report comes back null.
                _replaceList.Add("#METERTYPE#", () => GeneralInformation.MeterType.SelectedValue);
                _replaceList.Add("#ExSERIAL#", () => GeneralInformation.ElectronicsSerialNumber.DisplayText);
                _replaceList.Add("#CUSTOMID#", () => GeneralInformation.CustomIdNumber.DisplayText);
                // Version tokens take the Value part of each version record, while the checksum
                // tokens further down take the Checksum part of the same records.
                _replaceList.Add("#FWVERSION#", () => VersionsAndChecksums.FirmwareVersion.Value.DisplayText);
                _replaceList.Add("#PRMVERSION#", () => VersionsAndChecksums.ParameterVersion.Value.DisplayText);
                // The three FPGA tokens use FullVersionName rather than a DisplayText, so their
                // text format comes from the FPGA version objects themselves.
                _replaceList.Add("#FPGAV#", () => VersionsAndChecksums.FpgaVersion.FullVersionName);
                _replaceList.Add("#FPGACNTL#", () => VersionsAndChecksums.FpgaVersionCntl.FullVersionName);
                _replaceList.Add("#FPGADAQ#", () => VersionsAndChecksums.FpgaVersionDaq.FullVersionName);
                _replaceList.Add("#OPTION1#", () => VersionsAndChecksums.OptionBoard1Version.Value.DisplayText);
                _replaceList.Add("#OPTION2#", () => VersionsAndChecksums.OptionBoard2Version.Value.DisplayText);
                _replaceList.Add("#METERUNITS#", () => GeneralInformation.MeterUnits.SelectedValue);
                _replaceList.Add("#MBSERIAL#", () => GeneralInformation.MeterbodySerialNumber.DisplayText);
                // #FACTORD0# prints the stored MeterFactorD0 value in the reports culture, whereas
                // #METERFACTORD0# and its siblings are computed from digital-output settings by
                // TryGetMeterFactor.
                _replaceList.Add("#FACTORD0#", () => GeneralInformation.MeterFactorD0.Value.ToString(Formatting.ReportsCulture));
                // Token suffixes D0, D2 and D3 map to digital-output indexes 0, 1 and 2, the same
                // pattern used by the #DOUT...0/2/3# tokens below.
                _replaceList.Add("#METERFACTORD0#", () => TryGetMeterFactor(0));
                _replaceList.Add("#METERFACTORD2#", () => TryGetMeterFactor(1));
                _replaceList.Add("#METERFACTORD3#", () => TryGetMeterFactor(2));

                //check sums
                _replaceList.Add("#FWCHECKSUM#", () => VersionsAndChecksums.FirmwareVersion.Checksum.DisplayText);
                _replaceList.Add("#PRMCHECKSUM#", () => VersionsAndChecksums.ParameterVersion.Checksum.DisplayText);
                _replaceList.Add("#OPT1CHECKSUM#", () => VersionsAndChecksums.OptionBoard1Version.Checksum.DisplayText);
                _replaceList.Add("#OPT2CHECKSUM#", () => VersionsAndChecksums.OptionBoard2Version.Checksum.DisplayText);


                // From here most tokens call TryGetParameterValue with a register id from
                // ModbusGroups and an array index; tokens numbered 1 to 4 read indexes 0 to 3 of a
                // four-element parameter, so #PATHLEN3# reads index 2. A missing parameter or
                // element yields null, so the token is removed from the report.
                _replaceList.Add("#FLOWCELL#", () => TryGetParameterValue(ModbusGroups.FlowCell.Type));
                _replaceList.Add("#INSIDEDMTR#", () => TryGetParameterValue(ModbusGroups.FlowCell.InsideDiameter));
                _replaceList.Add("#PATHLEN1#", () => TryGetParameterValue(ModbusGroups.FlowCell.PathLength, 0));
                _replaceList.Add("#PATHLEN2#", () => TryGetParameterValue(ModbusGroups.FlowCell.PathLength, 1));
                _replaceList.Add("#PATHLEN3#", () => TryGetParameterValue(ModbusGroups.FlowCell.PathLength, 2));
                _replaceList.Add("#PATHLEN4#", () => TryGetParameterValue(ModbusGroups.FlowCell.PathLength, 3));
                // Some entries cast the id to ushort and others pass it uncast; both reach the
                // same ushort-taking TryGetParameterValue and are looked up the same way.
                _replaceList.Add("#AXIALLEN1#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.AxialLength, 0));
                _replaceList.Add("#AXIALLEN2#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.AxialLength, 1));
                _replaceList.Add("#AXIALLEN3#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.AxialLength, 2));
                _replaceList.Add("#AXIALLEN4#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.AxialLength, 3));
                _replaceList.Add("#TW1#", () => TryGetParameterValue(ModbusGroups.FlowCell.Tw, 0));
                _replaceList.Add("#TW2#", () => TryGetParameterValue(ModbusGroups.FlowCell.Tw, 1));
                _replaceList.Add("#TW3#", () => TryGetParameterValue(ModbusGroups.FlowCell.Tw, 2));
                _replaceList.Add("#TW4#", () => TryGetParameterValue(ModbusGroups.FlowCell.Tw, 3));
                // Path types are printed as their numeric codes; unlike linearisation, total and
                // tracking modes there is no label table for them.
                _replaceList.Add("#PATHTYPE1#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.PathTypes, 0));
                _replaceList.Add("#PATHTYPE2#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.PathTypes, 1));
                _replaceList.Add("#PATHTYPE3#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.PathTypes, 2));
                _replaceList.Add("#PATHTYPE4#", () => TryGetParameterValue((ushort)ModbusGroups.FlowCell.PathTypes, 3));
                // Single-value tokens omit the index and so read element 0.
                _replaceList.Add("#VOGLOW#", () => TryGetParameterValue((ushort)ModbusGroups.Limits.VOGMin));
                _replaceList.Add("#VOGHIGH#", () => TryGetParameterValue((ushort)ModbusGroups.Limits.VOGMax));
                _replaceList.Add("#VOSLOW#", () => TryGetParameterValue((ushort)ModbusGroups.Limits.VOSMin));
                _replaceList.Add("#VOSHIGH#", () => TryGetParameterValue((ushort)ModbusGroups.Limits.VOSMax));
                _replaceList.Add("#ZEROCUT#", () => TryGetParameterValue((ushort)ModbusGroups.Limits.ZeroFlowCut));
                _replaceList.Add("#DENSITY#", () => TryGetParameterValue(ModbusGroups.Fluid.Density));
                _replaceList.Add("#VISCOSITY#", () => TryGetParameterValue(ModbusGroups.Fluid.ViscosityAbs));
                // Digital-output tokens ending in 0, 2 and 3 read indexes 0, 1 and 2; this group
                // has no token ending in 1.
                _replaceList.Add("#DOUTMODE0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Mode, 0));
                _replaceList.Add("#DOUTMODE2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Mode, 1));
                _replaceList.Add("#DOUTMODE3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Mode, 2));
                _replaceList.Add("#DOUTERRMODE0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.ErrorMode, 0));
                _replaceList.Add("#DOUTERRMODE2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.ErrorMode, 1));
                _replaceList.Add("#DOUTERRMODE3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.ErrorMode, 2));
                _replaceList.Add("#DOUTZERO0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Zero, 0));
                _replaceList.Add("#DOUTZERO2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Zero, 1));
                _replaceList.Add("#DOUTZERO3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Zero, 2));
                _replaceList.Add("#DOUTSPAN0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Span, 0));
                _replaceList.Add("#DOUTSPAN2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Span, 1));
                _replaceList.Add("#DOUTSPAN3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Span, 2));
                // MinHz, MaxHz and Span are printed raw here; MaxHz and Span at the same index
                // also feed the computed factor in TryGetMeterFactor.
                _replaceList.Add("#DOUTMINHZ0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.MinHz, 0));
                _replaceList.Add("#DOUTMINHZ2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.MinHz, 1));
                _replaceList.Add("#DOUTMINHZ3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.MinHz, 2));
                _replaceList.Add("#DOUTMAXHZ0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.MaxHz, 0));
                _replaceList.Add("#DOUTMAXHZ2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.MaxHz, 1));
                _replaceList.Add("#DOUTMAXHZ3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.MaxHz, 2));
                _replaceList.Add("#ERRORHZ0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.ErrorHz, 0));
                _replaceList.Add("#ERRORHZ2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.ErrorHz, 1));
                _replaceList.Add("#ERRORHZ3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.ErrorHz, 2));
                _replaceList.Add("#DOSOURCE0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Source, 0));
                _replaceList.Add("#DOSOURCE2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Source, 1));
                _replaceList.Add("#DOSOURCE3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.Source, 2));
                // Timer-event settings are single entries printed as plain numbers with up to six
                // decimals.
                _replaceList.Add("#SETUPTIME#", () => TryGetParameterValue((ushort)ModbusGroups.TimerEvent.SetupTime));
                _replaceList.Add("#REPTIME#", () => TryGetParameterValue((ushort)ModbusGroups.TimerEvent.RepTime));
                _replaceList.Add("#SLEEPTIME#", () => TryGetParameterValue((ushort)ModbusGroups.TimerEvent.SleepTime));
                _replaceList.Add("#NUMREPS#", () => TryGetParameterValue((ushort)ModbusGroups.TimerEvent.NumReps));
                _replaceList.Add("#SAMPLEPERIOD#", () => TryGetParameterValue((ushort)ModbusGroups.TimerEvent.SamplePeriod));
                _replaceList.Add("#CYCLEOPTIONSW#", () => TryGetParameterValue((ushort)ModbusGroups.TimerEvent.CycleOptionSw));
                // Transmit settings are four-element arrays, one element per token digit 1 to 4.
                _replaceList.Add("#TMTSTIME1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtStartTime, 0));
                _replaceList.Add("#TMTSTIME2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtStartTime, 1));
                _replaceList.Add("#TMTSTIME3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtStartTime, 2));
                _replaceList.Add("#TMTSTIME4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtStartTime, 3));
                _replaceList.Add("#CYCLCNT1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CycleCount, 0));
                _replaceList.Add("#CYCLCNT2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CycleCount, 1));
                _replaceList.Add("#CYCLCNT3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CycleCount, 2));
                _replaceList.Add("#CYCLCNT4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CycleCount, 3));
                _replaceList.Add("#CYCLCHIP1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CyclesChip, 0));
                _replaceList.Add("#CYCLCHIP2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CyclesChip, 1));
                _replaceList.Add("#CYCLCHIP3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CyclesChip, 2));
                _replaceList.Add("#CYCLCHIP4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CyclesChip, 3));
                _replaceList.Add("#TMTDB1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtDeadband, 0));
                _replaceList.Add("#TMTDB2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtDeadband, 1));
                _replaceList.Add("#TMTDB3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtDeadband, 2));
                _replaceList.Add("#TMTDB4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TmtDeadband, 3));
                _replaceList.Add("#TESTMOD1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TestMode, 0));
                _replaceList.Add("#TESTMOD2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TestMode, 1));
                _replaceList.Add("#TESTMOD3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TestMode, 2));
                _replaceList.Add("#TESTMOD4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.TestMode, 3));
                _replaceList.Add("#CODETYPE1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeType, 0));
                _replaceList.Add("#CODETYPE2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeType, 1));
                _replaceList.Add("#CODETYPE3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeType, 2));
                _replaceList.Add("#CODETYPE4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeType, 3));
                _replaceList.Add("#MASKSIZE1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskSize, 0));
                _replaceList.Add("#MASKSIZE2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskSize, 1));
                _replaceList.Add("#MASKSIZE3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskSize, 2));
                _replaceList.Add("#MASKSIZE4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskSize, 3));
                _replaceList.Add("#MASKNUM1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskNumber, 0));
                _replaceList.Add("#MASKNUM2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskNumber, 1));
                _replaceList.Add("#MASKNUM3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskNumber, 2));
                _replaceList.Add("#MASKNUM4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.MaskNumber, 3));
                _replaceList.Add("#SEEDNUM1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.SeedNumber, 0));
                _replaceList.Add("#SEEDNUM2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.SeedNumber, 1));
                _replaceList.Add("#SEEDNUM3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.SeedNumber, 2));
                _replaceList.Add("#SEEDNUM4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.SeedNumber, 3));
                _replaceList.Add("#SEED1#", () => TryGetParameterValue(ModbusGroups.Transmit.Seed, 0));
                _replaceList.Add("#SEED2#", () => TryGetParameterValue(ModbusGroups.Transmit.Seed, 1));
                _replaceList.Add("#SEED3#", () => TryGetParameterValue(ModbusGroups.Transmit.Seed, 2));
                _replaceList.Add("#SEED4#", () => TryGetParameterValue(ModbusGroups.Transmit.Seed, 3));
                _replaceList.Add("#CODEOPT1#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeOptions, 0));
                _replaceList.Add("#CODEOPT2#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeOptions, 1));
                _replaceList.Add("#CODEOPT3#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeOptions, 2));
                _replaceList.Add("#CODEOPT4#", () => TryGetParameterValue((ushort)ModbusGroups.Transmit.CodeOptions, 3));
                // AGC, receive, signal-processing and tracking groups follow the same four-index
                // layout as the transmit group.
                _replaceList.Add("#SATSPOINT1#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatSetPoint, 0));
                _replaceList.Add("#SATSPOINT2#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatSetPoint, 1));
                _replaceList.Add("#SATSPOINT3#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatSetPoint, 2));
                _replaceList.Add("#SATSPOINT4#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatSetPoint, 3));
                _replaceList.Add("#AGSOPT1#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.AgcOptions, 0));
                _replaceList.Add("#AGSOPT2#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.AgcOptions, 1));
                _replaceList.Add("#AGSOPT3#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.AgcOptions, 2));
                _replaceList.Add("#AGSOPT4#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.AgcOptions, 3));
                _replaceList.Add("#SATAVG1#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatAverage, 0));
                _replaceList.Add("#SATAVG2#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatAverage, 1));
                _replaceList.Add("#SATAVG3#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatAverage, 2));
                _replaceList.Add("#SATAVG4#", () => TryGetParameterValue((ushort)ModbusGroups.AGC.SatAverage, 3));
                // #RCVSTAB# reads RcvStartTimeA and #RCVSTBA# reads RcvStartTimeB; the two token
                // names differ only in letter order, so template placeholders must match them
                // exactly.
                _replaceList.Add("#RCVSTAB1#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeA, 0));
                _replaceList.Add("#RCVSTAB2#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeA, 1));
                _replaceList.Add("#RCVSTAB3#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeA, 2));
                _replaceList.Add("#RCVSTAB4#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeA, 3));
                _replaceList.Add("#RCVSTBA1#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeB, 0));
                _replaceList.Add("#RCVSTBA2#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeB, 1));
                _replaceList.Add("#RCVSTBA3#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeB, 2));
                _replaceList.Add("#RCVSTBA4#", () => TryGetParameterValue((ushort)ModbusGroups.Receive.RcvStartTimeB, 3));
                _replaceList.Add("#DETPOFST1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.DetPointOfst, 0));
                _replaceList.Add("#DETPOFST2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.DetPointOfst, 1));
                _replaceList.Add("#DETPOFST3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.DetPointOfst, 2));
                _replaceList.Add("#DETPOFST4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.DetPointOfst, 3));
                // These envelope and detection settings are single values; #ENVSIGHIGH1# carries a
                // digit but still reads index 0.
                _replaceList.Add("#ENVSIGLOW#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.EnvSigLowLimit));
                _replaceList.Add("#ENVSIGHIGH1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.EnvSigHighLimit));
                _replaceList.Add("#ENVSIGAVG#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.EnvSigAvgPts));
                _replaceList.Add("#DETCORFACTOR#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.DetCorFactors));
                _replaceList.Add("#MINSNR1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.MinSNR, 0));
                _replaceList.Add("#MINSNR2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.MinSNR, 1));
                _replaceList.Add("#MINSNR3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.MinSNR, 2));
                _replaceList.Add("#MINSNR4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.MinSNR, 3));
                // The three test-value groups each expose twelve tokens, 1 to 12 mapping to
                // indexes 0 to 11. The closing '#' on every token keeps #TESTVALI1# from matching
                // inside #TESTVALI10#, which plain string replacement would otherwise cut apart.
                _replaceList.Add("#TESTVALI1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 0));
                _replaceList.Add("#TESTVALI2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 1));
                _replaceList.Add("#TESTVALI3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 2));
                _replaceList.Add("#TESTVALI4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 3));
                _replaceList.Add("#TESTVALI5#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 4));
                _replaceList.Add("#TESTVALI6#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 5));
                _replaceList.Add("#TESTVALI7#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 6));
                _replaceList.Add("#TESTVALI8#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 7));
                _replaceList.Add("#TESTVALI9#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 8));
                _replaceList.Add("#TESTVALI10#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 9));
                _replaceList.Add("#TESTVALI11#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 10));
                _replaceList.Add("#TESTVALI12#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValI, 11));
                _replaceList.Add("#TESTVALUI1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 0));
                _replaceList.Add("#TESTVALUI2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 1));
                _replaceList.Add("#TESTVALUI3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 2));
                _replaceList.Add("#TESTVALUI4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 3));
                _replaceList.Add("#TESTVALUI5#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 4));
                _replaceList.Add("#TESTVALUI6#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 5));
                _replaceList.Add("#TESTVALUI7#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 6));
                _replaceList.Add("#TESTVALUI8#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 7));
                _replaceList.Add("#TESTVALUI9#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 8));
                _replaceList.Add("#TESTVALUI10#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 9));
                _replaceList.Add("#TESTVALUI11#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 10));
                _replaceList.Add("#TESTVALUI12#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValUI, 11));
                _replaceList.Add("#TESTVALD1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 0));
                _replaceList.Add("#TESTVALD2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 1));
                _replaceList.Add("#TESTVALD3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 2));
                _replaceList.Add("#TESTVALD4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 3));
                _replaceList.Add("#TESTVALD5#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 4));
                _replaceList.Add("#TESTVALD6#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 5));
                _replaceList.Add("#TESTVALD7#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 6));
                _replaceList.Add("#TESTVALD8#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 7));
                _replaceList.Add("#TESTVALD9#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 8));
                _replaceList.Add("#TESTVALD10#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 9));
                _replaceList.Add("#TESTVALD11#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 10));
                _replaceList.Add("#TESTVALD12#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.TestValD, 11));
                _replaceList.Add("#VOGOFST#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.VOGOffset));
                // Composite velocity weights use four indexes like the per-path groups.
                _replaceList.Add("#COMPVWG1#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.CompVelWeights, 0));
                _replaceList.Add("#COMPVWG2#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.CompVelWeights, 1));
                _replaceList.Add("#COMPVWG3#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.CompVelWeights, 2));
                _replaceList.Add("#COMPVWG4#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.CompVelWeights, 3));
                // Linearisation mode is post-filtered into a label: the formatted number goes
                // through GetInt32 and linModes, so "2" prints as "Reynolds". A parsed code with
                // no entry, such as "7", is printed as the number itself, while text GetInt32
                // cannot parse becomes 0 and therefore prints as "Off".
                _replaceList.Add("#LINMODE#", () => TryGetParameterValue(ModbusGroups.Correction.LinMode, 0, null, s => linModes.TryGetValue(GetInt32(s), out string v) ? v : s));
                // Total mode is read from the Totals group but filtered the same way through
                // totalizerModes: 0 gives "Mode 1", 1 gives "Mode 2", other parsed codes stay
                // numeric.
                _replaceList.Add("#TOTALMODE#", () => TryGetParameterValue((ushort)ModbusGroups.Totals.TotalMode, 0, null, s => totalizerModes.TryGetValue(GetInt32(s), out string v) ? v : s));
                _replaceList.Add("#REYMODE#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReyMode));
                // Reynolds constants are three-element arrays: suffixes 11 to 13 read ReyConst1
                // indexes 0 to 2 and 21 to 23 read ReyConst2 indexes 0 to 2; the first digit picks
                // the array, the second the element.
                _replaceList.Add("#REYCONST11#", () => TryGetParameterValue(ModbusGroups.Correction.ReyConst1, 0));
                _replaceList.Add("#REYCONST12#", () => TryGetParameterValue(ModbusGroups.Correction.ReyConst1, 1));
                _replaceList.Add("#REYCONST13#", () => TryGetParameterValue(ModbusGroups.Correction.ReyConst1, 2));
                _replaceList.Add("#REYCONST21#", () => TryGetParameterValue(ModbusGroups.Correction.ReyConst2, 0));
                _replaceList.Add("#REYCONST22#", () => TryGetParameterValue(ModbusGroups.Correction.ReyConst2, 1));
                _replaceList.Add("#REYCONST23#", () => TryGetParameterValue(ModbusGroups.Correction.ReyConst2, 2));
                _replaceList.Add("#REYPOLYCF1#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReyPolyColeFact, 0));
                _replaceList.Add("#REYPOLYCF2#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReyPolyColeFact, 1));
                _replaceList.Add("#REYPOLYCF3#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReyPolyColeFact, 2));
                _replaceList.Add("#REYFACTORS1#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReynoldsFactor, 0));
                _replaceList.Add("#REYFACTORS2#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReynoldsFactor, 1));
                _replaceList.Add("#REYFACTORS3#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.ReynoldsFactor, 2));
                // Mach adjustment and substitution settings are single values at index 0.
                _replaceList.Add("#MACHADJ#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.MachAdjust));
                _replaceList.Add("#SUBSTMODE#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.SubstMode));
                _replaceList.Add("#SUBSTVOGT#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.SubstVOGTrig));
                _replaceList.Add("#SUBSTVOST#", () => TryGetParameterValue((ushort)ModbusGroups.Correction.SubstVOSTrig));
                // Calibration mode has five entries, read from indexes 0 to 4.
                _replaceList.Add("#CALMOD1#", () => TryGetParameterValue(ModbusGroups.Correction.CalibrationMode, 0));
                _replaceList.Add("#CALMOD2#", () => TryGetParameterValue(ModbusGroups.Correction.CalibrationMode, 1));
                _replaceList.Add("#CALMOD3#", () => TryGetParameterValue(ModbusGroups.Correction.CalibrationMode, 2));
                _replaceList.Add("#CALMOD4#", () => TryGetParameterValue(ModbusGroups.Correction.CalibrationMode, 3));
                _replaceList.Add("#CALMOD5#", () => TryGetParameterValue(ModbusGroups.Correction.CalibrationMode, 4));
                // Meter factor index 0 feeds the forward token and index 1 the reverse token.
                _replaceList.Add("#MFACTORFWD#", () => TryGetParameterValue(ModbusGroups.Correction.MeterFactor, 0));
                _replaceList.Add("#MFACTORREV#", () => TryGetParameterValue(ModbusGroups.Correction.MeterFactor, 1));
                // The linearisation tables have ten points per direction; #LINFWDn# and
                // #LINFWDERRn# with the same n read the same index, so each table point lines up
                // with its error in the template.
                _replaceList.Add("#LINFWD1#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 0));
                _replaceList.Add("#LINFWD2#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 1));
                _replaceList.Add("#LINFWD3#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 2));
                _replaceList.Add("#LINFWD4#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 3));
                _replaceList.Add("#LINFWD5#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 4));
                _replaceList.Add("#LINFWD6#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 5));
                _replaceList.Add("#LINFWD7#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 6));
                _replaceList.Add("#LINFWD8#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 7));
                _replaceList.Add("#LINFWD9#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 8));
                _replaceList.Add("#LINFWD10#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdQ_Rey, 9));
                _replaceList.Add("#LINFWDERR1#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 0));
                _replaceList.Add("#LINFWDERR2#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 1));
                _replaceList.Add("#LINFWDERR3#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 2));
                _replaceList.Add("#LINFWDERR4#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 3));
                _replaceList.Add("#LINFWDERR5#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 4));
                _replaceList.Add("#LINFWDERR6#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 5));
                _replaceList.Add("#LINFWDERR7#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 6));
                _replaceList.Add("#LINFWDERR8#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 7));
                _replaceList.Add("#LINFWDERR9#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 8));
                _replaceList.Add("#LINFWDERR10#", () => TryGetParameterValue(ModbusGroups.Correction.LinFwdErr, 9));
                // Reverse tables mirror the forward ones, ten entries each, with the same index
                // pairing between point and error.
                _replaceList.Add("#LINREV1#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 0));
                _replaceList.Add("#LINREV2#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 1));
                _replaceList.Add("#LINREV3#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 2));
                _replaceList.Add("#LINREV4#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 3));
                _replaceList.Add("#LINREV5#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 4));
                _replaceList.Add("#LINREV6#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 5));
                _replaceList.Add("#LINREV7#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 6));
                _replaceList.Add("#LINREV8#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 7));
                _replaceList.Add("#LINREV9#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 8));
                _replaceList.Add("#LINREV10#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevQ_Rey, 9));
                _replaceList.Add("#LINREVERR1#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 0));
                _replaceList.Add("#LINREVERR2#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 1));
                _replaceList.Add("#LINREVERR3#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 2));
                _replaceList.Add("#LINREVERR4#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 3));
                _replaceList.Add("#LINREVERR5#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 4));
                _replaceList.Add("#LINREVERR6#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 5));
                _replaceList.Add("#LINREVERR7#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 6));
                _replaceList.Add("#LINREVERR8#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 7));
                _replaceList.Add("#LINREVERR9#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 8));
                _replaceList.Add("#LINREVERR10#", () => TryGetParameterValue(ModbusGroups.Correction.LinRevErr, 9));
                // Communication mode codes for three ports are turned into names by
                // GetCommModeFromIndex, whose table depends on the flow cell and firmware version.
                _replaceList.Add("#COMMMODE#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.Mode, 0, null, GetCommModeFromIndex));
                _replaceList.Add("#COMMMODE2#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.Mode, 1, null, GetCommModeFromIndex));
                _replaceList.Add("#COMMMODE3#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.Mode, 2, null, GetCommModeFromIndex));
                // The baud rate is scaled by 100 as text by appending two zeros to the formatted
                // number: "96" becomes "9600" and "1152" becomes "115200". A missing value stays
                // null, so the token is removed instead of printing "00".
                _replaceList.Add("#BAUDRATEC#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusBaudRate, 0, null, s => s != null ? s + "00" : null));
                _replaceList.Add("#BAUDRATEM#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusBaudRate, 1, null, s => s != null ? s + "00" : null));
                _replaceList.Add("#BAUDRATED1#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusBaudRate, 2, null, s => s != null ? s + "00" : null));
                // Suffixes C, M and D1 on the serial-port tokens select indexes 0, 1 and 2 of each
                // setting.
                _replaceList.Add("#PARITYC#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusParity, 0));
                _replaceList.Add("#PARITYM#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusParity, 1));
                _replaceList.Add("#PARITYD1#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusParity, 2));
                _replaceList.Add("#DATABITSC#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusDataBits, 0));
                _replaceList.Add("#DATABITSM#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusDataBits, 1));
                _replaceList.Add("#DATABITSD1#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusDataBits, 2));
                _replaceList.Add("#STOPBITSC#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusStopBits, 0));
                _replaceList.Add("#STOPBITSM#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusStopBits, 1));
                _replaceList.Add("#STOPBITSD1#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusStopBits, 2));
                _replaceList.Add("#MBADDR#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusAddress, 0));
                _replaceList.Add("#MBADDR2#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusAddress, 1));
                _replaceList.Add("#MBADDR3#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusAddress, 2));
                // Register offset has a single token, at index 0.
                _replaceList.Add("#MBREGOFST#", () => TryGetParameterValue((ushort)ModbusGroups.CommInterface.ModbusRegOffst, 0));

                // Fixed unit tokens ask the format provider for the unit of a physical property
                // type and escape any non-ASCII character for RTF, so the template's unit labels
                // follow the user's unit settings.
                _replaceList.Add("#M#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.Length)));
                _replaceList.Add("#MS#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.Velocity)));
                _replaceList.Add("#MSEC#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.MicroSeconds).Replace("µ", "\\'b5"))); //encode "µ"
                _replaceList.Add("#KGM3#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.Density)));
                _replaceList.Add("#PAS#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.Viscosity)));
                _replaceList.Add("#MFUNIT#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.MassFlow)));

                // Slot tokens read id, firmware version and checksum display texts from the two
                // slot records; a null slot throws and makes BuildReport return null like any
                // other exception.
                _replaceList.Add("#SLOT1ID#", () => VersionsAndChecksums.Slot1.Id.DisplayText);
                _replaceList.Add("#SLOT1FWVER#", () => VersionsAndChecksums.Slot1.FwVersion.DisplayText);
                _replaceList.Add("#SLOT1CRC#", () => VersionsAndChecksums.Slot1.Checksum.DisplayText);

                _replaceList.Add("#SLOT2ID#", () => VersionsAndChecksums.Slot2.Id.DisplayText);
                _replaceList.Add("#SLOT2FWVER#", () => VersionsAndChecksums.Slot2.FwVersion.DisplayText);
                _replaceList.Add("#SLOT2CRC#", () => VersionsAndChecksums.Slot2.Checksum.DisplayText);

                // Digital-output source index and all analog-output tokens use the 0/2/3 suffix
                // for indexes 0, 1 and 2.
                _replaceList.Add("#DOSOURCEIDX0#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.SourceIndex, 0));
                _replaceList.Add("#DOSOURCEIDX2#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.SourceIndex, 1));
                _replaceList.Add("#DOSOURCEIDX3#", () => TryGetParameterValue((ushort)ModbusGroups.DigitalOut.SourceIndex, 2));
                // Analog-output zero and span are read from the Zero_Source and Span_Source
                // registers; the #AOZEROUNIT# and #AOSPANUNIT# tokens further down take their
                // units from those same registers.
                _replaceList.Add("#AOMODE0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Mode, 0));
                _replaceList.Add("#AOMODE2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Mode, 1));
                _replaceList.Add("#AOMODE3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Mode, 2));
                _replaceList.Add("#AOERRMODE0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.ErrorMode, 0));
                _replaceList.Add("#AOERRMODE2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.ErrorMode, 1));
                _replaceList.Add("#AOERRMODE3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.ErrorMode, 2));
                _replaceList.Add("#AOZERO0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Zero_Source, 0));
                _replaceList.Add("#AOZERO2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Zero_Source, 1));
                _replaceList.Add("#AOZERO3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Zero_Source, 2));
                _replaceList.Add("#AOSPAN0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Span_Source, 0));
                _replaceList.Add("#AOSPAN2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Span_Source, 1));
                _replaceList.Add("#AOSPAN3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Span_Source, 2));
                _replaceList.Add("#AOMIN0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Min_out, 0));
                _replaceList.Add("#AOMIN2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Min_out, 1));
                _replaceList.Add("#AOMIN3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Min_out, 2));
                _replaceList.Add("#AOMAX0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Max_out, 0));
                _replaceList.Add("#AOMAX2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Max_out, 1));
                _replaceList.Add("#AOMAX3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Max_out, 2));
                _replaceList.Add("#AOERROR0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.ErrorValue, 0));
                _replaceList.Add("#AOERROR2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.ErrorValue, 1));
                _replaceList.Add("#AOERROR3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.ErrorValue, 2));
                _replaceList.Add("#AOSOURCE0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Source, 0));
                _replaceList.Add("#AOSOURCE2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Source, 1));
                _replaceList.Add("#AOSOURCE3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.Source, 2));
                _replaceList.Add("#AOSOURCEIDX0#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.SourceIndex, 0));
                _replaceList.Add("#AOSOURCEIDX2#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.SourceIndex, 1));
                _replaceList.Add("#AOSOURCEIDX3#", () => TryGetParameterValue((ushort)ModbusGroups.AnalogOut.SourceIndex, 2));

                // Conversion settings are single values at index 0; each FWD/REV pair reads two
                // separate registers, not two indexes of one register.
                _replaceList.Add("#PTZMODE#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.PTZMode));
                _replaceList.Add("#PTZERRMODE#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.PTZErrorMode));
                _replaceList.Add("#VCBT#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.Tb));
                _replaceList.Add("#VCBP#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.Pb));
                _replaceList.Add("#VCBC#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.Zb));
                _replaceList.Add("#VCTERR#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.T_errorval));
                _replaceList.Add("#VCPERR#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.P_errorval));
                _replaceList.Add("#VCMETHOD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.Method));
                _replaceList.Add("#SGFWD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.SG_FWD));
                _replaceList.Add("#SGREV#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.SG_REV));
                _replaceList.Add("#GHFWD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.GHV_FWD));
                _replaceList.Add("#GHREV#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.GHV_REV));
                _replaceList.Add("#CO2FWD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.CO2_FWD));
                _replaceList.Add("#CO2REV#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.CO2_REV));
                _replaceList.Add("#N2FWD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.N2_FWD));
                _replaceList.Add("#N2REV#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.N2_REV));
                _replaceList.Add("#C1FWD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.C1_FWD));
                _replaceList.Add("#C1REV#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.C1_REV));
                _replaceList.Add("#H2FWD#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.H2_FWD));
                _replaceList.Add("#H2REV#", () => TryGetParameterValue((ushort)ModbusGroups.Conversion.H2_REV));
                // Temperature and pressure input settings are likewise single values at index 0.
                _replaceList.Add("#TMPTYPE#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.T_sensor));
                _replaceList.Add("#TMPKR#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Kr));
                _replaceList.Add("#TMPVOSR#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Vosr));
                _replaceList.Add("#TMPTOS#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Tos));
                _replaceList.Add("#TMPTUOS#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Tuos));
                _replaceList.Add("#TMPTUK#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Tuk));
                _replaceList.Add("#TMPMIN#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Tmin));
                _replaceList.Add("#TMPMAX#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Tmax));
                _replaceList.Add("#PRESSTYPE#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.P_sensor));
                _replaceList.Add("#PRESSMVV#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.mVV));
                _replaceList.Add("#PRESSPFS#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Pfs));
                _replaceList.Add("#PRESSVOSP#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Vosp));
                _replaceList.Add("#PRESSKPV#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Kpv));
                _replaceList.Add("#PRESSKPP#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Kpp));
                _replaceList.Add("#PRESSPOS#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Pos));
                _replaceList.Add("#PRESSPUOS#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Puos));
                _replaceList.Add("#PRESSPUK#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Puk));
                _replaceList.Add("#PRESSMIN#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Pmin));
                _replaceList.Add("#PRESSMAX#", () => TryGetParameterValue((ushort)ModbusGroups.PTInput.Pmax));

                // Unit tokens take the unit from the register's own UnitType via
                // TryGetParameterUnit, so they show what that register is measured in; a missing
                // register yields an empty string.
                _replaceList.Add("#DOZEROUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.DigitalOut.Zero));
                _replaceList.Add("#DOSPANUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.DigitalOut.Span));
                _replaceList.Add("#AOZEROUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.AnalogOut.Zero_Source));
                _replaceList.Add("#AOSPANUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.AnalogOut.Span_Source));
                _replaceList.Add("#TMPTOSUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.PTInput.Tos));
                _replaceList.Add("#TMPTUOSUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.PTInput.Tuos));
                _replaceList.Add("#PRESSPFSUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.PTInput.Pfs));
                _replaceList.Add("#PRESSPOSUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.PTInput.Pos));
                _replaceList.Add("#PRESSPUOSUNIT#", () => TryGetParameterUnit((ushort)ModbusGroups.PTInput.Puos));
                // General temperature and pressure units come from the physical property type
                // instead of from a specific register.
                _replaceList.Add("#TMPUNIT#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.Temperature)));
                _replaceList.Add("#PRESSUNIT#", () => EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(PhysicalPropertyType.Pressure)));

                // Tracking mode maps 0 to "Off" and 5 to "Automatic"; any other parsed code prints
                // as the number, while unparsable text prints as "Off" because GetInt32 falls back
                // to 0.
                _replaceList.Add("#TRANSRESMODE#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.Mode, 0, null, s => trackingModess.TryGetValue(GetInt32(s), out string v) ? v : s));
                _replaceList.Add("#RCVSTMINAB1#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinAB, 0));
                _replaceList.Add("#RCVSTMINAB2#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinAB, 1));
                _replaceList.Add("#RCVSTMINAB3#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinAB, 2));
                _replaceList.Add("#RCVSTMINAB4#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinAB, 3));
                _replaceList.Add("#RCVSTMAXAB1#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxAB, 0));
                _replaceList.Add("#RCVSTMAXAB2#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxAB, 1));
                _replaceList.Add("#RCVSTMAXAB3#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxAB, 2));
                _replaceList.Add("#RCVSTMAXAB4#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxAB, 3));
                _replaceList.Add("#RCVSTMINBA1#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinBA, 0));
                _replaceList.Add("#RCVSTMINBA2#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinBA, 1));
                _replaceList.Add("#RCVSTMINBA3#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinBA, 2));
                _replaceList.Add("#RCVSTMINBA4#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMinBA, 3));
                _replaceList.Add("#RCVSTMAXBA1#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxBA, 0));
                _replaceList.Add("#RCVSTMAXBA2#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxBA, 1));
                _replaceList.Add("#RCVSTMAXBA3#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxBA, 2));
                _replaceList.Add("#RCVSTMAXBA4#", () => TryGetParameterValue((ushort)ModbusGroups.Tracking.RcvStMaxBA, 3));
                // The mask vector is printed as hex by TryGetParameterValueHex and shows "N/A"
                // instead of vanishing when it is missing or NaN.
                _replaceList.Add("#MASKVECTOR#", () => TryGetParameterValueHex(ModbusGroups.Transmit.MaskVector));
                // Delta-T offset holds four per-path values, indexes 0 to 3.
                _replaceList.Add("#DELTAOFST1#", () => TryGetParameterValue(ModbusGroups.SignalProc.DeltaTOffset, 0));
                _replaceList.Add("#DELTAOFST2#", () => TryGetParameterValue(ModbusGroups.SignalProc.DeltaTOffset, 1));
                _replaceList.Add("#DELTAOFST3#", () => TryGetParameterValue(ModbusGroups.SignalProc.DeltaTOffset, 2));
                _replaceList.Add("#DELTAOFST4#", () => TryGetParameterValue(ModbusGroups.SignalProc.DeltaTOffset, 3));
                // Zoom start tokens read separate AB and BA registers, four paths each.
                _replaceList.Add("#ZOOMSTRTAB1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartAB, 0));
                _replaceList.Add("#ZOOMSTRTAB2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartAB, 1));
                _replaceList.Add("#ZOOMSTRTAB3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartAB, 2));
                _replaceList.Add("#ZOOMSTRTAB4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartAB, 3));
                _replaceList.Add("#ZOOMSTRTBA1#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartBA, 0));
                _replaceList.Add("#ZOOMSTRTBA2#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartBA, 1));
                _replaceList.Add("#ZOOMSTRTBA3#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartBA, 2));
                _replaceList.Add("#ZOOMSTRTBA4#", () => TryGetParameterValue((ushort)ModbusGroups.SignalProc.ZoomStartBA, 3));

                // Returns the completed map, now cached in _replaceList for later reads.
                return _replaceList;
            }
        }

        /// <summary>
        /// Code-to-label tables used by the post-filters in ReplaceList. They are static, shared by
        /// all instances, and only read in this class.
        /// </summary>
        static Dictionary<int, string> linModes = new Dictionary<int, string> { { 0, "Off" }, { 1, "Volumetric" }, { 2, "Reynolds" } };
        static Dictionary<int, string> totalizerModes = new Dictionary<int, string> { { 0, "Mode 1" }, { 1, "Mode 2" } };
        /// <summary>
        /// Only codes 0 and 5 have labels, so every other tracking code appears in the report as
        /// its number.
        /// </summary>
        static Dictionary<int, string> trackingModess = new Dictionary<int, string> { { 0, "Off" }, { 5, "Automatic" } };

        static string EncodeNonAsciiCharacters(string value)
        {
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                // The test runs per UTF-16 code unit, so a character outside the basic plane is
                // written as two escapes, one for each surrogate.
                if (c > 127)
                {
                    // This character is too big for ASCII
                    sb.Append("\\u" + Convert.ToUInt32(c) + "?");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }



        /// <summary>
        /// Turns a communication-mode code, already formatted as text, into its name. An LPM flow
        /// cell (as IsLpm reports) or major version 2 uses ReportUimModes, version 3 or later uses
        /// UimModes3, and anything else has no table. If the text is not an integer, no table
        /// applies or the code is not in the table, the input text is returned unchanged, so a null
        /// input stays null.
        /// </summary>
        private string GetCommModeFromIndex(string index)
        {
            // IsLpm is checked before the version, so an LPM flow cell uses ReportUimModes even on
            // firmware 3 or later.
            var lpm = _main.Model.Flowcell.IsLpm();
            if (int.TryParse(index, out int ind))
            {
                // Stays null for major versions below 2 on non-LPM flow cells, which makes the
                // method return the raw code.
                DeviceRegisterEnum modes = null;
                if (lpm)
                {
                    modes = CommInterfaceConstants.ReportUimModes;
                }
                else if (_main.MajorVersion >= 3)
                {
                    modes = CommInterfaceConstants.UimModes3;
                }
                else if (_main.MajorVersion == 2)
                {
                    modes = CommInterfaceConstants.ReportUimModes;
                }
                // The table is probed with TryGetValue, so a code missing from the chosen table
                // falls through to the raw text instead of throwing.
                if (modes != null && modes.TryGetValue(ind, out var val))
                {
                    return val;
                }
            }
            return index;
        }

        /// <summary>
        /// Stores the view model only; nothing is read until BuildReport runs, so meter data may
        /// change freely between construction and building.
        /// </summary>
        public TimConfigReportBuilder(MainDeviceViewModel main)
        {
            _main = main;
        }

        /// <summary>
        /// Reads element index of register type from the current device state as a
        /// NumericMeterValue and formats it with up to six decimals and no trailing zeros in the
        /// reports culture: 12.5 gives "12.5", 3.0 gives "3", 0.1234567 gives "0.123457". A null
        /// from TryGetParameter or TryGetValue turns the result into defaultValue.
        /// </summary>
        private string TryGetParameterValue(ushort type, int index = 0, string defaultValue = null, Func<string, string> postFilter = null)
        {
            var value = _main.State.Current.TryGetParameter(type)?.TryGetValue<NumericMeterValue>(index)?.Numeric.ToString("0.######", Formatting.ReportsCulture) ?? defaultValue;
            // The filter runs after the default is applied, so with the default null it receives
            // null for missing values; the baud-rate filter checks for that, and the mode filters
            // pass it on to GetInt32 or GetCommModeFromIndex.
            return postFilter != null ? postFilter(value) : value;
        }

        /// <summary>
        /// Same lookup as TryGetParameterValue, but the number is truncated to a long and printed
        /// as upper-case hex with a 0x prefix, so 255.7 gives "0xFF". A missing element or NaN
        /// returns "N/A" directly, without calling postFilter.
        /// </summary>
        private string TryGetParameterValueHex(ushort type, int index = 0, string defaultValue = null, Func<string, string> postFilter = null)
        {
            var value = _main.State.Current.TryGetParameter(type)?.TryGetValue<NumericMeterValue>(index);
            if (value is null || double.IsNaN(value.Numeric))
                return "N/A";

            var hex = ((long)value.Numeric).ToString("X", Formatting.ReportsCulture);
            var val = "0x" + hex;
            return postFilter != null ? postFilter(val) : val;
        }

        /// <summary>
        /// Computes a digital-output factor from the same index of MaxHz and Span: MaxHz × 3600 ÷
        /// Span, printed with up to four decimals in the reports culture. For MaxHz 1000 and Span
        /// 500 this gives 1000 × 3600 / 500 = 7200. If either value is missing or NaN the result is
        /// "N/A".
        /// </summary>
        private string TryGetMeterFactor(int index)
        {
            var maxHz = _main.State.Current.TryGetParameter(ModbusGroups.DigitalOut.MaxHz)?.TryGetValue<NumericMeterValue>(index);
            var span = _main.State.Current.TryGetParameter(ModbusGroups.DigitalOut.Span)?.TryGetValue<NumericMeterValue>(index);
            if (maxHz is null || double.IsNaN(maxHz.Numeric))
                return "N/A";
            if (span is null || double.IsNaN(span.Numeric))
                return "N/A";

            return (maxHz.Numeric * 3600.0 / span.Numeric).ToString("0.####", Formatting.ReportsCulture); ;
        }

        /// <summary>
        /// Returns the unit text of a register's own UnitType, escaped for RTF, or an empty string
        /// when the register is absent so the token simply disappears.
        /// </summary>
        private string TryGetParameterUnit(ushort type)
        {
            var parameter = _main.State.Current.TryGetParameter(type);
            if (parameter == null)
            {
                return "";
            }
            else
            {
                return EncodeNonAsciiCharacters(FormatProvider.ConvertToMesurementUnit(parameter.UnitType));
            }
        }

        /// <summary>
        /// Produces the filled RTF document as a string, or null if anything throws, such as a
        /// missing template, a failed view-model read or a duplicate token in ReplaceList. Steps
        /// run in a fixed order: load template, replace tokens, replace the app name, swap the
        /// icon, then warn about leftover '#'. Failures are only written to the console, so callers
        /// must check for null.
        /// </summary>
        public string BuildReport()
        {
            // Declared outside the try so the finally block can dispose it whether or not the
            // reader was ever created.
            Stream stream = null;
            try
            {
                // Firmware major version is collapsed to a template family: 3 or more gives "3",
                // exactly 2 gives "2", anything lower gives "1".
                var vers = _main.MajorVersion >= 3 ? "3" : (_main.MajorVersion == 2? "2" : "1");
                // The file name combines that family with the flow cell's path count, so family 3
                // with a path count of 4 gives TimConfigReportTemplate3.4.rtf.
                var reportName = $"TimConfigReportTemplate{vers}.{_main.Model.Flowcell.ToPathCount()}.rtf";
                stream = SimpleIoc.Default.GetInstance<IApplicationResourceService>().GetReportStream(reportName);
                //fall back to the default template
                if (stream == null)
                {
                    // When the specific template is not available the family-1, four-path template
                    // is used instead; if that also comes back null, the StreamReader constructor
                    // throws and the method returns null.
                    stream = SimpleIoc.Default.GetInstance<IApplicationResourceService>().GetReportStream("TimConfigReportTemplate1.4.rtf");
                }
                // Disposing the reader also disposes the stream; the finally block disposes it
                // again, which the IDisposable contract permits.
                using (var reader = new StreamReader(stream))
                {
                    // The whole template is read into memory and edited in place in one
                    // StringBuilder.
                    var rtfBuilder = new StringBuilder(reader.ReadToEnd());

                    // Replace the template text with the real
                    // values.

                    foreach (var item in ReplaceList)
                    {
                        // Each function is called here, so every value is read at build time.
                        // StringBuilder.Replace removes every occurrence of the key when the value
                        // is null, so missing parameters leave blank cells rather than raw tokens.
                        rtfBuilder.Replace(item.Key, item.Value());
                    }
                    // The app-name swap runs after token replacement, so it applies to that fixed
                    // product name both in the template text and in any replaced value that
                    // contains it.
                    if (Config.Singlton.AppName != null)
                    {
                        rtfBuilder.Replace("Selrevo Instrument Manager", Config.Singlton.AppName);
                    }
                    var ready = rtfBuilder.ToString();
                    // The icon is swapped last, on the finished text, so the inserted icon data is
                    // never scanned for tokens or the app name.
                    ready = ReplaceIcon(ready);
                    // Any '#' left after all replacements is reported as a possible token the map
                    // did not cover; values that themselves contain '#' trigger the same message.
                    // It is only a console message and the report is still returned.
                    var unchanged = ready.IndexOf('#');
                    if (unchanged >= 0)
                    {
                        // Takes up to 50 characters from the '#' for the message. In a
                        // 1000-character result with '#' at 100, end is 50 and the excerpt is
                        // characters 100 to 149; with '#' at 980, 980 + 50 is past the end, so end
                        // is 1000 - 980 - 1 = 19; with '#' as the last character, end is 0 and
                        // Substring(unchanged) returns just that '#'.
                        var end = unchanged + 50 < ready.Length ? 50 : ready.Length - unchanged - 1;
                        var nv = end > 0 ? ready.Substring(unchanged, end) : ready.Substring(unchanged);
                        Console.WriteLine($"RTF parameter can not contain '#' but it does at index {unchanged}: '{nv}'");
                    }
                    return ready;
                }
            }
            catch (Exception e)
            {
                // Exceptions are printed and swallowed; the only sign of failure to the caller is
                // the null return.
                Console.WriteLine(e);
                return null;
            }
            finally
            {
                // Runs on success and failure alike, and the null-conditional call covers the case
                // where no stream was ever obtained.
                stream?.Dispose();
            }
        }

        //The RTF-template MUST contain valid "\\bliptagXXX{\\*\\blipuidXXX" texts, which are used to replace the RTF file icon with a self-compiled one!
        static string icoStart = "bliptag-1777054568{\\*\\blipuid 96144c9837c190e638b1d1f777fcafd0}";
        /// <summary>
        /// Marks the end of the icon data: ReplaceIcon replaces everything from just after icoStart
        /// up to the first "}}}" found after it.
        /// </summary>
        static string icoEnd = "}}}";
        /// <summary>
        /// Replaces the template's embedded icon data with Config.Singlton.RtfIco when that is set.
        /// Only if icoStart is found at a position above 0 and icoEnd follows it is the text
        /// between them removed and RtfIco inserted, leaving both markers in place. For example,
        /// with icoStart ending at 5000 and "}}}" at 9000, the 4000 characters from 5000 are
        /// replaced. Otherwise the text is returned unchanged.
        /// </summary>
        static string ReplaceIcon(string text)
        {
            if (Config.Singlton.RtfIco != null)
            {
                var index1 = text.IndexOf(icoStart);
                // The end marker is searched from index1, and only when the start was found, so a
                // "}}}" earlier in the document is never taken as the end.
                var index2 = index1 >= 0 ? text.IndexOf(icoEnd, index1) : -1;
                if (index1 > 0 && index2 > 0)
                {
                    // Moving index1 past icoStart keeps the start marker itself in the output, so
                    // only the data after it changes.
                    index1 += icoStart.Length;
                    return text.Remove(index1, index2 - index1).Insert(index1, Config.Singlton.RtfIco);
                }
            }
            return text;
        }

        /// <summary>
        /// Parses a code with StringFormatter.TryParseInt and returns 0 when parsing fails, which
        /// makes the mode post-filters map unparsable text to the label for code 0.
        /// </summary>
        static int GetInt32(string value)
        {
            if (!StringFormatter.TryParseInt(value, out var val))
            {
                return 0;
            }
            return val;
        }
    }
}
