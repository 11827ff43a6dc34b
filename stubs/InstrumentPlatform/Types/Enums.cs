// Stand-in for the enumerations of the host framework and of the EMI measurement libraries
// (Agilent.SA.Types, Agilent.SA.Application, Agilent.SA.Measurements): values, SCPI names and
// labels. Several names are aliases of one value, as the mode's files use both spellings.
using Keysight.Ccl.Api.UI;

namespace Agilent.SA.Types
{
    public enum IdnModel
    {
        [ScpiName("OFF")] Off = 0,
        [ScpiName("SYSTem"), GuiName("System")] System = 0,
        [ScpiName("ESU")] ESU = 1,
        [ScpiName("ESL")] ESL = 2,
        [ScpiName("ESR")] ESR = 3,
    }

    /// <summary>Off and None mean no standard; Std is the CISPR standard.</summary>
    public enum EmcStandard
    {
        [ScpiName("NONE"), GuiName("None")] None = 0,
        Off = 0,
        [ScpiName("CISPr"), GuiName("CISPR")] Cispr = 1,
        Std = 1,
        [ScpiName("MIL"), GuiName("MIL")] Mil = 2,
    }

    public enum BWTypeBwcc
    {
        [ScpiName("NORMal"), GuiName("-3 dB")] Type3dB,
        [ScpiName("PULSe"), GuiName("-6 dB")] Type6dB,
        [ScpiName("IMPulse")] Impulse,
        [ScpiName("NOISe")] Noise,
        [ScpiName("FFT")] FftBw,
        [ScpiName("CFILter"), GuiName("EMC Standard")] EmcStd,
    }

    public enum RbwFilterBw { Num3dB, Num6dB, Impulse, Noise }

    public enum Detector
    {
        [ScpiName("POSitive"), GuiName("Peak")] Peak = 0,
        Positive = 0,
        [ScpiName("NEGative"), GuiName("Negative Peak")] Pit = 1,
        Negative = 1,
        PeakNegative = 1,
        [ScpiName("QPEak"), GuiName("Quasi Peak")] QuasiPeak = 2,
        [ScpiName("EAVerage"), GuiName("EMI Average")] EmiAverage = 3,
        Emiav = 3,
        Cispr = 3,
        PostDetectionAverage = 3,
        [ScpiName("RAVerage"), GuiName("RMS Average")] RmsAverage = 4,
        Rmsavg = 4,
        RmsVideoLinear = 4,
        PreDetectionAverage = 4,
        [ScpiName("AVERage"), GuiName("Average")] Average = 5,
        AverageVideo = 5,
    }

    public enum UseLimitLine
    {
        [ScpiName("OFF"), GuiName("Off")] Off = 0,
        [ScpiName("LINE1"), GuiName("Limit 1")] Line1 = 1, Limit1 = 1,
        [ScpiName("LINE2"), GuiName("Limit 2")] Line2 = 2, Limit2 = 2,
        [ScpiName("LINE3"), GuiName("Limit 3")] Line3 = 3, Limit3 = 3,
        [ScpiName("LINE4"), GuiName("Limit 4")] Line4 = 4, Limit4 = 4,
        [ScpiName("LINE5"), GuiName("Limit 5")] Line5 = 5, Limit5 = 5,
        [ScpiName("LINE6"), GuiName("Limit 6")] Line6 = 6, Limit6 = 6,
    }

    public enum MaxHoldTimeType
    {
        [ScpiName("ADJustable")] Adjustable,
        [ScpiName("INFinite")] Infinite,
        [ScpiName("PRESet")] Preset,
    }

    public enum AntennaUnit
    {
        [ScpiName("NONE")] None,
        [ScpiName("VM")] VperM,
        [ScpiName("AM")] AperM,
        [ScpiName("DBVM")] dBVperM,
        [ScpiName("DBAM")] dBAperM,
        [ScpiName("PCT")] Percent,
        [ScpiName("E")] E,
    }

    public enum ExtGain { ExtGainOff, ExtGainPreamp, ExtGainMs, ExtGainBts }

    public enum DemodType
    {
        [ScpiName("OFF")] Off,
        [ScpiName("AM")] AMCW,
        [ScpiName("FM")] FM,
        [ScpiName("PM")] PM,
    }

