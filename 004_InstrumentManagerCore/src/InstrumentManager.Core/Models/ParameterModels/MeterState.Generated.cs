/*
 * Turns raw Modbus parameters, looked up by register id, into typed meter readings: enums,
 * per-path arrays, totals, version strings and checksums. Every getter reads the current parameter
 * set on each call and stores nothing. When data is missing, most members fall back instead of
 * throwing: Invariant, Uim4, StatusBad, uint.MaxValue, NaN, an empty string or 0. Totalizers are
 * built from two registers, a whole part and a fraction, and report NaN when they cannot be read.
 */
using System;
using System.Linq;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using DiagnosticSignals = InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.ParameterModels
{
    public partial class MeterState
    {
        /// <summary>
        /// Falls back to Invariant when the parameter is absent or has no values. The first value
        /// is then cast straight to the enum.
        /// </summary>
        public MesurementSystemType MesurementSystemType => (MesurementSystemType)(TryGetParameter(ModbusGroups.GeneralOptions.UnitSystem)?.Values?.Length > 0
            ? TryGetParameter(ModbusGroups.GeneralOptions.UnitSystem).Values[0].ToInt32()
            : (int)MesurementSystemType.Invariant);

        /// <summary>
        /// An absent or empty parameter is treated as Uim4. That default also sets the path count
        /// used by GetPathValues.
        /// </summary>
        public FlowcellType Flowcell => (FlowcellType) (TryGetParameter(ModbusGroups.FlowCell.Type)?.Values?.Length > 0
                                                      ? (ushort)TryGetParameter(ModbusGroups.FlowCell.Type).Values[0].ToInt32()
                                                      : (ushort)FlowcellType.Uim4);

        public bool IsLpm()
        {
            var type = (ushort) Flowcell;
            // The inclusive range 10 to 13 decides the result, so adding a flowcell code in that
            // range changes this answer.
            return type >= 10 && type <= 13;
        }

        /// <summary>
        /// Any break in the lookup chain (no parameter, no value 0, or a value that is not numeric)
        /// yields StatusBad.
        /// </summary>
        public MeterStatus MeterStatus => (MeterStatus) (TryGetParameter(ModbusGroups.Status.MeasStatus)?.TryGetValue<NumericMeterValue>(0)?.ToUint32()
                                                       ?? (uint)MeterStatus.StatusBad);

        /// <summary>
        /// uint.MaxValue stands for "unavailable", so callers can tell missing data apart from any
        /// real status code.
        /// </summary>
        public uint MeterStatusCode => TryGetParameter(ModbusGroups.Status.MeasStatus)?.TryGetValue<NumericMeterValue>(0)?.ToUint32() ?? uint.MaxValue;

        public PathTransducerStatus GetPathStatus(PathType path, DiagnosticSignals.TransducerType transducer)
        {
            int modbusId;
            switch (transducer)
            {
                case DiagnosticSignals.TransducerType.AB:
                    modbusId = ModbusGroups.SignalProc.StatusAB;
                    break;
                case DiagnosticSignals.TransducerType.BA:
                    modbusId = ModbusGroups.SignalProc.StatusBA;
                    break;
                default:
                    // Only AB and BA have a status register. Any other transducer throws rather
                    // than returning a default.
                    throw new MeterException("GetPathStatus does not support");
            }

            var value = TryGetParameter(modbusId)?.TryGetValue<NumericMeterValue>(0)?.ToUint32();
            // A missing parameter or value reads as StatusBad, just as MeterStatus does.
            return (PathTransducerStatus) (value ?? (uint) PathTransducerStatus.StatusBad);
        }

        public double MeterFactorD0
        {
            get
            {
                var ticksPerRevolution = TryGetNumericValue(ModbusGroups.DigitalOut.MaxHz, 0);
                var spanInSecPerRevolution = TryGetNumericValue(ModbusGroups.DigitalOut.Span, 0) / 3600.0; // Sec/Rev
                // For example, MaxHz 500 and Span 7200 give 7200/3600 = 2, and 500/2 = 250.
                return ticksPerRevolution / spanInSecPerRevolution;
            }
        }

        /// <summary>
        /// The meterbody and electronics serial numbers share one parameter and differ only in the
        /// value index. Either one is NaN if that index is absent.
        /// </summary>
        public double MeterbodySerialNumber => TryGetParameterValue(ModbusGroups.Status.MeterSerialNums, ModbusIndexes.MeterSerial.MeterbodySerial);

        public double ElectronicsSerialNumber => TryGetParameterValue(ModbusGroups.Status.MeterSerialNums, ModbusIndexes.MeterSerial.ElectronicsSerial);

        public double CustomerIdNumber => TryGetNumericValue(ModbusGroups.Status.CustomerIDNum);

        /// <summary>
        /// The raw register value is divided by SpareCurrentScale to give the reported current.
        /// </summary>
        public double SpareCurrent => TryGetNumericValue(ModbusGroups.SWDiag.Grp1) / ModbusType.SpareCurrentScale;

        private double GetTotalizer(int modbusId)
        {
            var tot = TryGetParameter(modbusId);
            // Both registers must be present: value 0 holds the whole part and value 1 the
            // fractional part.
            if (tot?.Values == null ||
                tot.Values.Length < 2 ||
                tot.Values[0] == null ||
                tot.Values[1] == null)
                throw new MeterException($"Totalizer {modbusId} not set (MODBUS DATA:[{tot?.Values?[0]}, {tot?.Values?[1]}])");

            // The fraction register is divided by TotalizerFractionDivider before it is added to
            // the whole part.
            return tot.Values[0].Numeric + tot.Values[1].Numeric / ModbusType.TotalizerFractionDivider;
        }

        private double TryGetTotalizer(int modbusId)
        {
            try
            {
                return GetTotalizer(modbusId);
            }
            catch
            {
                // Every exception, including the "not set" one above, becomes NaN, so callers must
                // check for NaN and not catch.
                return double.NaN;
            }
        }

        public double TotalFwd => TryGetTotalizer(ModbusType.TotalFwd);

        public double TotalRev => TryGetTotalizer(ModbusType.TotalRev);

        public double TotalFwdAlrm => TryGetTotalizer(ModbusType.TotalFwdAlrm);

        public double TotalRevAlrm => TryGetTotalizer(ModbusType.TotalRevAlrm);

        public double TtlVbFwd => TryGetTotalizer(ModbusType.TtlVbFwd);

        public double TtlVbRev => TryGetTotalizer(ModbusType.TtlVbRev);

        public double TtlVbFwdAlrm => TryGetTotalizer(ModbusType.TtlVbFwdAlrm);

        public double TtlVbRevAlrm => TryGetTotalizer(ModbusType.TtlVbRevAlrm);

        public string FirmwareVersion => GetVersion(ModbusGroups.Status.FWVersion);

        public uint FirmwareChecksum => GetChecksum(ModbusGroups.Status.FWCRC);

        public string ParameterVersion => GetVersion(ModbusGroups.Status.ParamVersion);

        public int GetMajorVersion()
        {
            // "2.15" gives 2. A null, dot-less or non-numeric prefix falls back to 1.
            var ver = ParameterVersion ?? "";
            int dotIndex = ver.IndexOf('.');
            if (dotIndex < 0 || !int.TryParse(ver.Substring(0, dotIndex), out int majorVersion))
                return 1;
            return majorVersion;
        }

        public uint ParameterChecksum => GetChecksum(ModbusGroups.Status.ParamCRC);

        public string OptionBoard1Id => GetVersion(ModbusGroups.Status.Slot1ID);

        public string OptionBoard1Version => GetVersion(ModbusGroups.Status.OptionVersion);

        public uint OptionBoard1Checksum => GetChecksum(ModbusGroups.Status.OptionCRC);

        public string OptionBoard2Id => GetVersion(ModbusGroups.Status.Slot2ID);

        public string OptionBoard2Version => GetVersion(ModbusGroups.Status.Slot2FWVer);

        public uint OptionBoard2Checksum => GetChecksum(ModbusGroups.Status.Slot2CRC);

        public string FpgaVersion
        {
            get
            {
                var ver1 = GetVersion(ModbusGroups.Status.FPGAFwMsw);
                var ver2 = GetVersion(ModbusGroups.Status.FPGAFwLsw);
                // Only the first dot-separated piece of the second word is kept. "1.2" and "3.4"
                // give "1.2.3". Trim removes a stray dot when one side is empty, so two empty
                // words give "".
                return string.Concat(ver1, ".", ver2.Split('.').FirstOrDefault()).Trim('.');
            }
        }

        private string GetVersion(int registerid)
        {
            // An empty string, not null, marks a missing register, so the callers above never
            // return null.
            return TryGetValue<NumericMeterValue>(registerid)?.ToInt32().HexToVersion() ?? "";
        }

        private uint GetChecksum(int registerid)
        {
            // A missing register reads as checksum 0.
            return TryGetValue<NumericMeterValue>(registerid)?.ToUint32() ?? 0;
        }



        public ParameterModel VoG => TryGetParameter(ModbusGroups.Velocity.VOGRaw);

        public ParameterModel VoS => TryGetParameter(ModbusGroups.Velocity.VOSRaw);

        public ParameterModel SnrAb => TryGetParameter(ModbusGroups.SignalProc.SNR_AB);

        public ParameterModel SnrBa => TryGetParameter(ModbusGroups.SignalProc.SNR_BA);

        public ParameterModel Performance => TryGetParameter(ModbusGroups.SignalProc.DemodPerf);

        public ParameterModel Turbulence => TryGetParameter(ModbusGroups.SignalProc.DemodDeltaTStDv);

        public double Profile => TryGetParameterValue(ModbusGroups.Correction.ProfileSymmetry, ModbusIndexes.ProfileSymmetry.Profile);

        public double Symmetry => TryGetParameterValue(ModbusGroups.Correction.ProfileSymmetry, ModbusIndexes.ProfileSymmetry.Symmetry);

        public ParameterModel ProfileSymmetry => TryGetParameter(ModbusGroups.Correction.ProfileSymmetry);

        public double VogCor => TryGetNumericValue(ModbusType.VOGCor);

        public double VosAvg => TryGetNumericValue(ModbusType.VOSAvg);

        PathValueCollection GetPathValues(int modbusId)
        {
            var par = TryGetParameter(modbusId);
            // The array length comes from the flowcell's path count, not from how many values the
            // parameter holds.
            var res = new double[Flowcell.ToPathCount()];
            for (int i = 0; i < res.Length; i++)
            {
                // Value index i maps directly to path i.
                res[i] = par.TryGetValue<NumericMeterValue>(i).Numeric;
            }

            return new PathValueCollection(res);
        }

        PathValueCollection GetPathValues(int modbusId, double scale)
        {
            var par = TryGetParameter(modbusId);
            var res = new double[Flowcell.ToPathCount()];
            for (int i = 0; i < res.Length; i++)
            {
                // Each path value is divided by scale, which turns raw register units into the
                // caller's unit.
                res[i] = par.TryGetValue<NumericMeterValue>(i).Numeric / scale;
            }

            return new PathValueCollection(res);
        }

        double TryGetParameterValue(int modbusId, int index, double defaultValue = double.NaN)
        {
            var ps = TryGetParameter(modbusId);
            // Returns the default (NaN unless given) when the parameter is missing or has no value
            // at index.
            return ps?.Values?.Length > index ? ps.Values[index].Numeric : defaultValue;
        }
    }
}
