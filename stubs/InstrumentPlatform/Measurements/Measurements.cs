// Stand-ins for the other four measurement libraries: the strip chart (SCHart), the disturbance
// analyzer (DANalyzer), the amplitude probability distribution (APD) and the IF monitor spectrum
// (MONitor), each measuring from the simulated receiver at the centre frequency, with their
// export/import menus and views; and the export/import menu shared by all five.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Common.MemoryManager;
using Agilent.SA.AppCommon;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Types;
using InstrumentPlatform;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>The export and import settings of a measurement (what kind of data, which item)
    /// and the menu that chooses them.</summary>
    public static class ExportImport
    {
        public static void AddParameters(MeasurementBase m, string dataTypeKey, Type dataType, params object[] selections)
        {
            Add(m, dataTypeKey, dataType);
            for (int i = 0; i + 1 < selections.Length; i += 2) Add(m, (string)selections[i], (Type)selections[i + 1]);
        }

        private static void Add(MeasurementBase m, string key, Type enumType)
        {
            var p = (IParameter)Activator.CreateInstance(typeof(EnumParameter<>).MakeGenericType(enumType), new object[] { true });
            p.Key = key;
            p.SaveRecallType = SaveRecallType.None;
            m.DataDictionary.Add(key, p);
        }

        public class DataPanel : SoftPanelInfo
        {
            public DataPanel(IDataDictionary data, string title, string dataTypeKey, params string[] selectionKeys) : base(data)
            {
                Title = title;
                Choice("Data Type", dataTypeKey);
                foreach (string key in selectionKeys) Choice(key.Contains("Trace") ? "Trace" : key.Contains("Limit") ? "Limit" : "Amptd Corr", key);
            }

            private void Choice(string label, string key)
            {
                var p = _dataDictionary.SafeGet<IEnumParameterBase>(key);
                if (p == null) return;
                var menu = (OneOfNMenuSoftKeyInfo)SoftKeyInfoFactory.CreateInstance<IOneOfNMenuSoftKeyInfo>(null);
                menu.Label = label;
                menu.MenuTitle = label;
                menu.Param = p;
                foreach (EnumMemberInfo member in p.Members) menu.Add(member.Value, member.GuiName, 0);
                Add(menu);
            }
        }
    }

    public class EmiExportDataPanelInfo : ExportImport.DataPanel
    {
        public EmiExportDataPanelInfo(IDataDictionary data, object[] args)
            : base(data, "Export Data", "Emi Export Data Type", "Emi Export Selected Trace", "Emi Export Selected Limit") { Application = args[0]; }
        public object Application { get; }
    }

    public class EmiImportDataPanelInfo : ExportImport.DataPanel
    {
        public EmiImportDataPanelInfo(IDataDictionary data, object[] args)
            : base(data, "Import Data", "Emi Import Data Type", "Emi Import Selected Trace", "Emi Import Selected Limit") { Application = args[0]; }
        public object Application { get; }
    }
}

namespace Agilent.SA.Measurements.StripChart
{
    public static class NameStrings
    {
        public const string SCHExportSelectedAmptdCorr = "SCHExportSelectedAmptdCorr", SCHExportSelectedTrace = "SCHExportSelectedTrace";
        public const string SCHImportSelectedAmptdCorr = "SCHImportSelectedAmptdCorr", SCHImportSelectedTrace = "SCHImportSelectedTrace";
    }

    /// <summary>The meter level at the centre frequency charted against time.</summary>
    public class StripChartMeasurement : EmiMeasurement
    {
        private readonly List<double> _chart = new List<double>();

        public StripChartMeasurement(string name, IApplication app, MeasConfig config) : base(name, app, config)
        {
            foreach (string key in new[] { "Start Frequency", "Stop Frequency" }) Add(FrameworkParameters.NewFrequency(key, Platform.Current));
            ExportImport.AddParameters(this, "StripChartExportDataType", typeof(StripChartImportExportDataType),
                NameStrings.SCHExportSelectedAmptdCorr, typeof(SCHAmptdCorr), NameStrings.SCHExportSelectedTrace, typeof(SCHTraceWAll));
            ExportImport.AddParameters(this, "SCHImportDataType", typeof(StripChartImportExportDataType),
                NameStrings.SCHImportSelectedAmptdCorr, typeof(SCHAmptdCorr), NameStrings.SCHImportSelectedTrace, typeof(SCHTraceWAll));
            SignalListDataHandler = new SignalListDataHandler(this);
            ScpiExtender.Current.Tree.Root.AddChild("[:SENSe]:SCHart");
            KeepMetersLive();
        }

