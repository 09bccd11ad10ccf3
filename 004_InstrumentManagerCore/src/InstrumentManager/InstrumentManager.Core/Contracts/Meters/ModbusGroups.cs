/*
 * Catalogs Modbus register numbers as nested static classes, one per register group, and answers
 * whether a number belongs to a given group. Most groups expose a GroupId of type ModbusGroupId,
 * plus int or ushort members. Property members read their value from ModbusType each time they are
 * called, while field members copy a ModbusType value or hold a literal once, when the type is
 * first initialized. GroupContains ties them together: given a group's Type, it uses reflection at
 * call time to read every public static int or ushort property and field and compare each with the
 * requested number. A new int or ushort member in a group is therefore picked up without any other
 * change, and members of other types are ignored.
 */
using InstrumentManager.Core.Attributes;
using System;
using System.Linq;

namespace InstrumentManager.Core.Contracts.Meters
{
    /// <summary>
    /// The outer class holds no int or ushort members of its own, so
    /// GroupContains(typeof(ModbusGroups), n) finds nothing to compare and returns false for every
    /// n. Callers must pass one of the nested group types instead.
    /// </summary>
    public static class ModbusGroups
    {
        /// <summary>
        /// Returns true when any public static int or ushort property or field of groupType
        /// currently holds value, and false otherwise. A group with no such members, like Transfer,
        /// gives false for every value. A null groupType throws on the first reflection call.
        /// Nested types are not searched. Every call repeats the reflection walk, so the cost grows
        /// with the size of the group.
        /// </summary>
        public static bool GroupContains(Type groupType, int value)
        {
            // Despite its name this is only typeof(int); ushort is accepted separately in both
            // filters below. The match is on the exact declared type, so long, short, uint, enum
            // members and the ModbusGroupId GroupId members never take part.
            var modbusType = typeof(int);
            // Both flags are needed: without Static nothing on these classes is returned, and
            // without Public nothing is returned at all. Limiting the search to static members is
            // also what makes GetValue(null) below valid without an instance.
            var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            // Properties are read first, then fields, through Concat; Any stops at the first
            // match, so getters and fields after the match are never read. Convert.ToInt32 unboxes
            // either int or ushort, and ushort tops out at 65535, so the conversion cannot
            // overflow. Example: GroupContains(typeof(PTZStatusGroup), 1311) reaches the Press
            // field and returns true; 1312 matches no member and returns false.
            return groupType.GetProperties(flags)
                            .Where(p => p.PropertyType == modbusType || p.PropertyType == typeof(ushort))
                            .Select(p => p.GetValue(null))
                            .Concat(groupType.GetFields(flags)
                                             .Where(f => f.FieldType == modbusType || f.FieldType == typeof(ushort))
                                             .Select(f => f.GetValue(null)))
                            .Any(v => Convert.ToInt32(v) == value);
        }