    public enum InputCoupling
    {
        [ScpiName("AC")] AC,
        [ScpiName("DC")] DC,
    }

    public enum LISNType
    {
        [ScpiName("OFF")] Off,
        [ScpiName("ESH2Z5"), GuiName("ESH2-Z5")] ESH2_Z5,
        [ScpiName("ENV216"), GuiName("ENV 216")] ENV216,
        [ScpiName("EMC54704"), GuiName("ESH2-Z5 Biconical")] ESH2_Z5_BiconicalEMC54704,
    }

    public enum UserPortLine
    {
        [ScpiName("N"), GuiName("N")] PhaseN,
        [ScpiName("L1"), GuiName("L1")] PhaseL1,
        [ScpiName("L2"), GuiName("L2")] PhaseL2,
        [ScpiName("L3"), GuiName("L3")] PhaseL3,
    }

    public enum LISNPEarthNoOFF
    {
        [ScpiName("GROunded"), GuiName("Grounded")] Grounded,
        [ScpiName("FLOated"), GuiName("Floated")] Floated,
    }

    public enum KeyState { Permanent_OFF, Permanent_ON }

    public enum ProductFamilyEnum { E7774A, Bench, Portable }

    public enum DataFormatType
    {
        [ScpiName("ASCii")] Ascii,
        [ScpiName("INTeger")] Int,
        [ScpiName("REAL32")] Float,
        [ScpiName("REAL")] Double,
    }

    public enum ByteOrderType
    {
        [ScpiName("NORMal")] Normal,
        [ScpiName("SWAPped")] Swapped,
    }

    public enum DefaultDirectory
    {
        [ScpiName("DEFault"), GuiName("Default")] Default,
        [ScpiName("EMCLimits"), GuiName("EMC Limits and Ampcor")] EmcLimits,
    }
}

namespace Agilent.SA.Application
{
    /// <summary>Y-axis units. The per-MHz forms, the antenna (field strength) units and several
    /// alias spellings; dBuV/m is kept as the same value as dBuV.</summary>
    public enum AntennaAmplitudeUnit
    {
        [ScpiName("DBM"), GuiName("dBm")] DecibelMilliWatt = 0, DecibelMilliwatt = 0,
        [ScpiName("DBMV"), GuiName("dBmV")] DecibelMillivolt = 1,
        [ScpiName("DBUV"), GuiName("dBuV")] DecibelMicrovolt = 2, DecibelMicrovoltsPerMeter = 2,
        [ScpiName("DBUA"), GuiName("dBuA")] DecibelMicroampere = 3,
        [ScpiName("DBPW"), GuiName("dBpW")] DecibelPicowatt = 4, DecibelPicowatts = 4,
        [ScpiName("DBPT"), GuiName("dBpT")] DecibelPicoTesla = 5, DecibelPicoteslas = 5,
        [ScpiName("W"), GuiName("W")] Watt = 6,
        [ScpiName("V"), GuiName("V")] Volt = 7,
        [ScpiName("A"), GuiName("A")] Ampere = 8,
        [ScpiName("DBMA"), GuiName("dBmA")] DecibelMilliampere = 9,
        [ScpiName("DBUV_MHZ"), GuiName("dBuV/MHz")] DecibelMicrovoltPerMHz = 10,
        [ScpiName("DBUA_MHZ"), GuiName("dBuA/MHz")] DecibelMicroamperePerMHz = 11, AmperePerMeterMHz = 11,
        [ScpiName("DBPW_MHZ"), GuiName("dBpW/MHz")] DecibelPicowattsPerMHz = 12, PicoWattPerMHz = 12,
        [ScpiName("DBPT_MHZ"), GuiName("dBpT/MHz")] DecibelPicoteslasPerMHz = 13, DecibelPicoTeslaPerMHz = 13,
        [ScpiName("DBMV_MHZ"), GuiName("dBmV/MHz")] DecibelMillivoltPerMHz = 14, DecibelPerm = 14,
        [ScpiName("V_M"), GuiName("V/m")] Volt_per_Meter = 20,
        [ScpiName("A_M"), GuiName("A/m")] Amp_per_Meter = 21,
        [ScpiName("DBV_M"), GuiName("dBV/m")] dB_Volt_per_Meter = 22,
        [ScpiName("DBA_M"), GuiName("dBA/m")] dB_Amp_per_Meter = 23,
        [ScpiName("PCT"), GuiName("%")] Percent = 24,
        [ScpiName("DBV_M_MHZ"), GuiName("dBV/m/MHz")] dB_Volt_per_Meter_PerMHz = 32,
        [ScpiName("DBA_M_MHZ"), GuiName("dBA/m/MHz")] dB_Amp_per_Meter_PerMHz = 33,
    }