        public SignalListDataHandler SignalListDataHandler { get; }
        public bool IsPendingSchMeterUpdate { get; set; }

        public bool IsStop
        {
            get { return State == RunState.Stopped; }
            set { if (value) Abort(); }
        }

        protected override void Measure()
        {
            _chart.Add(Receiver.LevelAt(CenterFrequency));
            if (_chart.Count > 100) _chart.RemoveAt(0);
            SetTraces(Enumerable.Range(0, _chart.Count).Select(i => (double)i).ToArray(), _chart.ToArray());
            ReadMeters();
            IsPendingSchMeterUpdate = false;
        }

        public void DoRestart() { AbortAndRestart(true); }
        public void DoStop() { Abort(); }
        public void UiAbortAndRestart() { AbortAndRestart(true); }
        public void HandleContinuousModeChange(bool continuous) { SingleOrCont(continuous); }
        public bool QueryContinuousModeChange() { return Continuous.Value; }
    }

    public class StripChartViewContainer : MeasurementViewContainer { public StripChartViewContainer(IMeasurement m) : base(m) { } }

    public class StripChartExportDataPanelInfo : ExportImport.DataPanel
    {
        public StripChartExportDataPanelInfo(IDataDictionary data)
            : base(data, "Export Data", "StripChartExportDataType", NameStrings.SCHExportSelectedTrace, NameStrings.SCHExportSelectedAmptdCorr) { }
    }

    public class StripChartImportDataPanelInfo : ExportImport.DataPanel
    {
        public StripChartImportDataPanelInfo(IDataDictionary data)
            : base(data, "Import Data", "SCHImportDataType", NameStrings.SCHImportSelectedTrace, NameStrings.SCHImportSelectedAmptdCorr) { }
    }
}

namespace Agilent.SA.Measurements.DisturbanceAnalyzer
{
    public static class NameStrings
    {
        public const string DataTrace = "DisturbanceDataTrace", CurrentSegment = "Disturbance Current Segment", m_isStart = "DisturbanceIsStart";
        public const string DANExportDataType = "DANExportDataType", DANExportSelectedAmptdCorr = "DANExportSelectedAmptdCorr";
        public const string DANImportDataType = "DANImportDataType", DANImportSelectedAmptdCorr = "DANImportSelectedAmptdCorr";
    }

    /// <summary>Records the level at the centre frequency in segments: two data traces, the
    /// current segment of each, and a start flag while it runs.</summary>
    public class DanMeasurement : EmiMeasurement
    {
        private const int SegmentLength = 50;
        private readonly SAListParameterArray<float> _data;
        private readonly IIntParameterArray _segment;
        private readonly IBooleanParameter _isStart;

        public DanMeasurement(string name, IApplication app, MeasConfig config) : base(name, app, config)
        {
            foreach (string key in new[] { "Center Frequency UI", "Start Frequency", "Stop Frequency" }) Add(FrameworkParameters.NewFrequency(key, Platform.Current));
            _data = Add(new SAListParameterArray<float> { Key = NameStrings.DataTrace, Size = 2, SaveRecallType = 22 });
            _segment = Add(new IntParameterArray { Key = NameStrings.CurrentSegment, Size = 2, SaveRecallType = 22 });
            _isStart = Add(new BooleanParameter { Key = NameStrings.m_isStart, SaveRecallType = SaveRecallType.None });
            ExportImport.AddParameters(this, NameStrings.DANExportDataType, typeof(DisturbanceAnalyzerImportExportDataType), NameStrings.DANExportSelectedAmptdCorr, typeof(AmptdCorr));
            ExportImport.AddParameters(this, NameStrings.DANImportDataType, typeof(DisturbanceAnalyzerImportExportDataType), NameStrings.DANImportSelectedAmptdCorr, typeof(AmptdCorr));
        }

        public bool IsStop
        {
            get { return State == RunState.Stopped; }
            set { if (value) Abort(); }
        }

        protected override void OnStateChanged() { _isStart.Value = State != RunState.Stopped; }