        #region AGA (11K)
        /// <summary>
        /// Mixes one property, ChEnable, which reads ModbusType on each call, with fields that copy
        /// ModbusType once. GroupContains treats both kinds alike.
        /// </summary>
        public static class TimerEvent
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.TimerEvent; } }
            public static int ChEnable { get { return ModbusType.ChEnable; } }
            /// <summary>
            /// These fields are plain public statics, not const or readonly, so they can be
            /// reassigned. GroupContains reads the current field value, so any assignment changes
            /// which numbers the group reports as members.
            /// </summary>
            public static int CycleOptionSw = ModbusType.CycleOptionSw;
            public static int NumReps = ModbusType.NumReps;
            public static int RepTime = ModbusType.RepTime;
            public static int SamplePeriod = ModbusType.SamplePeriod;
            public static int SetupTime = ModbusType.SetupTime;
            public static int SleepTime = ModbusType.SleepTime;
            public static int CycleOption = ModbusType.CycleOption;
        }

        /// <summary>
        /// The group mixes a ushort member, MeasStatus, with int members and one literal field, all
        /// found by GroupContains.
        /// </summary>
        public static class Status
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Status; } }
            /// <summary>
            /// Declared ushort, so its value must fit 0..65535. The ushort branch of the
            /// GroupContains filter includes it, and Convert.ToInt32 widens it for the comparison.
            /// </summary>
            public static ushort MeasStatus { get { return ModbusType.MeasStatus; } }
            public static int FWVersion { get { return ModbusType.FWVersion; } }
            public static int ParamVersion { get { return ModbusType.ParamVersion; } }
            public static int FPGAFwLsw { get { return ModbusType.FPGAFwLsw; } }
            public static int FPGAFwMsw { get { return ModbusType.FPGAFwMsw; } }
            public static int CntrlFPGAFwLsw { get { return ModbusType.CntrlFPGAFwLsw; } }
            public static int CntrlFPGAFwMsw { get { return ModbusType.CntrlFPGAFwMsw; } }
            public static int DAQFPGAFwLsw { get { return ModbusType.DAQFPGAFwLsw; } }
            public static int DAQFPGAFwMsw { get { return ModbusType.DAQFPGAFwMsw; } }

            public static int FWCRC { get { return ModbusType.FWCRC; } }
            public static int ParamCRC { get { return ModbusType.ParamCRC; } }
            public static int OptionCRC { get { return ModbusType.OptionCRC; } }
            public static int OptionVersion { get { return ModbusType.OptionVersion; } }
            public static int MeterSerialNums { get { return ModbusType.MeterSerialNums; } }
            public static int CustomerIDNum { get { return ModbusType.CustomerIDNum; } }
            public static int TransientErr { get { return ModbusType.TransientErr; } }
            public static int Slot1ID { get { return ModbusType.Slot1ID; } }
            public static int Slot1FWVer { get { return ModbusType.Slot1FWVer; } }
            public static int Slot1CRC { get { return ModbusType.Slot1CRC; } }
            public static int Slot2ID { get { return ModbusType.Slot2ID; } }
            public static int Slot2FWVer { get { return ModbusType.Slot2FWVer; } }
            public static int Slot2CRC { get { return ModbusType.Slot2CRC; } }
            public static int DeviceType { get { return ModbusType.DeviceType; } }
            /// <summary>
            /// A literal field rather than a ModbusType forward. GroupContains(typeof(Status),
            /// 4151) finds no matching property, then matches here in the field branch and returns
            /// true.
            /// </summary>
            public static int BatteryLevel = 4151;
        }

        /// <summary>
        /// GroupContains does not read this attribute. Its Name value differs from the class name
        /// PTZStatusGroup, so anything that looks the group up by attribute name must use
        /// "PTZStatus".
        /// </summary>
        [ParameterVersion("2.0.0.0", Name = "PTZStatus")]
        public static class PTZStatusGroup
        {
            /// <summary>
            /// GroupId is a field here rather than a property. Its type, ModbusGroupId, still keeps
            /// it out of GroupContains.
            /// </summary>
            public static ModbusGroupId GroupId = ModbusGroupId.PTZStatus;
            /// <summary>
            /// The register numbers are literals, not taken from ModbusType. Declaration order does
            /// not matter to GroupContains: MethanePercent (1321) comes after LineDensity (1323),
            /// and both are found.
            /// </summary>
            public static int Temp      = 1309;
            public static int Press     = 1311;
            public static int Z         = 1313;
            public static int C         = 1315;
            public static int Mw        = 1317;
            public static int MassFlow  = 1319;
            /// <summary>
            /// This number lies far outside the 1309–1323 run of the other members.
            /// GroupContains(typeof(PTZStatusGroup), 4125) still returns true through this field.
            /// </summary>
            public static int PTZStatus = 4125;
            public static int LineDensity    = 1323;
            public static int MethanePercent = 1321;
        }

        /// <summary>
        /// Pressure and Temperatue(PT) Input Setup
        /// </summary>
        [ParameterVersion("2.0.0.0")]
        public static class PTInput
        {
            /// <summary>
            /// As in PTZStatusGroup, GroupId is a field of type ModbusGroupId and is skipped by the
            /// membership check.
            /// </summary>
            public static ModbusGroupId GroupId = ModbusGroupId.PTInput;
            /// <summary>
            /// T_sensor (12681) and P_sensor (12682) sit outside the 115xx run of the other
            /// literals. A membership check for either number matches only these fields.
            /// </summary>
            public static int T_sensor = 12681;
            public static int Kr       = 11501;
            public static int Vosr = 11503;
            public static int Tos = 11505;
            public static int P_sensor = 12682;
            public static int mVV      = 11507;
            public static int Pfs      = 11509;
            public static int Vosp = 11511;
            public static int Kpv = 11513;
            public static int Kpp = 11515;
            public static int Pos = 11517;
            public static int Puos = 11519;
            public static int Puk = 11521;
            public static int Tuos = 11523;
            public static int Tuk = 11525;
            public static int Tmin = 11527;
            public static int Tmax = 11529;
            public static int Pmin = 11531;
            public static int Pmax = 11533;
        }

        /// <summary>
        /// Uses expression-bodied getters. They behave like the block getters elsewhere: the value
        /// is read from ModbusType on each call.
        /// </summary>
        public static class Transmit
        {
            public static ModbusGroupId GroupId { get => ModbusGroupId.Transmit; }
            public static int CodeOptions { get => ModbusType.CodeOptions; }
            public static int CodeType { get => ModbusType.CodeType; }
            public static int CycleCount { get => ModbusType.CycleCount; }
            public static int CyclesChip { get => ModbusType.CyclesChip; }
            public static int MaskNumber { get => ModbusType.MaskNumber; }
            public static int MaskSize { get => ModbusType.MaskSize; }
            public static int SeedNumber { get => ModbusType.SeedNumber; }
            /// <summary>
            /// A literal returned as ushort. GroupContains(typeof(Transmit), 12474) matches here
            /// through the ushort branch of the property filter.
            /// </summary>
            public static ushort Seed { get => 12474; }
            public static int TestMode { get => ModbusType.TestMode; }
            public static int TmtDeadband { get => ModbusType.TmtDeadband; }
            public static int TmtStartTime { get => ModbusType.TmtStartTime; }
            /// <summary>
            /// A ushort field holding a literal. It is found in the field branch, so 12470 counts
            /// as a Transmit member.
            /// </summary>
            public static ushort MaskVector = 12470;


        }


        /// <summary>
        /// Every value member here forwards to ModbusType, so the numbers only change if ModbusType
        /// changes.
        /// </summary>
        public static class AGC
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Agc; } }

            public static int AgcDacValAB { get{ return ModbusType.AgcDacValAB; } }
            public static int AgcDacValBA { get { return ModbusType.AgcDacValBA; } }
            public static int SatPointsAB { get { return ModbusType.SatPointsAB; } }
            public static int SatPointsBA { get { return ModbusType.SatPointsBA; } }
            public static int AgcDacValSetAB { get { return ModbusType.AgcDacValSetAB; } }
            public static int AgcDacValSetBA { get { return ModbusType.AgcDacValSetBA; } }
            public static int AgcOptions { get { return ModbusType.AgcOptions; } }
            public static int SatAverage { get { return ModbusType.SatAverage; } }
            public static int SatSetPoint { get { return ModbusType.SatSetPoint; } }
        }

        /// <summary>
        /// Each member forwards to ModbusType on every read. A membership check therefore reflects
        /// ModbusType's current values.
        /// </summary>
        public static class Receive
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Receive; } }

            public static int RcvStartTimeA { get { return ModbusType.RcvStartTimeA; } }
            public static int RcvStartTimeB { get{ return ModbusType.RcvStartTimeB; } }
            public static int RcvWidth8 { get { return ModbusType.RcvWidth8; } }
            public static int SimNoiseA { get { return ModbusType.SimNoiseA; } }
            public static int SimNoiseB { get { return ModbusType.SimNoiseB; } }
            public static int SimOn { get { return ModbusType.SimOn; } }

            public static int SimStartTimeA { get { return ModbusType.SimStartTimeA; } }
            public static int SimStartTimeB { get { return ModbusType.SimStartTimeB; } }


        }

        /// <summary>
        /// Holds only GroupId, which GroupContains skips by type, so
        /// GroupContains(typeof(Transfer), n) is false for every n.
        /// </summary>
        public static class Transfer
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Transfer; } }
        }

        /// <summary>
        /// Member names here can differ from the ModbusType names they forward to. Mode reads
        /// ModbusType.DigitalOutMode. Lookups by value are unaffected by the naming.
        /// </summary>
        public static class DigitalOut
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.DigitalOut; } }

            public static int OutputValue { get { return ModbusType.OutputValue; } }
            public static int Span { get { return ModbusType.Span; } }
            public static int Zero { get { return ModbusType.Zero; } }
            public static int ErrorHz { get { return ModbusType.ErrorHz; } }
            public static int MaxHz { get { return ModbusType.MaxHz; } }
            public static int MinHz { get { return ModbusType.MinHz; } }
            /// <summary>
            /// Several groups define a member named Mode, each forwarding to a different ModbusType
            /// entry. The names do not clash because each sits in its own nested class.
            /// </summary>
            public static int Mode { get { return ModbusType.DigitalOutMode; } }
            public static int Source { get { return ModbusType.Source; } }
            public static int SourceIndex { get { return ModbusType.SourceIndex; } }
            public static int TestValue { get { return ModbusType.TestValue; } }
            public static int ErrorMode { get { return ModbusType.ErrorMode; } }
        }

        /// <summary>
        /// Declared as a non-static class and without a GroupId. GroupContains still works on it
        /// because it only reads static members and needs no instance.
        /// </summary>
        public class AnalogOut
        {
            /// <summary>
            /// BoardID is the only property in this group; the rest are fields copied once at type
            /// initialization.
            /// </summary>
            public static int BoardID { get { return ModbusType.BoardID; } }


            /// <summary>
            /// The fields below take ModbusType values, several of them from AnalogOut_-prefixed
            /// names, so they do not share ModbusType entries with DigitalOut's members of the same
            /// name.
            /// </summary>
            public static int DACVal = ModbusType.DACVal;
            public static int ErrorMode = ModbusType.AnalogOut_ErrorMode;
            public static int ErrorValue = ModbusType.ErrorValue;
            public static int FCal_20mA = ModbusType.FCal_20mA;
            public static int FCal_4mA = ModbusType.FCal_4mA;
            public static int Max_out = ModbusType.Max_out;
            public static int Min_out = ModbusType.Min_out;
            public static int Mode = ModbusType.AnalogOut_Mode;
            public static int Offset_20mA = ModbusType.Offset_20mA;
            public static int Offset_4mA = ModbusType.Offset_4mA;
            public static int Source = ModbusType.AnalogOut_Source;
            public static int SourceIndex = ModbusType.AnalogOut_SourceIndex;
            public static int Span_Source = ModbusType.Span_Source;
            public static int TestValue = ModbusType.AnalogOut_TestValue;
            public static int Zero_Source = ModbusType.Zero_Source;
        }




        /// <summary>
        /// Has no GroupId and uses only literals. Example: GroupContains(typeof(Conversion), 11553)
        /// matches Pb and returns true; 11554 matches nothing and returns false.
        /// </summary>
        public static class Conversion
        {
            public static int C1_FWD = 11581;
            public static int C1_REV = 11583;
            public static int CO2_FWD = 11573;
            public static int CO2_REV = 11575;
            public static int GHV_FWD = 11569;
            public static int GHV_REV = 11571;
            public static int H2_FWD = 11585;
            public static int H2_REV = 11587;
            /// <summary>
            /// Method, PTZMode and PTZErrorMode use 1265x numbers, apart from the 115xx run of the
            /// other members. A membership check treats them the same way.
            /// </summary>
            public static int Method = 12653;
            public static int N2_FWD = 11577;
            public static int N2_REV = 11579;
            public static int P_errorval = 11563;
            public static int P_input = 11559;
            public static int Pb = 11553;
            public static int PTZErrorMode = 12652;
            public static int PTZMode = 12651;
            public static int SG_FWD = 11565;
            public static int SG_REV = 11567;
            public static int T_errorval = 11561;
            public static int T_input = 11557;
            public static int Tb = 11551;
            public static int Zb = 11555;
        }


        /// <summary>
        /// The largest group, so a GroupContains call on it reads the most getters. It mixes ushort
        /// and int members; both types pass the filter.
        /// </summary>
        public static class SignalProc
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.SignalProc; } }

            /// <summary>
            /// The ushort return type means ModbusType.DemodTAB must convert implicitly to ushort
            /// for this to compile.
            /// </summary>
            public static ushort DemodTAB { get{ return ModbusType.DemodTAB; } }
            public static ushort DemodTBA { get { return ModbusType.DemodTBA; } }
            public static ushort DemodDeltaT { get { return ModbusType.DemodDeltaT; } }
            public static ushort DeltaTOffset { get { return ModbusType.DeltaTOffset; } }
            public static int DemodDeltaTStDv { get { return ModbusType.DemodDeltaTStDv; } }
            public static ushort SNR_AB { get { return ModbusType.SNR_AB; } }
            public static ushort SNR_BA { get { return ModbusType.SNR_BA; } }
            public static int DemodCycDeltaAB { get { return ModbusType.DemodCycDeltaAB; } }
            public static int DemodCycDeltaBA { get { return ModbusType.DemodCycDeltaBA; } }
            public static int DemodZCrossAB { get { return ModbusType.DemodZCrossAB; } }
            public static int DemodZCrossBA { get { return ModbusType.DemodZCrossBA; } }
            public static int EnvSlopeAB { get { return ModbusType.EnvSlopeAB; } }
            public static int EnvSlopeBA { get { return ModbusType.EnvSlopeBA; } }
            public static int MeasSeq { get { return ModbusType.MeasSeq; } }
            public static int MeasCount { get{ return ModbusType.MeasCount; } }
            public static ushort DemodPerf { get { return ModbusType.DemodPerf; } }
            public static int DemodDtPtAB { get { return ModbusType.DemodDtPtAB; } }
            public static int DemodDtPtBA { get { return ModbusType.DemodDtPtBA; } }
            public static int DemodDtPtCorAB { get { return ModbusType.DemodDtPtCorAB; } }
            public static int DemodDtPtCorBA { get { return ModbusType.DemodDtPtCorBA; } }
            public static int ZoomStartABRD { get { return ModbusType.ZoomStartABRD; } }
            public static int ZoomStartBARD { get { return ModbusType.ZoomStartBARD; } }
            public static int MaxAmpIndexAB { get { return ModbusType.MaxAmpIndexAB; } }
            public static int MinAmpIndexAB { get { return ModbusType.MinAmpIndexAB; } }
            public static int MaxAmpIndexBA { get { return ModbusType.MaxAmpIndexBA; } }
            public static int MinAmpIndexBA { get { return ModbusType.MinAmpIndexBA; } }
            public static int PreCountAB   { get { return ModbusType.PreCountAB;     } }
            public static int PreCountBA   { get { return ModbusType.PreCountBA;     } }
            public static int TrigDelayAB  { get { return ModbusType.TrigDelayAB;    } }
            public static int TrigDelayBA  { get { return ModbusType.TrigDelayBA;    } }
            public static int MaxAmpAB { get { return ModbusType.MaxAmpAB; } }
            public static int MinAmpAB { get { return ModbusType.MinAmpAB; } }
            public static int MaxAmpBA { get { return ModbusType.MaxAmpBA; } }
            public static int MinAmpBA { get { return ModbusType.MinAmpBA; } }
            public static int StatusAB { get { return ModbusType.StatusAB; } }
            public static int StatusBA { get { return ModbusType.StatusBA; } }
            public static int CycleCorFactAB { get { return ModbusType.CycleCorFactAB; } }
            public static int CycleCorFactBA { get { return ModbusType.CycleCorFactBA; } }
            public static int CycleCorThresh      { get { return ModbusType.CycleCorThresh;       } }
            public static int DetPointOfst        { get { return ModbusType.DetPointOfst;         } }
            public static int EnvSigLowLimit      { get { return ModbusType.EnvSigLowLimit;       } }
            public static int EnvSigHighLimit     { get { return ModbusType.EnvSigHighLimit;      } }
            public static int TestValD            { get { return ModbusType.TestValD;             } }
            public static int EnvSigDevLimPct     { get { return ModbusType.EnvSigDevLimPct;      } }
            public static int MinSNR              { get { return ModbusType.MinSNR;               } }
            public static int ZoomStartAB         { get { return ModbusType.ZoomStartAB;          } }
            public static int ZoomStartBA         { get { return ModbusType.ZoomStartBA;          } }
            public static int TestValUI           { get { return ModbusType.TestValUI;            } }
            public static int DetCorFactors       { get { return ModbusType.DetCorFactors;        } }
            public static int EnvSigAvgPts        { get { return ModbusType.EnvSigAvgPts;         } }
            public static int TestValI            { get { return ModbusType.TestValI;             } }
        }

        /// <summary>
        /// Each member forwards to ModbusType, and GroupContains finds them all through the
        /// property branch.
        /// </summary>
        public static class DataOutput
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.DataOutput; } }
            public static int SigNumPoints { get { return ModbusType.SigNumPoints; } }
            public static int SigPathMask { get { return ModbusType.SigPathMask; } }
            public static int SigStart { get { return ModbusType.SigStart; } }
            public static int SigTypes { get { return ModbusType.SigTypes; } }
        }

        /// <summary>
        /// Mixes ushort and int members, all included by GroupContains.
        /// </summary>
        public static class FlowCell
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.FlowCell; } }
            public static ushort PathLength { get { return ModbusType.PathLength; } }
            public static int AxialLength { get { return ModbusType.AxialLength; } }
            public static ushort InsideDiameter { get { return ModbusType.InsideDiameter; } }
            public static ushort Tw { get { return ModbusType.Tw; } }
            /// <summary>
            /// Inside FlowCell the simple name Type refers to this property. Code added in this
            /// class that needs System.Type must qualify it.
            /// </summary>
            public static ushort Type { get { return ModbusType.Type; } }
            public static int PathTypes { get { return ModbusType.PathTypes; } }
        }

        /// <summary>
        /// Has only two value members, both ushort. A membership check compares against just these
        /// two numbers.
        /// </summary>
        public static class Fluid
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Fluid; } }
            public static ushort Density { get { return ModbusType.Density; } }
            public static ushort ViscosityAbs { get { return ModbusType.ViscosityAbs; } }
        }

        /// <summary>
        /// All members forward to ModbusType. The group holds no literals.
        /// </summary>
        public static class Limits
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Limits; } }
            public static int VOGMax { get{ return ModbusType.VOGMax; } }
            public static int VOGMin { get { return ModbusType.VOGMin; } }
            public static int VOSMax { get { return ModbusType.VOSMax; } }
            public static int VOSMin { get { return ModbusType.VOSMin; } }
            public static int ZeroFlowCut { get { return ModbusType.ZeroFlowCut; } }
            public static int Performance { get { return ModbusType.Performance; } }
        }

        /// <summary>
        /// VOGCor and VOSAvg are ushort and the rest are int. GroupContains covers both.
        /// </summary>
        public static class Velocity
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Velocity; } }
            public static  ushort VOGCor { get { return ModbusType.VOGCor; } }
            public static ushort VOSAvg { get { return ModbusType.VOSAvg; } }

            public static int VOGRaw { get { return ModbusType.VOGRaw; } }
            public static int VOSRaw { get { return ModbusType.VOSRaw; } }
            public static int VOGRatio { get { return ModbusType.VOGRatio; } }
            public static int VOGRatioSubst { get { return ModbusType.VOGRatioSubst; } }
            public static int VOSRatio { get { return ModbusType.VOSRatio; } }
            public static int VOSRatioSubst { get { return ModbusType.VOSRatioSubst; } }
            
        }

        /// <summary>
        /// Has two members, so GroupContains(typeof(Volume), n) is true only when n equals QLine or
        /// QBase.
        /// </summary>
        public static class Volume
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Volume; } }
            public static int QLine { get { return ModbusType.QLine; } }
            public static int QBase { get { return ModbusType.QBase; } }
        }
        /// <summary>
        /// Each member forwards to ModbusType on every read.
        /// </summary>
        public static class Totals
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Totals; } }

            public static int TotalFwd { get { return ModbusType.TotalFwd; } }
            public static int TotalRev { get { return ModbusType.TotalRev; } }
            public static int TotalFwdAlrm { get { return ModbusType.TotalFwdAlrm; } }
            public static int TotalRevAlrm { get { return ModbusType.TotalRevAlrm; } }
            public static int TtlVbFwd { get { return ModbusType.TtlVbFwd; } }
            public static int TtlVbRev { get { return ModbusType.TtlVbRev; } }
            public static int TtlVbFwdAlrm { get { return ModbusType.TtlVbFwdAlrm; } }
            public static int TtlVbRevAlrm { get { return ModbusType.TtlVbRevAlrm; } }
            public static int TotalMode { get { return ModbusType.TotalMode; } }
            public static int TotalReset { get { return ModbusType.TotalReset; } }
            
        }

        /// <summary>
        /// Mostly ModbusType forwards of mixed int and ushort type, with one literal field at the
        /// end.
        /// </summary>
        public static class Correction
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Correction; } }
            
            public static int ReynoldsFactor { get { return ModbusType.ReynoldsFactor; } }
            public static int MachFactor { get { return ModbusType.MachFactor; } }
            public static int ProfileSymmetry { get { return ModbusType.ProfileSymmetry; } }
            public static int ReynoldsNumber { get { return ModbusType.ReynoldsNumber; } }
            public static int CompVelWeights { get { return ModbusType.CompVelWeights; } }
            public static ushort LinFwdErr { get { return ModbusType.LinFwdErr; } }
            public static ushort LinFwdQ_Rey { get { return ModbusType.LinFwdQ_Rey; } }
            public static ushort LinRevErr { get { return ModbusType.LinRevErr; } }
            public static ushort LinRevQ_Rey { get { return ModbusType.LinRevQ_Rey; } }
            public static int MachAdjust { get { return ModbusType.MachAdjust; } }
            public static ushort MeterFactor { get { return ModbusType.MeterFactor; } }
            public static ushort ReyConst1 { get { return ModbusType.ReyConst1; } }
            public static ushort ReyConst2 { get { return ModbusType.ReyConst2; } }
            public static ushort ReyConst3 { get { return ModbusType.ReyConst3; } }
            public static int ReyPolyColeFact { get { return ModbusType.ReyPolyColeFact; } }
            public static int SubstVOGTrig { get { return ModbusType.SubstVOGTrig; } }
            public static int SubstVOSTrig { get { return ModbusType.SubstVOSTrig; } }
            public static int VOGOffset { get { return ModbusType.VOGOffset; } }
            public static ushort LinMode { get { return ModbusType.LinMode; } }
            public static int ReyMode { get { return ModbusType.ReyMode; } }
            public static int SubstMode { get { return ModbusType.SubstMode; } }
            public static ushort CalibrationMode { get { return ModbusType.CalibrationMode; } }

            /// <summary>
            /// A ushort literal field. GroupContains(typeof(Correction), 11091) matches here in the
            /// field branch after no property matches.
            /// </summary>
            public static ushort LpmMeterFactor = 11091;
        }

        /// <summary>
        /// Three ModbusType forwards and one literal field.
        /// </summary>
        public static class GeneralOptions
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.GeneralOptions; } }
            
            public static int UnitSystem { get { return ModbusType.UnitSystem; } }
            public static int UnitSelector { get { return ModbusType.UnitSelector; } }
            public static int DisplayContrast { get { return ModbusType.DisplayContrast; } }
            /// <summary>
            /// A literal int field. A check for 12222 is true for GeneralOptions only through this
            /// field.
            /// </summary>
            public static int LpmLCDBacklight = 12222;
        }

        /// <summary>
        /// Holds one value member, so a membership check matches a single number.
        /// </summary>
        public static class SWDiag
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.SWDiag; } }

            public static int Grp1 { get { return ModbusType.Grp1; } }
            
        }

        /// <summary>
        /// Mode forwards to ModbusType.CommInterfaceMode, not to another group's Mode entry.
        /// </summary>
        public static class CommInterface
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.CommInterface; } }

            public static int Mode { get { return ModbusType.CommInterfaceMode; } }
            public static int ModbusBaudRate { get { return ModbusType.ModbusBaudRate; } }
            public static int ModbusParity { get { return ModbusType.ModbusParity; } }
            public static int ModbusDataBits { get { return ModbusType.ModbusDataBits; } }
            public static int ModbusStopBits { get { return ModbusType.ModbusStopBits; } }
            public static int ModbusAddress { get { return ModbusType.ModbusAddress; } }
            public static int ModbusRegOffst { get { return ModbusType.ModbusRegOffst; } }
        }

        /// <summary>
        /// SaveParamsToNV is int and ResetOptions is ushort. Both are found by GroupContains.
        /// </summary>
        public static class Commands
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Commands; } }
            public static int SaveParamsToNV { get { return ModbusType.SaveParamsToNV; } }
            public static ushort ResetOptions { get { return ModbusType.ResetOptions; } }
        }

        /// <summary>
        /// Mode is a property forward, and the four receive-start limits are fields copied once at
        /// type initialization.
        /// </summary>
        public static class Tracking
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.Tracking; } }
            public static int Mode { get { return ModbusType.TrackingMode; } }
            public static int RcvStMinAB = ModbusType.RcvStMinAB;
            public static int RcvStMaxAB = ModbusType.RcvStMaxAB;
            public static int RcvStMinBA = ModbusType.RcvStMinBA;
            public static int RcvStMaxBA = ModbusType.RcvStMaxBA;
        }

        /// <summary>
        /// The first four members are read through properties, and the last two are fields copied
        /// once.
        /// </summary>
        public static class RTC
        {
            public static ModbusGroupId GroupId { get { return ModbusGroupId.RTC; } }
            public static int CurrentTime { get { return ModbusType.CurrentTime; } }
            public static int SetTime { get { return ModbusType.SetTime; } }
            public static int StartDateDST { get { return ModbusType.StartDateDST; } }
            public static int TimeZoneNormal { get { return ModbusType.TimeZoneNormal; } }
            /// <summary>
            /// A mutable public field. Reassigning it changes what GroupContains(typeof(RTC), n)
            /// reports.
            /// </summary>
            public static int EndDateDST = ModbusType.EndDateDST;
            public static int TimeZoneDST = ModbusType.TimeZoneDST;
        }

        #endregion
    }
}
