/*
 * Holds process-wide numbers for Modbus access to a meter: compile-time limits, the diagnostic
 * register layout, double scale factors, and a long list of static properties and fields that give
 * one number per measured, configured or status quantity. The quantities are grouped under section
 * comments. Every member that is not const is writable, so one assignment anywhere changes the
 * number every later reader sees. Within a section the numbers mostly rise in fixed steps, but
 * several are declared out of order or share a value, as noted below.
 */
using System;

namespace InstrumentManager.Core.Contracts.Meters
{
    /// <summary>
    /// A static class, so members are reached as ModbusType.Name and nothing is held per instance.
    /// </summary>
    public static class ModbusType
	{
        /// <summary>
        /// Equal to MB_DIAG_DETECTION_DATA_NUM_REGS (125).
        /// </summary>
        public const Int32 MaxMessageLength = 125;
        /// <summary>
        /// A const, so callers embed the value 4 when they compile and see a change only after they
        /// are rebuilt.
        /// </summary>
        public const UInt16 MAX_NUM_PATHS = 4;


        //Modbus diagnostic registers
        public const Int32 MB_DIAG_CONTROL_REG = 40000;
        /// <summary>
        /// The AB and BA signal regions start 2048 apart (40001 and 42049). Detection data begins
        /// another 2048 later at 44097, which leaves 2048 numbers for each signal region.
        /// </summary>
        public const Int32 SIGNAL_START_REGISTER_AB = 40001;
        public const Int32 SIGNAL_START_REGISTER_BA = 42049;
        public const Int32 MB_DIAG_DETECTION_DATA_START_REG = 44097;
        /// <summary>
        /// 125 registers starting at 44097 run through 44221.
        /// </summary>
        public const Int32 MB_DIAG_DETECTION_DATA_NUM_REGS = 125;
        public const Int32 SIGNAL_DEFAULT_NUM_POINTS = 500;

        /// <summary>
        /// Static fields rather than const, so they can be reassigned at run time.
        /// </summary>
        public static double ErrorMaxLevel = 9999.9999;
        /// <summary>
        /// The F-suffixed literals are floats widened to double. 10000, 10 and 100 are exactly
        /// representable, so the resulting doubles are exact.
        /// </summary>
        public static double TotalizerFractionDivider = 10000.0F;
        public static double SpareCurrentScale = 10.0F;
        public static double GainScale = 100.0F;





		//Measurement Parameters	40000

		public static int QLine { get; set; } = 1001 ;
		/// <summary>
		/// Values rise by 2 from QLine 1001 to ReynoldsFactor 1009, then jump to MachFactor 1013.
		/// From VOGRaw 1015 they step by 8 up to EnvSlopeBA 1151. ProfileSymmetry 1011 fills the
		/// gap but is declared last.
		/// </summary>
		public static int QBase { get; set; } = 1003 ;
		/// <summary>
		/// Members are UInt16 or int. The declared type limits what can be assigned: UInt16 accepts
		/// only 0 to 65535.
		/// </summary>
		public static UInt16 VOGCor { get; set; } = 1005 ;
		public static UInt16 VOSAvg { get; set; } = 1007 ;
		public static int ReynoldsFactor { get; set; } = 1009 ;
		public static int MachFactor { get; set; } = 1013 ;
		public static int VOGRaw { get; set; } = 1015 ;
		public static int VOSRaw { get; set; } = 1023 ;
		public static int VOGRatio { get; set; } = 1031 ;
		public static int VOGRatioSubst { get; set; } = 1039 ;
		public static int VOSRatio { get; set; } = 1047 ;
		public static int VOSRatioSubst { get; set; } = 1055 ;
        /// <summary>
        /// DemodTAB and DemodTBA share their names with DiagnosticDataKeys values.
        /// </summary>
        public static UInt16 DemodTAB { get; set; } = 1063 ;
		public static UInt16 DemodTBA { get; set; } = 1071 ;
		public static UInt16 DemodDeltaT { get; set; } = 1079 ;
        /// <summary>
        /// DeltaTOffset's value, 11931, lies in the 11xxx range used by later sections, although it
        /// is declared here.
        /// </summary>
        public static UInt16 DeltaTOffset { get; set; } = 11931 ;
        public static int DemodDeltaTStDv { get; set; } = 1087 ;
        public static UInt16 SNR_AB { get; set; } = 1095 ;
		public static UInt16 SNR_BA { get; set; } = 1103 ;
		public static int DemodCycDeltaAB { get; set; } = 1111 ;
		public static int DemodCycDeltaBA { get; set; } = 1119 ;
		public static int DemodZCrossAB { get; set; } = 1127 ;
		public static int DemodZCrossBA { get; set; } = 1135 ;
		public static int EnvSlopeAB { get; set; } = 1143 ;
		public static int EnvSlopeBA { get; set; } = 1151 ;
		public static int ProfileSymmetry { get; set; } = 1011 ;