        protected override void Measure()
        {
            double level = Receiver.LevelAt(CenterFrequency);
            for (int i = 0; i < 2; i++)
            {
                _traces[i] = Trace(i).Concat(Enumerable.Repeat(level, SegmentLength)).ToArray();
                _segment[i].Value++;
            }
            StoreTraces();
        }

        /// <summary>The first two traces are the data traces (also the mode's disturbance buffers).</summary>
        public override double[] Trace(int index)
        {
            return index < 2 ? ((SAListParameter<float>)_data.Element(index)).Value.Select(v => (double)v).ToArray() : _traces[index];
        }

        protected override void StoreTraces()
        {
            var traces = new SpannedArray<float>[2];
            for (int i = 0; i < 2; i++)
            {
                float[] values = _traces[i].Select(v => (float)v).ToArray();
                _data.Element(i).Restore(values);
                traces[i] = new SpannedArray<float>(0);
                traces[i].CopyFrom(values, 0, 0, values.Length, true);
            }
            _x = Enumerable.Range(0, _traces[0].Length).Select(i => (double)i).ToArray();
            App.DanTraceData = traces;
            App.DANTraceDataValid = true;
        }

        public void ClearTraces()
        {
            for (int i = 0; i < 2; i++) { _traces[i] = new double[0]; _segment[i].Value = 0; }
            StoreTraces();
        }

        public void DoAbort() { Abort(); }
        public void DoPause() { Pause(); }
        public void DoResume() { Resume(); }
        public void SCPIAbortAndRestart() { AbortAndRestart(true); }
        public void UiAbortAndRestart() { AbortAndRestart(true); }
        public void PostPreset() { ClearTraces(); }
        public void HandleContinuousModeChange(bool continuous, bool fromRemote)
        {
            if (fromRemote) Continuous.Value = continuous;
            else SingleOrCont(continuous);
        }
    }

    public class DanViewContainer : MeasurementViewContainer { public DanViewContainer(IMeasurement m) : base(m) { } }

    public class DanExportDataPanelInfo : ExportImport.DataPanel
    {
        public DanExportDataPanelInfo(IDataDictionary data, object[] args)
            : base(data, "Export Data", NameStrings.DANExportDataType, NameStrings.DANExportSelectedAmptdCorr) { View = args[0]; }
        public object View { get; }
    }

    public class DanImportDataPanelInfo : ExportImport.DataPanel
    {
        public DanImportDataPanelInfo(IDataDictionary data) : base(data, "Import Data", NameStrings.DANImportDataType, NameStrings.DANImportSelectedAmptdCorr) { }
    }
}

namespace Agilent.SA.Measurements.Apd
{
    public static class NameStrings
    {
        public const string ApdExportDataType = "ApdExportDataType", ApdExportSelectedTrace = "ApdExportSelectedTrace";
        public const string ApdExportSelectedAmptdCorr = "ApdExportSelectedAmptdCorr", ApdExportSelectedLimit = "ApdExportSelectedLimit";
        public const string ApdImportDataType = "ApdImportDataType", ApdImportSelectedTrace = "ApdImportSelectedTrace";
        public const string ApdImportSelectedAmptdCorr = "ApdImportSelectedAmptdCorr", ApdImportSelectedLimit = "ApdImportSelectedLimit";
    }

    /// <summary>The probability that the level at the centre frequency exceeds each amplitude.</summary>
    public class ApdMeasurement : EmiMeasurement
    {
        public ApdMeasurement(string name, IApplication app, MeasConfig config) : base(name, app, config)
        {
            foreach (string key in new[] { "Start Frequency", "Stop Frequency" }) Add(FrameworkParameters.NewFrequency(key, Platform.Current));
            ExportImport.AddParameters(this, NameStrings.ApdExportDataType, typeof(ApdImportExportDataType), NameStrings.ApdExportSelectedTrace, typeof(ApdTraceWAll),
                NameStrings.ApdExportSelectedAmptdCorr, typeof(AmptdCorr), NameStrings.ApdExportSelectedLimit, typeof(ApdLimitLines));
            ExportImport.AddParameters(this, NameStrings.ApdImportDataType, typeof(ApdImportExportDataType), NameStrings.ApdImportSelectedTrace, typeof(ApdTraceWAll),
                NameStrings.ApdImportSelectedAmptdCorr, typeof(AmptdCorr), NameStrings.ApdImportSelectedLimit, typeof(ApdLimitLines));
            SweepControlStateFactory = new SweepControlStateFactory(this);
            LimitLineStateFactory = new ApdLimitLineStateFactory();
        }

