// Stand-in for the host framework's and the EMI measurement libraries' helpers: enum names, Y-axis
// unit conversion and the per-MHz unit pairs, licensing (never licensed), platform facts read
// from the platform database, step providers and small SCPI helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using InstrumentPlatform;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Utils
{
    public static class EnumUtils
    {
        /// <summary>The first declared field with the value that carries the attribute, else the
        /// first field with the value.</summary>
        private static FieldInfo Field<TAttr>(Enum value) where TAttr : Attribute
        {
            var fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.GetValue(null).Equals(value)).ToList();
            return fields.FirstOrDefault(f => f.GetCustomAttribute<TAttr>() != null) ?? fields.FirstOrDefault();
        }

        public static string GetScpiName(Enum value, object unused)
        {
            FieldInfo f = Field<ScpiNameAttribute>(value);
            return f?.GetCustomAttribute<ScpiNameAttribute>()?.Name ?? f?.Name ?? value.ToString();
        }

        public static string GetGuiName(Enum value, object unused)
        {
            FieldInfo f = Field<GuiNameAttribute>(value);
            return f?.GetCustomAttribute<GuiNameAttribute>()?.Name ?? f?.Name ?? value.ToString();
        }

        /// <summary>The value whose SCPI name (long or short form) or field name is the token.</summary>
        public static Enum ParseScpi(Type enumType, string token)
        {
            foreach (FieldInfo f in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var scpi = f.GetCustomAttribute<ScpiNameAttribute>();
                if ((scpi != null && ScpiParameter.Matches(scpi.Name, token)) || string.Equals(f.Name, token, StringComparison.OrdinalIgnoreCase))
                    return (Enum)f.GetValue(null);
            }
            return null;
        }
    }

    public static class HashtableExtensions
    {
        public static T SafeGet<T>(this Hashtable table, string key) { return table[key] is T t ? t : default(T); }
    }

    public static class LicenseUtil
    {
        /// <summary>The licence service of this host answers every option as not licensed.</summary>
        public static bool IsFeatureLicensed(string feature) { return false; }
        public static bool IsAnyFeatureLicensed(string[] features) { return false; }

        public static ProductFamilyEnum InstrumentProductFamily
        {
            get { return (ProductFamilyEnum)Enum.Parse(typeof(ProductFamilyEnum), (string)Platform.Current.Database["ProductFamily"]); }
        }
    }

    public static class IoUtils
    {
        public static bool AttenIsAvailable { get { return Platform.Current.Flag("AttenIsAvailable"); } }
        public static bool RFInputPowerRangingAvailable { get { return Platform.Current.Flag("RFInputPowerRangingAvailable"); } }
    }

    public static class ScpiStrings
    {
        public const string TrigSeqExtLev = ":TRIGger[:SEQuence]:EXTernal1:LEVel";
        public const string TrigSeqExtSlop = ":TRIGger[:SEQuence]:EXTernal1:SLOPe";
        public const string TrigSeqExtDel = ":TRIGger[:SEQuence]:EXTernal1:DELay";
        public const string TrigSeqExtDelStat = ":TRIGger[:SEQuence]:EXTernal1:DELay:STATe";
        public const string TrigSeqExtDelComp = ":TRIGger[:SEQuence]:EXTernal1:DELay:COMPensation";
        public const string SensPowRfAtt = "[:SENSe]:POWer[:RF]:ATTenuation";
        public const string SensPowRfAttAuto = "[:SENSe]:POWer[:RF]:ATTenuation:AUTO";
        public const string SensPowRfAttStep = "[:SENSe]:POWer[:RF]:ATTenuation:STEP[:INCRement]";
        public const string SensPowRfEatt = "[:SENSe]:POWer[:RF]:EATTenuation";
        public const string SensPowRfEattStat = "[:SENSe]:POWer[:RF]:EATTenuation:STATe";
        public const string SensPowRfRangOptAtt = "[:SENSe]:POWer[:RF]:RANGe:OPTimize:ATTenuation";
        public const string SensPowRfRangAuto = "[:SENSe]:POWer[:RF]:RANGe:AUTO";
        public const string SensPowRfMixRangUpp = "[:SENSe]:POWer[:RF]:MIXer:RANGe[:UPPer]";
        public const string SensPowRfGainStat = "[:SENSe]:POWer[:RF]:GAIN[:STATe]";
        public const string SensPowRfGainBand = "[:SENSe]:POWer[:RF]:GAIN:BAND";
        public const string SensPowRfRange = "[:SENSe]:POWer[:RF]:RANGe";
        public const string SensPowRfRangeMixOffset = "[:SENSe]:POWer[:RF]:RANGe:MIXer:OFFSet";
    }

    /// <summary>Knob steps: a constant step.</summary>
    public class ConstantStepProvider : INumericStepProvider<double>
    {
        private readonly double _step;
        public ConstantStepProvider(double step) { _step = step; }
        public double GetNextValue(double current, int ticks) { return current + ticks * _step; }
    }

    /// <summary>Steps on a grid of the given spacing; entries are rounded onto the grid.</summary>
    public class LinearSequenceProvider : INumericStepProvider<double>
    {
        private readonly double _step;
        public LinearSequenceProvider(double step) { _step = step; }
        public double Quantize(double value) { return Math.Round(Math.Round(value / _step) * _step, 10); }
        public double GetNextValue(double current, int ticks) { return Quantize(current + ticks * _step); }
    }

    /// <summary>Steps through 1, 2, 5 per decade.</summary>
    public class ThreePPDStepProvider : INumericStepProvider<double>
    {
        public double GetNextValue(double current, int ticks)
        {
            double v = current;
            for (int i = 0; i < Math.Abs(ticks); i++)
            {
                double decade = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(v) > 0 ? Math.Abs(v) : 1e-12)));
                double[] grid = { 1 * decade, 2 * decade, 5 * decade, 10 * decade };
                v = ticks > 0 ? grid.First(g => g > v * (1 + 1e-9)) : grid.Select(g => g / 10).Concat(grid).Last(g => g < v * (1 - 1e-9));
            }
            return v;
        }
    }

    /// <summary>The personal folder of the instrument's user.</summary>
    public static class SaveRecallHelper
    {
        public static string GetPersonalFolder(Environment.SpecialFolderOption option) { return Platform.Current.StateFolder; }
    }
}