		//Output Parameters		40300

		public static int OutputValue { get; set; } = 1301 ;

		//Measurement Diagnostics		40600

		public static int MeasSeq { get; set; } = 2001 ;
		public static int MeasCount { get; set; } = 2002 ;
        /// <summary>
        /// DemodPerf 2006 follows MeasCount 2002. From AgcDacValAB 2010 on, entries step by 4
        /// through TrigDelayBA 2078.
        /// </summary>
        public static UInt16 DemodPerf { get; set; } = 2006 ;
		public static int AgcDacValAB { get; set; } = 2010 ;
		public static int AgcDacValBA { get; set; } = 2014 ;
		public static int SatPointsAB { get; set; } = 2018 ;
		public static int SatPointsBA { get; set; } = 2022 ;
		public static int DemodDtPtAB { get; set; } = 2026 ;
		public static int DemodDtPtBA { get; set; } = 2030 ;
		public static int DemodDtPtCorAB { get; set; } = 2034 ;
		public static int DemodDtPtCorBA { get; set; } = 2038 ;
		/// <summary>
		/// ZoomStartABRD 2042 and ZoomStartBARD 2046 are separate from ZoomStartAB 12343 and
		/// ZoomStartBA 12347 in the failure-limit group.
		/// </summary>
		public static int ZoomStartABRD { get; set; } = 2042 ;
		public static int ZoomStartBARD { get; set; } = 2046 ;
		public static int MaxAmpIndexAB { get; set; } = 2050 ;
		public static int MinAmpIndexAB { get; set; } = 2054 ;
		public static int MaxAmpIndexBA { get; set; } = 2058 ;
		public static int MinAmpIndexBA { get; set; } =2062 ;
		public static int PreCountAB { get; set; } = 2066 ;
		public static int PreCountBA { get; set; } = 2070 ;
		public static int TrigDelayAB { get; set; } = 2074 ;
		public static int TrigDelayBA { get; set; } = 2078 ;

		//Received Diagnostic Data		40900

		public static int MaxAmpAB { get; set; } = 3001 ;
		/// <summary>
		/// MaxAmp and MinAmp entries step by 4 from 3001 to 3013.
		/// </summary>
		public static int MinAmpAB { get; set; } = 3005 ;
		public static int MaxAmpBA { get; set; } = 3009 ;
		public static int MinAmpBA { get; set; } = 3013 ;

		//Status Parameters		41400

        public static UInt16 MeasStatus { get; set; } = 4001 ;
        /// <summary>
        /// Totals step by 4 from 4003 to 4019.
        /// </summary>
        public static int ReynoldsNumber { get; set; } = 4003 ;
        public static int TotalFwd { get; set; } = 4007 ;
        public static int TotalRev { get; set; } = 4011 ;
        public static int TotalFwdAlrm { get; set; } = 4015 ;
        public static int TotalRevAlrm { get; set; } = 4019 ;
        /// <summary>
        /// The TtlVb totals sit at 4135 to 4147, also in steps of 4, past the version and CRC
        /// entries.
        /// </summary>
        public static int TtlVbFwd { get; set; } = 4135 ;
        public static int TtlVbRev { get; set; } = 4139 ;
        public static int TtlVbFwdAlrm { get; set; } = 4143 ;
        public static int TtlVbRevAlrm { get; set; } = 4147 ;
        /// <summary>
        /// StatusAB and StatusBA are 8 apart.
        /// </summary>
        public static int StatusAB { get; set; } = 4023 ;
        public static int StatusBA { get; set; } = 4031 ;
        public static int FWVersion { get; set; } = 4101 ;
        public static int ParamVersion { get; set; } = 4103 ;
        public static int FPGAFwLsw { get; set; } = 4105 ;
        public static int FPGAFwMsw { get; set; } = 4107 ;
        /// <summary>
        /// For the Cntrl and DAQ pairs the Msw value is the lower one (4200 &lt; 4202, 4204 &lt;
        /// 4208), the reverse of FPGAFwLsw 4105 and FPGAFwMsw 4107, so read each by name rather
        /// than assume Lsw comes first.
        /// </summary>
        public static int CntrlFPGAFwLsw { get; set; } = 4202 ;
        public static int CntrlFPGAFwMsw { get; set; } = 4200 ;
        public static int DAQFPGAFwLsw { get; set; } = 4208 ;
        public static int DAQFPGAFwMsw { get; set; } = 4204 ;
        public static int FWCRC { get; set; } = 4109 ;
        public static int ParamCRC { get; set; } = 4111 ;
        /// <summary>
        /// OptionCRC 4113 and OptionVersion 4115 hold the same values as Slot1CRC and Slot1FWVer
        /// further down.
        /// </summary>
        public static int OptionCRC { get; set; } = 4113 ;
        public static int OptionVersion { get; set; } = 4115 ;
        public static int MeterSerialNums { get; set; } = 4117 ;
        public static int CustomerIDNum { get; set; } = 4121 ;
        public static int TransientErr { get; set; } = 4123 ;

