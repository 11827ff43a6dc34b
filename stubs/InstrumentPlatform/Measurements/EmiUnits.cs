// Stand-in for the EMI measurement library's unit helpers and the names it shares with the mode
// (Agilent.SA.Measurements, Agilent.SA.Application): per-MHz unit pairs, antenna units, meter
// detector choices, value-clipped warning, and the keys of the mode's settings.
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public static class PerMHzUtilities
    {
        private static readonly Dictionary<AntennaAmplitudeUnit, AntennaAmplitudeUnit> Pairs = new Dictionary<AntennaAmplitudeUnit, AntennaAmplitudeUnit>
        {
            { AntennaAmplitudeUnit.DecibelMicrovolt, AntennaAmplitudeUnit.DecibelMicrovoltPerMHz },
            { AntennaAmplitudeUnit.DecibelMicroampere, AntennaAmplitudeUnit.DecibelMicroamperePerMHz },
            { AntennaAmplitudeUnit.DecibelPicowatt, AntennaAmplitudeUnit.DecibelPicowattsPerMHz },
            { AntennaAmplitudeUnit.DecibelPicoTesla, AntennaAmplitudeUnit.DecibelPicoteslasPerMHz },
            { AntennaAmplitudeUnit.DecibelMillivolt, AntennaAmplitudeUnit.DecibelMillivoltPerMHz },
            { AntennaAmplitudeUnit.dB_Volt_per_Meter, AntennaAmplitudeUnit.dB_Volt_per_Meter_PerMHz },
            { AntennaAmplitudeUnit.dB_Amp_per_Meter, AntennaAmplitudeUnit.dB_Amp_per_Meter_PerMHz },
        };

        public static AntennaAmplitudeUnit GetPerMHzUnit(AntennaAmplitudeUnit unit) { return Pairs.TryGetValue(unit, out var p) ? p : unit; }

        public static AntennaAmplitudeUnit GetNonPerMHzUnit(AntennaAmplitudeUnit unit)
        {
            return Pairs.Where(p => p.Value == unit).Select(p => (AntennaAmplitudeUnit?)p.Key).FirstOrDefault() ?? unit;
        }

        public static bool IsPerMHz(this AntennaAmplitudeUnit unit) { return Pairs.ContainsValue(unit); }
        public static bool IsPerMHzCompatible(AntennaAmplitudeUnit unit) { return Pairs.ContainsKey(unit) || Pairs.ContainsValue(unit); }

        /// <summary>The non-antenna units that have no per-MHz form.</summary>
        public static IEnumerable<AntennaAmplitudeUnit> GetNonAntennaIncompatibleUnitList()
        {
            return new[] { AntennaAmplitudeUnit.DecibelMilliWatt, AntennaAmplitudeUnit.Watt, AntennaAmplitudeUnit.Volt, AntennaAmplitudeUnit.Ampere, AntennaAmplitudeUnit.DecibelMilliampere };
        }

        /// <summary>The non-antenna units that have a per-MHz form.</summary>
        public static IEnumerable<AntennaAmplitudeUnit> GetNonAntennaCompatibleUnitList()
        {
            return new[] { AntennaAmplitudeUnit.DecibelMicrovolt, AntennaAmplitudeUnit.DecibelMicroampere, AntennaAmplitudeUnit.DecibelPicowatt, AntennaAmplitudeUnit.DecibelPicoTesla, AntennaAmplitudeUnit.DecibelMillivolt };
        }

        public static IEnumerable<AntennaAmplitudeUnit> GetAntennaUnitList()
        {
            return new[] { AntennaAmplitudeUnit.Volt_per_Meter, AntennaAmplitudeUnit.Amp_per_Meter, AntennaAmplitudeUnit.dB_Volt_per_Meter, AntennaAmplitudeUnit.dB_Amp_per_Meter, AntennaAmplitudeUnit.Percent };
        }
    }

    public static class EmiUtilities
    {
        /// <summary>The units :UNIT:POWer takes, numbered as AntennaAmplitudeUnit.</summary>
        public enum AmplitudeUnitPowerWithPMHz
        {
            [ScpiName("DBM")] DecibelMilliWatt = 0,
            [ScpiName("DBMV")] DecibelMillivolt = 1,
            [ScpiName("DBUV")] DecibelMicrovolt = 2,
            [ScpiName("DBUA")] DecibelMicroampere = 3,
            [ScpiName("DBPW")] DecibelPicowatt = 4,
            [ScpiName("DBPT")] DecibelPicoTesla = 5,
            [ScpiName("W")] Watt = 6,
            [ScpiName("V")] Volt = 7,
            [ScpiName("A")] Ampere = 8,
            [ScpiName("DBMA")] DecibelMilliampere = 9,
            [ScpiName("DBUV_MHZ")] DecibelMicrovoltPerMHz = 10,
            [ScpiName("DBUA_MHZ")] DecibelMicroamperePerMHz = 11,
            [ScpiName("DBPW_MHZ")] DecibelPicowattsPerMHz = 12,
            [ScpiName("DBPT_MHZ")] DecibelPicoteslasPerMHz = 13,
            [ScpiName("DBMV_MHZ")] DecibelMillivoltPerMHz = 14,
        }

        public static bool IsAntennaUnit(IAmplitudeUnitParameter unit)
        {
            return PerMHzUtilities.GetAntennaUnitList().Contains(PerMHzUtilities.GetNonPerMHzUnit(unit.Value));
        }

        public static void PostWarningValueClippedToMin(double value, double min)
        {
            InstrumentServiceProvider.GetService<IMessageService>()?.PostErrorMsg(ScpiStatusNumber.ValueClippedToMin,
                "Data out of range; " + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " clipped to lower limit " + min.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public static class DetectorCoupling
    {
        public static readonly Detector[] DefaultMeterDetector = { Detector.Peak, Detector.QuasiPeak, Detector.EmiAverage };

        public static EnumMemberInfoHashtable GetDetectorMembers()
        {
            var table = new EnumMemberInfoHashtable();
            int i = 0;
            foreach (Detector d in new[] { Detector.Peak, Detector.QuasiPeak, Detector.EmiAverage, Detector.RmsAverage, Detector.Average, Detector.Pit })
                table.Add(new EnumMemberInfo(d, Utils.EnumUtils.GetGuiName(d, null), Utils.EnumUtils.GetScpiName(d, null), i++, true, true));
            return table;
        }
    }

    public static class EMINameStrings
    {
        public const string ScaleType = "X Scale Type";
    }

    public static class FrequencyScanMeasurement
    {
        public static class NameStrings
        {
            public const string FSCan = "FSCan";
        }
    }
}

namespace Agilent.SA.Application
{
    /// <summary>The keys of the mode's settings in the data dictionary.</summary>
    public static class Names
    {
        public const string IdnModel = "IdnModel";
        public const string EmcStandard = "EmcStandard";
        public const string EmcStandardPresetTo = "EmcStandardPresetTo";
        public const string EmcStandardMonitor = "EmcStandardMonitor";
        public const string SelectedBargraph = "SelectedBargraph";
        public const string BargraphDetector = "BargraphDetector";
        public const string BargraphState = "BargraphState";
        public const string BargraphUpdate = "BargraphUpdate";
        public const string BargraphDetectorMapping = "BargraphDetectorMapping";
        public const string MeasTime = "Meter Dwell Time";
        public const string ResetMaxHoldTime = "ResetMaxHoldTime";
        public const string ResetMaxHoldOnFreqChange = "ResetMaxHoldOnFreqChange";
        public const string BargraphLimitDisplay = "BargraphLimitDisplay";
        public const string BargraphLimitAmplitude = "BargraphLimitAmplitude";
        public const string UseLimitLine = "UseLimitLine";
        public const string MaxDetectorPower = "MaxDetectorPower";
        public const string MaxDetectorPowerFreq = "MaxDetectorPowerFreq";
        public const string MaxHoldTime = "MaxHoldTime";
        public const string MaxHoldTimeType = "MaxHoldTimeType";
        public const string CurrDetectorPower = "CurrDetectorPower";
        public const string CurrDetectorBarPower = "CurrDetectorBarPower";
        public const string MaxDetectorBarPower = "MaxDetectorBarPower";
        public const string MeterLimitFail = "MeterLimitFail";
        public const string MeterLimitAllFail = "MeterLimitAllFail";
        public const string AutoRange = "AutoRange";
        public const string AutoRangeAttenProtection = "AutoRangeAttenProtection";
        public const string AutoPreamp = "AutoPreamp";
    }
}

namespace Agilent.SA.Application.ResourceCatalog
{
    /// <summary>The host's soft key labels, in plain English.</summary>
    public static class SoftpanelResources
    {
        public const string ModeSetupTitle = "Mode Setup", EmcStandard = "EMC Standard", ModeIDNResponse = "IDN Response", IdnResponseTitle = "IDN Response";
        public const string SystemIdnResponse = "System", ESU = "ESU", ESL = "ESL", ESR = "ESR", MetersControl = "Meters Control";
        public const string AutorangeAtten10dBMinimum = "Autorange Atten 10 dB Minimum", On = "On", Off = "Off", NoiseReduction = "Noise Reduction";
        public const string GlobalSettings = "Global Settings", AllModesInBracket = "(All Modes)", LISNControl = "LISN Control", RestoreModeDefaults = "Restore Mode Defaults";
        public const string EmcStdTitle = "EMC Standard", None = "None", Cispr = "CISPR", Mil = "MIL", PresetTo = "Preset To";
        public const string MetersCtrlTitle = "Meters Control", Meters = "Meters", DwellTime = "Dwell Time", PerPointInBracket = "(Per Point)";
        public const string PeakHoldTime = "Peak Hold Time", ResetPeakHold = "Reset Peak Hold", Autorange = "Autorange";
        public const string CoupleMetersToSignalList = "Couple Meters to Signal", CoupleMetersToMarker = "Couple Meters to Marker";
        public const string MetersTitle = "Meters", SelectMeter = "Select Meter", SelectMeterTitle = "Select Meter", Meter = "Meter";
        public const string Detector = "Detector", MetersInBracket = "(Meters)", Limit = "Limit", UseLimitLine = "Use Limit Line";
        public const string Peak = "Peak", QuasiPeak = "Quasi Peak", EMIAverage = "EMI Average", RMSAverage = "RMS Average", Average = "Average", NegativePeak = "Negative Peak";
        public const string PeakHoldTimeTitle = "Peak Hold Time", Adjustable = "Adjustable", Infinite = "Infinite";
        public const string AutorangeTitle = "Autorange", AutoPreamp = "Auto Preamp";
        public const string ESH2Z5 = "ESH2-Z5", ENV216 = "ENV 216", LISNOFF = "Off";
        public const string PhaseN = "Phase N", PhaseL1 = "Phase L1", PhaseL2 = "Phase L2", PhaseL3 = "Phase L3";
        public const string Highpass = "Highpass", ProtectiveEarth = "Protective Earth";
        public const string NoiseReducTitle = "Noise Reduction", NoiseFloorExtension = "Noise Floor Extension", PhaseNoiseCompensation = "Phase Noise Compensation";
        public const string Trace = "Trace", AmptdCorr = "Amptd Corr", ScanTable = "Scan Table", SignalList = "Signal List";
        public const string MeasResults = "Meas Results", CorrGroup = "Corr Group", AllTraces = "All Traces", DisturbanceListTitle = "Disturbance List";
    }
}