namespace Agilent.SA.Application
{
    /// <summary>Converts amplitudes between dBm and the Y-axis units (50 ohm unless given).</summary>
    public static class YAxisConversion
    {
        private const double MicrovoltOffset = 106.99;

        public static double ConvertFromDbm(double dbm, IAmplitudeUnitParameter unit, IImpedanceParameter impedance)
        {
            return ConvertFromDbm(dbm, unit.Value, impedance != null ? impedance.Value : 50.0);
        }

        public static double ConvertFromDbm(double dbm, AntennaAmplitudeUnit unit, double ohms)
        {
            double z = 10 * Math.Log10(ohms / 50.0);
            switch (Agilent.SA.Measurements.PerMHzUtilities.GetNonPerMHzUnit(unit))
            {
                case AntennaAmplitudeUnit.DecibelMilliWatt: return dbm;
                case AntennaAmplitudeUnit.DecibelMicrovolt: return dbm + MicrovoltOffset + z;
                case AntennaAmplitudeUnit.DecibelMillivolt: return dbm + MicrovoltOffset - 60 + z;
                case AntennaAmplitudeUnit.DecibelMicroampere: return dbm + MicrovoltOffset - 33.98 - z;
                case AntennaAmplitudeUnit.DecibelMilliampere: return dbm + MicrovoltOffset - 93.98 - z;
                case AntennaAmplitudeUnit.DecibelPicowatt: return dbm + 90;
                case AntennaAmplitudeUnit.DecibelPicoTesla: return dbm + MicrovoltOffset - 33.98 - z + 1.98;
                case AntennaAmplitudeUnit.Watt: return Math.Pow(10, (dbm - 30) / 10);
                case AntennaAmplitudeUnit.Volt: return Math.Sqrt(Math.Pow(10, (dbm - 30) / 10) * ohms);
                case AntennaAmplitudeUnit.Ampere: return Math.Sqrt(Math.Pow(10, (dbm - 30) / 10) / ohms);
                default: return dbm + MicrovoltOffset + z;
            }
        }