		//Meter Factor Parameters		41800

        public static int CompVelWeights { get; set; } = 11001 ;
        /// <summary>
        /// The four linearization arrays start 20 apart (11009, 11029, 11049, 11069).
        /// </summary>
        public static UInt16 LinFwdErr { get; set; } = 11009 ;
        public static UInt16 LinFwdQ_Rey { get; set; } = 11029 ;
        public static UInt16 LinRevErr { get; set; } = 11049 ;
        public static UInt16 LinRevQ_Rey { get; set; } = 11069 ;
        public static int MachAdjust { get; set; } = 11089 ;
        public static UInt16 MeterFactor { get; set; } = 11091 ;
        /// <summary>
        /// ReyConst1 to ReyConst3 step by 6.
        /// </summary>
        public static UInt16 ReyConst1 { get; set; } = 11095 ;
        public static UInt16 ReyConst2 { get; set; } = 11101 ;
        public static UInt16 ReyConst3 { get; set; } = 11107 ;
        /// <summary>
        /// Shares 11107 with ReyConst3, so mapping this value back to a name cannot separate the
        /// two.
        /// </summary>
        public static int ReyPolyColeFact { get; set; } = 11107 ;

		//Configuration  Parameters		42500

        public static int SubstVOGTrig { get; set; } = 11113 ;
        public static int SubstVOSTrig { get; set; } = 11115 ;
        public static int VOGOffset { get; set; } = 11117 ;
        public static UInt16 CalibrationMode { get; set; } = 11119 ;
        /// <summary>
        /// PathLength 11151 and AxialLength 11159 are 8 apart.
        /// </summary>
        public static UInt16 PathLength { get; set; } = 11151 ;
        public static int AxialLength { get; set; } = 11159 ;
        public static UInt16 InsideDiameter { get; set; } = 11167 ;
        public static UInt16 Tw { get; set; } = 11169 ;
        public static UInt16 Density { get; set; } = 11201 ;
        public static UInt16 ViscosityAbs { get; set; } = 11203 ;
        public static int Span { get; set; } = 11221 ;
        public static int Zero { get; set; } = 11229 ;
        /// <summary>
        /// VOG and VOS limits step by 2 from 11255 to 11261.
        /// </summary>
        public static int VOGMax { get; set; } = 11255 ;
        public static int VOGMin { get; set; } = 11257 ;
        public static int VOSMax { get; set; } = 11259 ;
        public static int VOSMin { get; set; } = 11261 ;
        public static int ZeroFlowCut { get; set; } = 11263 ;
        /// <summary>
        /// Cycle correction factors step by 8.
        /// </summary>
        public static int CycleCorFactAB { get; set; } = 11301 ;
        public static int CycleCorFactBA { get; set; } = 11309 ;
        public static int CycleCorThresh { get; set; } = 11317 ;
        public static int DetPointOfst { get; set; } = 11325 ;
        public static int EnvSigLowLimit { get; set; } = 11333 ;
        public static int EnvSigHighLimit { get; set; } = 11335 ;

		//Diagnostic Test Parameters		44200

        public static int TestValD { get; set; } = 11901 ;
        /// <summary>
        /// The AB and BA set values are 4 apart. AgcOptions, SatAverage and SatSetPoint follow as
        /// consecutive numbers.
        /// </summary>
        public static int AgcDacValSetAB { get; set; } = 12001 ;
        public static int AgcDacValSetBA { get; set; } = 12005 ;
        public static int AgcOptions { get; set; } = 12009 ;
        public static int SatAverage { get; set; } = 12010 ;
        public static int SatSetPoint { get; set; } = 12011 ;

		//Communications Setup Param		45000