        public SweepControlStateFactory SweepControlStateFactory { get; }
        public ApdLimitLineStateFactory LimitLineStateFactory { get; }

        protected override void Measure()
        {
            double level = Receiver.LevelAt(CenterFrequency);
            double[] amplitudes = Receiver.Frequencies(level - 30, level + 10, 81);
            SetTraces(amplitudes, amplitudes.Select(a => Math.Exp(-Math.Pow(10, (a - level) / 10))).ToArray());
        }
    }

    /// <summary>The APD limit line's description and comment.</summary>
    public class ApdLimitLineStateFactory
    {
        private string _description = "", _comment = "";
        public void DescriptionCommand(int limit, string text) { _description = text; }
        public string DescriptionQuery(int limit) { return _description; }
        public void CommentCommand(int limit, string text) { _comment = text; }
        public string CommentQuery(int limit) { return _comment; }
    }

    public class ApdViewContainer : MeasurementViewContainer { public ApdViewContainer(IMeasurement m) : base(m) { } }

    public class ApdExportDataPanelInfo : ExportImport.DataPanel
    {
        public ApdExportDataPanelInfo(IDataDictionary data) : base(data, "Export Data", NameStrings.ApdExportDataType,
            NameStrings.ApdExportSelectedTrace, NameStrings.ApdExportSelectedAmptdCorr, NameStrings.ApdExportSelectedLimit) { }
    }

    public class ApdImportDataPanelInfo : ExportImport.DataPanel
    {
        public ApdImportDataPanelInfo(IDataDictionary data) : base(data, "Import Data", NameStrings.ApdImportDataType,
            NameStrings.ApdImportSelectedTrace, NameStrings.ApdImportSelectedAmptdCorr, NameStrings.ApdImportSelectedLimit) { }
    }
}

namespace Agilent.SA.Measurements.IFMonitorSpectrum
{
    public static class NameStrings
    {
        public const string GridBottomLevel = "MonitorGridBottomLevel", GridTopLevel = "MonitorGridTopLevel";
    }

    /// <summary>The spectrum around the centre frequency over its own span.</summary>
    public class MonitorSpectrumMeasurement : EmiMeasurement
    {
        private const int Points = 101;
        private readonly IFrequencyParameter _span;

        public MonitorSpectrumMeasurement(string name, IApplication app, MeasConfig config) : base(name, app, config)
        {
            Platform p = Platform.Current;
            _span = Add(new FrequencyParameter { Key = "Monitor Span", MinValue = 0, MaxValue = p.Get("SpanMax"), DefaultValue = 1e6, Value = 1e6 });
            Add(new EnumParameter<DemodType>(true) { Key = "DemodType" });
            Add(FreqScanMeasurement.GridLevel(NameStrings.GridBottomLevel, -70, app));
            Add(FreqScanMeasurement.GridLevel(NameStrings.GridTopLevel, 30, app));
            EmiLimitUiFunctionality = new EmiLimitUiFunctionality(this);
            Add(EmiLimitUiFunctionality.YOffset);
            SignalListDataHandler = new SignalListDataHandler(this);
            KeepMetersLive();
        }

        public EmiLimitUiFunctionality EmiLimitUiFunctionality { get; }
        public EmiLimitHandler[] LimitHandler { get { return EmiLimitUiFunctionality.Handlers; } }
        public SignalListDataHandler SignalListDataHandler { get; }

        protected override void Measure()
        {
            double cf = CenterFrequency, span = _span.Value;
            double[] x = Receiver.Frequencies(cf - span / 2, cf + span / 2, Points);
            SetTraces(x, Receiver.Scan(x, Math.Max(span / Points, 10)));
            SignalListDataHandler.Update();
            ReadMeters();
        }

        public void SetSpan(double span) { _span.Value = span; }
        public double GetSpan() { return _span.Value; }
    }

    public class MonitorSpectrumViewContainer : MeasurementViewContainer { public MonitorSpectrumViewContainer(IMeasurement m) : base(m) { } }
}