        public static double ConvertToDbm(double value, AntennaAmplitudeUnit unit, double ohms)
        {
            switch (Agilent.SA.Measurements.PerMHzUtilities.GetNonPerMHzUnit(unit))
            {
                case AntennaAmplitudeUnit.Watt: return 10 * Math.Log10(value) + 30;
                case AntennaAmplitudeUnit.Volt: return 10 * Math.Log10(value * value / ohms) + 30;
                case AntennaAmplitudeUnit.Ampere: return 10 * Math.Log10(value * value * ohms) + 30;
                default: return value - (ConvertFromDbm(0, unit, ohms));
            }
        }
    }

    public static class ApplicationResourceHelper
    {
        /// <summary>The host's resource strings are their own plain English text.</summary>
        public static string GetMessage(string resource) { return resource; }
    }

    /// <summary>The framework's shared parameter sharing: parameters under a table's key stay
    /// equal in the application and every measurement not listed as keeping its own.</summary>
    public class SharingInfo
    {
        public SharingInfo(string scpiPath, List<string> keepOwn = null) { ScpiPath = scpiPath; KeepOwn = keepOwn ?? new List<string>(); }
        public string ScpiPath { get; }
        public List<string> KeepOwn { get; }
    }

    public static class StateSharing
    {
        public static void Configure(IApplication app, Hashtable table)
        {
            foreach (DictionaryEntry e in table)
            {
                string key = (string)e.Key;
                var info = (SharingInfo)e.Value;
                var shared = new List<IParameter>();
                if (((DataDictionary)app.DataDictionary).ContainsOwn(key) && app.DataDictionary[key] is IParameter own) shared.Add(own);
                foreach (IMeasurement m in app.AllMeasurements)
                    if (!info.KeepOwn.Contains(m.Name) && ((DataDictionary)m.DataDictionary).ContainsOwn(key) && m.DataDictionary[key] is IParameter p && !shared.Contains(p))
                        shared.Add(p);
                foreach (IParameter p in shared)
                    p.ValueChanged += (s, a) => { foreach (IParameter other in shared) if (other != s) other.Restore(((IParameter)s).Value); };
                AddCommand(app, key, info.ScpiPath);
            }
        }

        /// <summary>A shared setting answers at its SCPI path, unless the mode put a command there.</summary>
        private static void AddCommand(IApplication app, string key, string path)
        {
            object setting = app.DataDictionary[key] ?? app.AllMeasurements.Select(m => m.DataDictionary[key]).FirstOrDefault(s => s != null);
            object sample = setting is IParameterArray a && a.Size > 0 ? a.Element(0) : setting;
            if (path.Length == 0 || !(sample is IBooleanParameter || sample is IEnumParameterBase || sample is IIntParameter || sample is IDoubleParameter)) return;
            ScpiNode node = ScpiExtender.Current.Tree.FindNode(path);
            if (node == null || node.Command == null) ScpiExtender.Current.SetScpiCommand(setting, path);
        }
    }

    public static class BackplaneTriggerParamSharing
    {
        public static void AddSharingInfo(Hashtable table)
        {
            table.Add("Backplane Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:BPLane:DELay"));
            table.Add("Backplane Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:BPLane:DELay:STATe"));
        }
    }

    public static class GlobalStateUtility
    {
        public static void InitGlobalCenterFrequencySupportedState(IDataDictionary data) { data.SafeGet<IBooleanParameter>("GlobalCenterFrequencySupported").Value = true; }
        public static void InitGlobalEMCStandardSupportedState(IDataDictionary data) { data.SafeGet<IBooleanParameter>("GlobalEMCStandardSupported").Value = true; }
    }
}