        public static int CommInterfaceMode { get; set; } = 12051 ;
        /// <summary>
        /// Communication entries step by 3 from 12051 to 12069.
        /// </summary>
        public static int ModbusBaudRate { get; set; } = 12054 ;
        public static int ModbusParity { get; set; } = 12057 ;
        public static int ModbusDataBits { get; set; } = 12060 ;
        public static int ModbusStopBits { get; set; } = 12063 ;
        public static int ModbusAddress { get; set; } = 12066 ;
        public static int ModbusRegOffst { get; set; } = 12069 ;
        /// <summary>
        /// LinMode, ReyMode and SubstMode are consecutive (12101 to 12103). Only LinMode is UInt16.
        /// </summary>
        public static UInt16 LinMode { get; set; } = 12101 ;
        public static int ReyMode { get; set; } = 12102 ;
        public static int SubstMode { get; set; } = 12103 ;

		//Diagnostic Signal Parameters		45600
        public static int SigNumPoints { get; set; } = 12141 ;
        /// <summary>
        /// Signal settings are consecutive, 12141 to 12144.
        /// </summary>
        public static int SigPathMask { get; set; } = 12142 ;
        public static int SigStart { get; set; } = 12143 ;
        public static int SigTypes { get; set; } = 12144 ;

		//Output Configuration Parameter		46500
        public static int ErrorHz { get; set; } = 12181 ;
        /// <summary>
        /// Output frequency entries step by 4 from 12181 to 12197.
        /// </summary>
        public static int MaxHz { get; set; } = 12185 ;
        public static int MinHz { get; set; } = 12189 ;
        public static int DigitalOutMode { get; set; } = 12193 ;
        public static int Source { get; set; } = 12197 ;

		//Analog Output Configuration Parameters		47000
        public static int SourceIndex { get; set; } = 12201 ;
        public static int TestValue { get; set; } = 12205 ;
        public static int ErrorMode { get; set; } = 12209 ;
        public static int UnitSystem { get; set; } = 12221 ;
        public static int UnitSelector { get; set; } = 12223 ;
		/// <summary>
		/// 12222 falls between UnitSystem 12221 and UnitSelector 12223, although it is declared
		/// after both.
		/// </summary>
		public static int DisplayContrast { get; set; } = 12222;

		//Display parameters		47400
		public static int RcvStartTimeA { get; set; } = 12261;
		/// <summary>
		/// Receive and simulation timing entries step by 4 from 12261 to 12289.
		/// </summary>
		public static int RcvStartTimeB { get; set; } = 12265;
		public static int RcvWidth8 { get; set; } = 12269;
		public static int SimNoiseA { get; set; } = 12273;
		public static int SimNoiseB { get; set; } = 12277;
		public static int SimOn { get; set; } = 12281;
		public static int SimStartTimeA { get; set; } = 12285;
		public static int SimStartTimeB { get; set; } = 12289;

        //Diagnostic Failure Limits		48000

        public static int EnvSigDevLimPct { get; set; } = 12341 ;
        /// <summary>
        /// MinSNR directly follows EnvSigDevLimPct, and the ZoomStart pair is then 4 apart.
        /// </summary>
        public static int MinSNR { get; set; } = 12342 ;
        public static int ZoomStartAB { get; set; } = 12343 ;
        public static int ZoomStartBA { get; set; } = 12347 ;

		//Result Averaging Parameters		48800

        public static int ChEnable { get; set; } = 12401 ;
        /// <summary>
        /// Averaging entries are consecutive, 12401 to 12408.
        /// </summary>
        public static int CycleOptionSw { get; set; } = 12402 ;
        public static int NumReps { get; set; } = 12403 ;
        public static int RepTime { get; set; } = 12404 ;
        public static int SamplePeriod { get; set; } = 12405 ;
        public static int SetupTime { get; set; } = 12406 ;
        public static int SleepTime { get; set; } = 12407 ;
        public static int CycleOption { get; set; } = 12408 ;

		//Adaptive Sampling Parameters		49000

        public static int CodeOptions { get; set; } = 12441 ;
        /// <summary>
        /// Adaptive sampling entries step by 4 from 12441 to 12477.
        /// </summary>
        public static int CodeType { get; set; } = 12445 ;
        public static int CycleCount { get; set; } = 12449 ;
        public static int CyclesChip { get; set; } = 12453 ;
        public static int MaskNumber { get; set; } = 12457 ;
        public static int MaskSize { get; set; } = 12461 ;
        public static int SeedNumber { get; set; } = 12465 ;
        public static int TestMode { get; set; } = 12469 ;
        public static int TmtDeadband { get; set; } = 12473 ;
        public static int TmtStartTime { get; set; } = 12477 ;

