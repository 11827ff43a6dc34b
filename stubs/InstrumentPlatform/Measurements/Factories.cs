// Stand-in for the EMI measurement library's state factories and dependency infos that the mode
// adds (Agilent.SA.Measurements) and the framework's amplitude-correction dependencies
// (Agilent.SA.Application): common EMI settings, LISN control, signal list, trigger, noise floor
// extension, composite limit fail, meter coupling and the LISN user port.
using System;
using System.Linq;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using InstrumentPlatform;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>Settings shared by the EMI measurements: LISN control, import folders, meter
    /// coupling, the export/import choices of the monitor and the power-on recall flag.</summary>
    public class EmiCommonStateFactory : StateFactoryBase
    {
        private readonly IParameter _lisnType = new EnumParameter<LISNType>(true) { Key = "LISNType" };
        private readonly IParameter _userPortLine = new EnumParameter<UserPortLine>(true) { Key = "UserPortLine" };
        private readonly IParameter _peEarth = new EnumParameter<LISNPEarthNoOFF>(true) { Key = "LISNPEarth" };
        private readonly IParameter _highPass = new BooleanParameter { Key = "HighPassFilterMode" };
        private readonly IParameter _corrDirectory = new EnumParameter<DefaultDirectory>(true) { Key = "Emi Import Amptd Corr Def Directory" };
        private readonly IParameter _limitDirectory = new EnumParameter<DefaultDirectory>(true) { Key = "Emi Import Limit Def Directory" };
        private readonly IParameter _coupleSignal = new BooleanParameter { Key = "Emi Couple Meters To Selected Signal" };
        private readonly IParameter _coupleMarker = new BooleanParameter { Key = "Emi Couple Meters To Selected Marker" };
        private readonly IParameter _ponDone = new BooleanParameter { Key = "PonPersistentRecallDone", SaveRecallType = SaveRecallType.None };
        private readonly IParameter _exportType = new EnumParameter<enumEmiDataFileType>(true) { Key = "Emi Export Data Type", SaveRecallType = SaveRecallType.None };
        private readonly IParameter _exportTrace = new EnumParameter<enumEmiTraceWAll>(true) { Key = "Emi Export Selected Trace", SaveRecallType = SaveRecallType.None };
        private readonly IParameter _exportLimit = new EnumParameter<enumEmiLimitLines>(true) { Key = "Emi Export Selected Limit", SaveRecallType = SaveRecallType.None };
        private readonly IParameter _importType = new EnumParameter<enumEmiDataFileType>(true) { Key = "Emi Import Data Type", SaveRecallType = SaveRecallType.None };
        private readonly IParameter _importTrace = new EnumParameter<enumEmiTraceWAll>(true) { Key = "Emi Import Selected Trace", SaveRecallType = SaveRecallType.None };
        private readonly IParameter _importLimit = new EnumParameter<enumEmiLimitLines>(true) { Key = "Emi Import Selected Limit", SaveRecallType = SaveRecallType.None };

        public EmiCommonStateFactory(IDataDictionary data) : base("EmiCommonStateFactory") { }
    }

    public class ModeTriggerParamFactory : StateFactoryBase
    {
        private readonly IParameter _videoLevel = new DoubleParameter { Key = "Video Trigger Level", MinValue = -170, MaxValue = 30, DefaultValue = -25, Value = -25 };
        private readonly IParameter _holdoff = new TimeParameter { Key = "Trigger Holdoff", MinValue = 0, MaxValue = 0.5 };

        public ModeTriggerParamFactory(IDataDictionary data, ScpiExtender scpiExtender) : base("ModeTriggerParamFactory") { }
    }

    public class EmiSignalListStateFactory : StateFactoryBase
    {
        private readonly IParameter _selected = new IntParameter { Key = "Signal List Selected", MinValue = 0, MaxValue = 9999 };
        public EmiSignalListStateFactory(IDataDictionary data, ArrayManager<double> arrays) : base("EmiSignalListStateFactory") { }
    }

    /// <summary>The signal list keys and commands act on the current measurement's signal list.</summary>
    public class EmiSignalListKeyStateFactory : StateFactoryBase
    {
        private SignalListDataHandler _handler;
        public EmiSignalListKeyStateFactory(IDataDictionary data, IApplication app) : base("EmiSignalListKeyStateFactory") { }

        public void SetSignalListDataHandler(SignalListDataHandler handler) { _handler = handler; }

        public void ConnectScpi(ScpiTree tree)
        {
            var count = new IntDataElement(0);
            tree.AddNodeToRoot(":CALCulate:SLISt:COUNt", null,
                new ScpiQuery(null, new QueryUIAction(new Func<int>(() => _handler?.Count ?? 0), count), new DecimalNumericParameter(count)));
        }
    }

    public static class NoiseReducStateFactory
    {
        /// <summary>The state is the platform's own noise correction setting.</summary>
        public static IOnOffParameter CreateNfeState(bool on)
        {
            var state = Platform.Current.Application.DataDictionary.SafeGet<IOnOffParameter>("NoiseCorrections");
            state.Value = on ? OnOffValue.On : OnOffValue.Off;
            return state;
        }

        public static void AddNfeScpi(ScpiExtender scpiExtender, IOnOffParameter state, object unused)
        {
            scpiExtender.SetScpiCommand(state, "[:SENSe]:CORRection:NOISe:FLOor");
        }
    }

    /// <summary>Composite limit result: whether any limit line of the current measurement fails.</summary>
    public class CalcClimitsFail
    {
        private readonly IApplication _app;
        public CalcClimitsFail(IApplication app) { _app = app; }

        public void InitializeDataObject()
        {
            var fail = new BooleanDataElement(false);
            ScpiExtender.Current.Tree.AddNodeToRoot(":CALCulate:CLIMits:FAIL", null, new ScpiQuery(null,
                new QueryUIAction(new Func<bool>(() => Handlers().Any(h => h.PassFail != PassFailValue.Pass)), fail), new BoolParameter(fail)));
        }

        private EmiLimitHandler[] Handlers()
        {
            return (_app.CurrentMeasurement as FrequencyScan.FreqScanMeasurement)?.LimitHandler
                ?? (_app.CurrentMeasurement as IFMonitorSpectrum.MonitorSpectrumMeasurement)?.LimitHandler ?? new EmiLimitHandler[0];
        }
    }

    /// <summary>Base of the LISN type dependency: the phases, protective earth and highpass the
    /// chosen LISN offers stay selectable; the others are disabled and left.</summary>
    public class LISNTypeDepInfo : DataObjDepInfo
    {
        public LISNTypeDepInfo(IDataDictionary data, Type[] superiors)
            : base(data["LISNType"], data, superiors.Select(t => t.Name).Concat(new[] { "LISNType" }).ToArray(), "LISNTypeDepInfo") { }

        public override void Adjust()
        {
            LISNType type = (LISNType)((IParameter)_externalObj).Value;
            var line = _data.SafeGet<IEnumParameter>("UserPortLine");
            bool esh2z5 = type == LISNType.ESH2_Z5 || type == LISNType.ESH2_Z5_BiconicalEMC54704;
            line.Enabled = type != LISNType.Off;
            line.GetEnumMemberInfo(UserPortLine.PhaseL2).Enabled = esh2z5;
            line.GetEnumMemberInfo(UserPortLine.PhaseL3).Enabled = esh2z5;
            if (!esh2z5 && (UserPortLine)line.Value > UserPortLine.PhaseL1) line.Restore(UserPortLine.PhaseL1);
            _data.SafeGet<IParameter>("LISNPEarth").Enabled = esh2z5;
            _data.SafeGet<IParameter>("HighPassFilterMode").Enabled = type == LISNType.ENV216;
        }
    }

    /// <summary>Drives one LISN control line of the receiver's user port from its setting.</summary>
    public abstract class LISNPortDepInfo : DataObjDepInfo
    {
        protected LISNPortDepInfo(IDataDictionary data, string key)
            : base(data[key], data, new[] { "LISNTypeDepInfo", key }, null) { }

        public override void Adjust()
        {
            var p = (IParameter)_externalObj;
            Receiver.UserPort[((IParameter)_externalObj).Key] = p.Enabled ? Convert.ToInt32(p.Value) : 0;
        }
    }

    public class LISNUserPortLineDepInfo : LISNPortDepInfo { public LISNUserPortLineDepInfo(IDataDictionary data) : base(data, "UserPortLine") { } }
    public class LISNPEDepInfo : LISNPortDepInfo { public LISNPEDepInfo(IDataDictionary data) : base(data, "LISNPEarth") { } }
    public class LISNHighPassDepInfo : LISNPortDepInfo { public LISNHighPassDepInfo(IDataDictionary data) : base(data, "HighPassFilterMode") { } }

    /// <summary>With coupling on, the meters' centre frequency follows the selected signal.</summary>
    public class CoupleMetersToSignalDepInfo : DataObjDepInfo
    {
        public CoupleMetersToSignalDepInfo(IDataDictionary data)
            : base(data["Emi Couple Meters To Selected Signal"], data, new[] { "Emi Couple Meters To Selected Signal", "Signal List Selected" }, null) { }

        public override void Adjust()
        {
            var app = Platform.Current.Application;
            ((app?.CurrentMeasurement as FrequencyScan.FreqScanMeasurement)?.SignalList)?.CoupleSelectedSignalToCF();
        }
    }

    /// <summary>With coupling on, the meters' centre frequency follows marker 1.</summary>
    public class CoupleMetersToMarkerDepInfo : DataObjDepInfo
    {
        public CoupleMetersToMarkerDepInfo(IDataDictionary data)
            : base(data["Emi Couple Meters To Selected Marker"], data, new[] { "Emi Couple Meters To Selected Marker" }, null) { }

        public override void Adjust()
        {
            var m = Platform.Current.Application?.CurrentMeasurement as EmiMeasurement;
            Marker marker = m?.MarkerDataHandler.Get(1, false);
            if (((IBooleanParameter)_externalObj).Value && marker != null && marker.On)
                _data.SafeGet<IFrequencyParameter>("Center Frequency UI").Value = marker.X;
        }
    }
}