namespace Agilent.SA.Application.ResourceCatalog.files.Common
{
    public class CommonResources
    {
        public const string WARNING_SPECTRUM_ANALYSIS_MODE_ONLY = "AC coupling is available in spectrum analysis mode only; coupling set to DC";
        public const string MessSCPInotPerfromedInApp = "Command not performed in this measurement";
        public const string AgilentSpectrumAnalyzer = "Signal Analyzer";
        public const string WarningRestoreModeDefaults = "Restore all settings of this mode to their defaults?";
        public const string Shared_ModeWindow_RelativeUnitUnavailable = "This unit is not available while per-MHz units are on";
        public const string ErrMsg_CommandUpgradeRequired = "This setting needs a command upgrade";
        public const string MsgUseLimitLineDisabled = "Use Limit Line is not available in this measurement";
        public const string MsgMeasureCompleted = "Measurement completed";
    }
}

namespace Agilent.SA.Instrument.Shared.Utils
{
    public static class FpgaUtil
    {
        public static bool TimeDomainScanFpgaIsLoaded { get { return Platform.Current.Flag("TdscFpga"); } }
    }

    /// <summary>Builds the SCPI pieces for per-suffix string settings and per-suffix actions.</summary>
    public static class HppCclUtil
    {
        public delegate void Delegate_int_string(int index, string value);
        public delegate string str_Delegate_int(int index);
        public delegate void Delegate_int(int index);

        public static void StringParmArray(Delegate_int_string setter, int maxLength, string initial, NumericSuffixDataElement suffix,
            str_Delegate_int getter, out ScpiCommand command, out ScpiQuery query)
        {
            var value = new StringDataElement(initial);
            var parameter = new StringParameter(value, maxLength);
            command = new ScpiCommand(new ScpiParameter[] { parameter }, new CommandUIAction(setter, null, suffix, value));
            query = new ScpiQuery(null, new QueryUIAction(getter, value, suffix), parameter);
        }

        public static ImmediateAction ImmediateActionArray(Delegate_int action) { return new ImmediateAction { CallbackDelegate = action }; }
    }
}

namespace Agilent.Common
{
    public class MessageLogger
    {
        public static MessageLogger Instance { get; } = new MessageLogger();
        public void Publish(string source, System.Diagnostics.EventLogEntryType type, string message) { Console.Error.WriteLine(source + ": " + message); }
    }
}

namespace Agilent.SA.SystemInternal
{
    /// <summary>The settings of the mode's assembly as the host installs it.</summary>
    public class AssemblySettings
    {
        public string this[string key] { get { return key == "ApplicationVersion" ? "1.0" : null; } }
    }
}

namespace Agilent.SA.LogicalLicenseInterfaces
{
    public interface ILogicalLicenseInfo { bool State { get; } }
    public interface ILogicalLicenseHandler { ILogicalLicenseInfo GetLicenseInfo(string feature); }
}

namespace Agilent.SA.LicenseHandlerInterfaces
{
    using Agilent.SA.LogicalLicenseInterfaces;

    /// <summary>The licence service: it refuses every option.</summary>
    public static class LicenseHandlerHelper
    {
        private class Refused : ILogicalLicenseInfo { public bool State { get { return false; } } }
        private class Handler : ILogicalLicenseHandler { public ILogicalLicenseInfo GetLicenseInfo(string feature) { return new Refused(); } }
        public static ILogicalLicenseHandler GetLicenseHandler() { return new Handler(); }
    }
}

namespace Agilent.SA.ResourceCatalog.files.Common
{
    /// <summary>The same host messages, as the mode's files that write the catalog path from
    /// Agilent.SA name them.</summary>
    public class CommonResources : Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources { }
}