    public enum SaveRecallPanelType { Save, Recall }
}

namespace Agilent.SA.Serialize
{
    public enum DataContainerType { Collection, Trace }
}

namespace Agilent.SA.Measurements
{
    /// <summary>The six limit lines of the frequency scan; the CISPR and MIL names are the
    /// factory limits each slot holds.</summary>
    public enum LimitLines
    {
        [ScpiName("LINE1"), GuiName("Limit 1")] Limit1Line = 0, One = 0, CISPRAVQPK_B = 0,
        [ScpiName("LINE2"), GuiName("Limit 2")] Limit2Line = 1, Two = 1, CISPRQPk_B = 1,
        [ScpiName("LINE3"), GuiName("Limit 3")] Limit3Line = 2, Three = 2, CISPRAVg_B = 2,
        [ScpiName("LINE4"), GuiName("Limit 4")] Limit4Line = 3, Four = 3, CISPRQPk_A = 3,
        [ScpiName("LINE5"), GuiName("Limit 5")] Limit5Line = 4, Five = 4, CISPRAVg_A = 4,
        [ScpiName("LINE6"), GuiName("Limit 6")] Limit6Line = 5, Six = 5, MILSTD_461E = 5,
    }

    /// <summary>The limit line whose offset follows the LISN.</summary>
    public enum E9320Limit { LISN = 6 }

    public enum enumEmiDataFileType { [GuiName("Meas Results")] MeasResults = 0, Full = 0, [GuiName("Amptd Corr")] AmptCorr = 1, [GuiName("Limit")] LimitLines = 2, Limit = 2 }
    public enum enumEmiTraceWAll { [GuiName("Trace 1")] Trace1, [GuiName("Trace 2")] Trace2, [GuiName("Trace 3")] Trace3, [GuiName("All")] AllTraces }

    public enum enumEmiLimitLines
    {
        [GuiName("Limit 1")] One = 0, cisprAvgB = 0, [GuiName("Limit 2")] Two = 1, cisprAvgA = 1, [GuiName("Limit 3")] Three = 2, cisprQPeakB = 2,
        [GuiName("Limit 4")] Four = 3, cisprQPeakA = 3, [GuiName("Limit 5")] Five = 4, cispr_AvQp_B = 4, [GuiName("Limit 6")] Six = 5, milStd461E = 5,
    }

    public enum EmiWhichTrace
    {
        [ScpiName("TRACE1")] EMI_TRACE1 = 0, EMI_AVERAGE = 0,
        [ScpiName("TRACE2")] EMI_TRACE2 = 1,
        [ScpiName("TRACE3")] EMI_TRACE3 = 2,
    }

    public enum PassFailValue { Pass, Fail, NoResult }
}

namespace Agilent.SA.Measurements.FrequencyScan
{
    public enum TraceWOAll
    {
        __TO_BE_SET_AT_RUN_TIME__ = -1,
        [ScpiName("TRACE1"), GuiName("Trace 1")] Trace1 = 0,
        [ScpiName("TRACE2"), GuiName("Trace 2")] Trace2 = 1,
        [ScpiName("TRACE3"), GuiName("Trace 3")] Trace3 = 2,
    }

    public enum TraceWAll
    {
        __TO_BE_SET_AT_RUN_TIME__ = -1,
        [GuiName("Trace 1")] Trace1 = 0,
        [GuiName("Trace 2")] Trace2 = 1,
        [GuiName("Trace 3")] Trace3 = 2,
        [GuiName("All")] AllTraces = 3,
    }