namespace Agilent.SA.Application
{
    public class ApplyCorrectionsDepInfo : DataObjDepInfo
    {
        public ApplyCorrectionsDepInfo(IDataDictionary data) : base(data["AmpcorApplyCorrections"], data, null, "ApplyCorrectionsDepInfo") { }
    }

    public class CorrectionStateDepInfo : DataObjDepInfo
    {
        public CorrectionStateDepInfo(IDataDictionary data) : base(data["AmpcorState"], data, new[] { "AmpcorTableEditorState" }, "CorrectionStateDepInfo") { }
    }

    public class CorrectionGroupStateDepInfo : DataObjDepInfo
    {
        public CorrectionGroupStateDepInfo(IDataDictionary data) : base(data["AmpcorGroupState"], data, new[] { "AmpcorGroupTableEditorState" }, "CorrectionGroupStateDepInfo") { }
    }

    /// <summary>A correction group's antenna unit is the first antenna unit among its ranges.</summary>
    public class CorrectionGroupAntennaUnitDepInfo : DataObjDepInfo
    {
        public CorrectionGroupAntennaUnitDepInfo(IDataDictionary data)
            : base(data["AmpcorGroupAntennaUnit"], data, new[] { "AmpcorGroupRangeAntUnit" }, "CorrectionGroupAntennaUnitDepInfo") { }

        public override void Adjust()
        {
            var ranges = _data.SafeGet<IEnumParameterArray>("AmpcorGroupRangeAntUnit");
            Enum unit = Enumerable.Range(0, ranges.Size).Select(i => ranges[i].Value).FirstOrDefault(u => !u.Equals(AntennaUnit.None)) ?? AntennaUnit.None;
            ((IParameter)_externalObj).Restore(unit);
        }
    }
}