		//Performance Limits		49600

        public static int  Performance { get; set; } = 12521 ;

		//Diagnostic Configuration		50100

        public static UInt16 Type { get; set; } = 12561 ;
        /// <summary>
        /// Type 12561 is UInt16 and PathTypes 12562 is int, although the two are adjacent.
        /// </summary>
        public static int   PathTypes { get; set; } = 12562 ;

		//Meter Totalization		50400

        public static int TotalMode { get; set; } = 12601 ;
        /// <summary>
        /// TotalMode and TotalReset are consecutive.
        /// </summary>
        public static int TotalReset { get; set; } = 12602 ;

		//DiagTestResults	51200

        public static int TestValUI { get; set; } = 12901 ;
        /// <summary>
        /// DetCorFactors 12913 and EnvSigAvgPts 12915 are 2 apart.
        /// </summary>
        public static int DetCorFactors { get; set; } = 12913 ;
        public static int EnvSigAvgPts { get; set; } = 12915 ;

		//DiagTestResults	52200

        public static int TestValI { get; set; } = 13901 ;

		//Non-Volatile Write Parameters	60000

        public static int SaveParamsToNV { get; set; } = 30001 ;
        /// <summary>
        /// ResetOptions is UInt16 and sits 2 above SaveParamsToNV 30001.
        /// </summary>
        public static UInt16 ResetOptions { get; set; } = 30003 ;

		//Read Group data	61000

        public static int Grp1 { get; set; } = 60001 ;
        /// <summary>
        /// Slot entries reuse status-section values: Slot1FWVer 4115 equals OptionVersion and
        /// Slot1CRC 4113 equals OptionCRC. Slot1ID 4127 and the Slot2 entries at 4129 to 4133 sit
        /// just below TtlVbFwd 4135.
        /// </summary>
        public static int Slot1ID { get; set; } = 4127 ;
        public static int Slot1FWVer { get; set; } = 4115 ;
        public static int Slot1CRC { get; set; } = 4113 ;
        public static int Slot2ID { get; set; } = 4129 ;
        public static int Slot2FWVer { get; set; } = 4131 ;
        public static int Slot2CRC { get; set; } = 4133 ;


		//Uncategorized
		public static int  DeviceType { get; set; } = 101 ;
		/// <summary>
		/// From here on, members are plain public static fields rather than properties, and any
		/// code can still overwrite them. BoardID is 0.
		/// </summary>
		public static int BoardID = 0;

		public static int DACVal = 2201;
		/// <summary>
		/// The analog output numbers span 4667 to 12722 and are not declared in numeric order.
		/// </summary>
		public static int AnalogOut_ErrorMode = 12704;
		public static int ErrorValue = 11419;
		public static int FCal_20mA = 12710;
		/// <summary>
		/// 12707 is three below FCal_20mA 12710; Zero_Source 12713 and Span_Source 12716 continue
		/// the same step of 3.
		/// </summary>
		public static int FCal_4mA = 12707;
		public static int Max_out = 11413;
		public static int Min_out = 11407;
		public static int AnalogOut_Mode = 12701;
		/// <summary>
		/// Offset_20mA 4679 and Offset_4mA 4667 are 12 apart.
		/// </summary>
		public static int Offset_20mA = 4679;
		public static int Offset_4mA = 4667;
		public static int AnalogOut_Source = 12719;
		public static int AnalogOut_SourceIndex = 12722;
		public static int Span_Source = 12716;
		public static int AnalogOut_TestValue = 11401;
		public static int Zero_Source = 12713;

		//for tracking
		public static int TrackingMode = 12801;
		/// <summary>
		/// Tracking limits step by 4 from 12802 to 12814, directly after TrackingMode 12801.
		/// </summary>
		public static int RcvStMinAB = 12802;
		public static int RcvStMaxAB = 12806;
		public static int RcvStMinBA = 12810;
		public static int RcvStMaxBA = 12814;

		//for set clock
		public static int CurrentTime = 13101;
		/// <summary>
		/// CurrentTime 13101 and SetTime 13103 are 2 apart, the DST dates are consecutive at 13105
		/// and 13106, and the time zones follow at 13107 and 13109.
		/// </summary>
		public static int SetTime = 13103;
		public static int StartDateDST = 13105;
		public static int EndDateDST = 13106;
		public static int TimeZoneNormal = 13107;
		public static int TimeZoneDST = 13109;


	}
}