    public enum AmptdCorr
    {
        [GuiName("Amptd Corr 1")] AmptdCorr1 = 0, One = 0,
        [GuiName("Amptd Corr 2")] AmptdCorr2 = 1, Two = 1,
        [GuiName("Amptd Corr 3")] AmptdCorr3 = 2, Three = 2,
        [GuiName("Amptd Corr 4")] AmptdCorr4 = 3, Four = 3,
        [GuiName("Amptd Corr 5")] AmptdCorr5 = 4, Five = 4,
        [GuiName("Amptd Corr 6")] AmptdCorr6 = 5, Six = 5,
        [GuiName("Amptd Corr 7")] AmptdCorr7 = 6, Seven = 6,
        [GuiName("Amptd Corr 8")] AmptdCorr8 = 7, Eight = 7,
    }

    public enum FScanImportExportDataType
    {
        [GuiName("Meas Results")] MeasResults = 0, Full = 0,
        [GuiName("Amptd Corr")] AmptCorr = 1, AmptdCorr = 1,
        [GuiName("Limit")] LimitLines = 2, Limit = 2,
        [GuiName("Scan Table")] ScanTable = 3, ScanTbl = 3,
        [GuiName("Signal List")] SignalList = 4, SigLst = 4,
        [GuiName("Meas Results Signal")] MeasResults_Signal = 5,
        [GuiName("Corr Group")] CorrGroup = 6, CorrGrp = 6,
    }

    public enum ScanType
    {
        [ScpiName("FSCan"), GuiName("Frequency Scan")] FreqScan,
        [ScpiName("FMASk"), GuiName("Frequency Mask")] FreqMask,
        [ScpiName("TDOMain"), GuiName("Time Domain")] TimeDomain,
    }
}

namespace Agilent.SA.Measurements.Apd
{
    public enum ApdImportExportDataType
    {
        [GuiName("Meas Results")] MeasResults = 0, Full = 0,
        [GuiName("Amptd Corr")] AmptCorr = 1, AmptdCorr = 1,
        [GuiName("Limit")] LimitLines = 2, Limit = 2,
        [GuiName("Signal List")] SignalList = 3, SigLst = 3,
    }

    public enum ApdTraceWAll { [GuiName("Trace 1")] Trace1, [GuiName("Trace 2")] Trace2, [GuiName("Trace 3")] Trace3, [GuiName("All")] AllTraces }
    public enum ApdLimitLines { [GuiName("APD Limit")] APDLimit = 0, One = 0 }
}

namespace Agilent.SA.Measurements.StripChart
{
    public enum StripChartImportExportDataType
    {
        [GuiName("Amptd Corr")] AmptCorr = 0, AmptdCorr = 0,
        [GuiName("Trace")] MeasResults = 1, Trace = 1,
        [GuiName("Meas Result")] MeasResult = 2, EmiMeasResults = 2,
    }

    public enum SCHAmptdCorr
    {
        [GuiName("Amptd Corr 1")] AmptdCorr1 = 0, One = 0,
        [GuiName("Amptd Corr 2")] AmptdCorr2 = 1, Two = 1,
        [GuiName("Amptd Corr 3")] AmptdCorr3 = 2, Three = 2,
        [GuiName("Amptd Corr 4")] AmptdCorr4 = 3, Four = 3,
        [GuiName("Amptd Corr 5")] AmptdCorr5 = 4, Five = 4,
        [GuiName("Amptd Corr 6")] AmptdCorr6 = 5, Six = 5,
        [GuiName("Amptd Corr 7")] AmptdCorr7 = 6, Seven = 6,
        [GuiName("Amptd Corr 8")] AmptdCorr8 = 7, Eight = 7,
    }

    public enum SCHTraceWAll { [GuiName("Trace 1")] Trace1, [GuiName("Trace 2")] Trace2, [GuiName("Trace 3")] Trace3, [GuiName("All")] AllTraces }
}

namespace Agilent.SA.Measurements.DisturbanceAnalyzer
{
    public enum DisturbanceAnalyzerImportExportDataType
    {
        [GuiName("All Traces")] AllTraces = 0, Full = 0,
        [GuiName("Amptd Corr")] AmptCorr = 1, AmptdCorr = 1,
        [GuiName("Disturbance List")] DisturbanceList = 2, Disturbance = 2,
        [GuiName("Meas Results")] MeasResults = 3,
    }
}
