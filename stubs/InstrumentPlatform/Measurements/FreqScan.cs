// Stand-in for the frequency scan measurement library (FSCan): a scan over start..stop taken from
// the simulated receiver, kept in the mode's trace buffers; run control, limits, markers, signal
// list, span, demodulation, grid levels, preselector centring, its export/import menus and view.
using System;
using System.Linq;
using Agilent.Common.MemoryManager;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using InstrumentPlatform;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements.FrequencyScan
{
    public static class NameStrings
    {
        public const string IsScanStopped = "IsScanStopped", IsFMStopped = "IsFMStopped", IsRemeasStopped = "IsRemeasStopped";
        public const string MeasRestartTriggeredByAlign = "MeasRestartTriggeredByAlign", SeqTriggerByClearListStart = "SeqTriggerByClearListStart";
        public const string ESUGridBottomLevel = "ESUGridBottomLevel", ESUGridTopLevel = "ESUGridTopLevel";
        public const string RbwPulseMode = "RbwPulseMode", ScanType = "ScanType";
        public const string FreqScanExportDataType = "FreqScanExportDataType", FreqScanExportSelectedTrace = "FreqScanExportSelectedTrace";
        public const string FreqScanExportSelectedAmptdCorr = "FreqScanExportSelectedAmptdCorr", FreqScanExportSelectedLimit = "FreqScanExportSelectedLimit";
        public const string FreqScanImportDataType = "FreqScanImportDataType", FreqScanImportSelectedTrace = "FreqScanImportSelectedTrace";
        public const string FreqScanImportSelectedAmptdCorr = "FreqScanImportSelectedAmptdCorr", FreqScanImportSelectedLimit = "FreqScanImportSelectedLimit";
    }

    public class FreqScanMeasurement : EmiMeasurement
    {
        private const int Points = 101;
        private const double DbuvOffset = 106.99;
        private bool _savedContinuous;
        private SpannedArray<float>[] _written;
        private readonly IBooleanParameter _scanStopped, _fmStopped, _remeasStopped;

        public FreqScanMeasurement(string name, IApplication app, MeasConfig config) : base(name, app, config)
        {
            foreach (string key in new[] { "Center Frequency UI", "Start Frequency", "Stop Frequency" })
                Add(FrameworkParameters.NewFrequency(key, Platform.Current));
            _scanStopped = Flag(NameStrings.IsScanStopped, true, SaveRecallType.Mode);
            _fmStopped = Flag(NameStrings.IsFMStopped, true, SaveRecallType.None);
            _remeasStopped = Flag(NameStrings.IsRemeasStopped, true, SaveRecallType.None);
            foreach (var flag in new[] { _scanStopped, _fmStopped, _remeasStopped }) app.DataDictionary.Add(flag.Key, flag);
            _fmStopped.ValueChanged += (s, e) => EnableMeterSettings();
            _remeasStopped.ValueChanged += (s, e) => EnableMeterSettings();
            Flag(NameStrings.MeasRestartTriggeredByAlign, false, SaveRecallType.None);
            Flag(NameStrings.SeqTriggerByClearListStart, false, SaveRecallType.None);
            Flag(NameStrings.RbwPulseMode, false, SaveRecallType.Application);
            Flag("IsLimitUpperInPerMHz", false, SaveRecallType.None);
            Add(new EnumParameter<ScanType>(true) { Key = NameStrings.ScanType });
            Add(new EnumParameter<DemodType>(true) { Key = "DemodType" });
            Add(GridLevel(NameStrings.ESUGridBottomLevel, -70, app));
            Add(GridLevel(NameStrings.ESUGridTopLevel, 30, app));
            ExportImport.AddParameters(this, NameStrings.FreqScanExportDataType, typeof(FScanImportExportDataType),
                NameStrings.FreqScanExportSelectedTrace, typeof(TraceWAll), NameStrings.FreqScanExportSelectedAmptdCorr, typeof(AmptdCorr),
                NameStrings.FreqScanExportSelectedLimit, typeof(LimitLines));
            ExportImport.AddParameters(this, NameStrings.FreqScanImportDataType, typeof(FScanImportExportDataType),
                NameStrings.FreqScanImportSelectedTrace, typeof(TraceWOAll), NameStrings.FreqScanImportSelectedAmptdCorr, typeof(AmptdCorr),
                NameStrings.FreqScanImportSelectedLimit, typeof(LimitLines));
            EmiLimitUiFunctionality = new EmiLimitUiFunctionality(this);
            Add(EmiLimitUiFunctionality.YOffset);
            SweepControlStateFactory = new SweepControlStateFactory(this);
            SignalList = new SignalListDataHandler(this);
            PreselectorCenter = new FscPreselectorCenter(app);
            var scpi = ScpiExtender.Current;
            scpi.SetScpiCommand(DataDictionary[NameStrings.ScanType], "[:SENSe]:FSCan:SCAN:TYPE");            KeepMetersLive();
        }

        private IBooleanParameter Flag(string key, bool value, SaveRecallType type)
        {
            return Add(new BooleanParameter { Key = key, DefaultValue = value, Value = value, SaveRecallType = type });
        }

        internal static AmplitudeParameter GridLevel(string key, double dbm, IApplication app)
        {
            return new AmplitudeParameter
            {
                Key = key, DefaultValue = dbm, Value = dbm, MinValue = -270, MaxValue = 30,
                AmplitudeUnit = app.DataDictionary.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit"),
                Impedance = app.DataDictionary.SafeGet<IImpedanceParameter>("Impedance"),
            };
        }

        public EmiLimitUiFunctionality EmiLimitUiFunctionality { get; }
        public EmiLimitHandler[] LimitHandler { get { return EmiLimitUiFunctionality.Handlers; } }
        public SweepControlStateFactory SweepControlStateFactory { get; }
        public SignalListDataHandler SignalList { get; }
        public ISignalListDataHandler SignalListDataHandler { get { return SignalList; } }
        public FscPreselectorCenter PreselectorCenter { get; }
        public bool DoPreset { get; set; }
        public bool IsPendingFscMeterUpdate { get; set; }

        protected override void Measure()
        {
            double start = DataDictionary.SafeGet<IFrequencyParameter>("Start Frequency").Value;
            double stop = DataDictionary.SafeGet<IFrequencyParameter>("Stop Frequency").Value;
            double[] x = Receiver.Frequencies(start, stop, Points);
            SetTraces(x, Receiver.Scan(x));
            SignalList.Update();
            ReadMeters();
            IsPendingFscMeterUpdate = false;
            DoPreset = false;
            DataDictionary.SafeGet<IBooleanParameter>(NameStrings.SeqTriggerByClearListStart).Value = false;
        }

        protected override void OnStateChanged() { _scanStopped.Value = State == RunState.Stopped; }

        /// <summary>The scan's traces are also kept in the mode's trace buffers (single precision,
        /// as dBuV), so that they are saved with its private data; buffers the mode recalls are
        /// taken back when read.</summary>
        protected override void StoreTraces()
        {
            IEMIReceiverApp app = App;
            var data = new SpannedArray<float>[3];
            for (int i = 0; i < 3; i++)
            {
                data[i] = new SpannedArray<float>(0);
                data[i].CopyFrom(_traces[i].Select(v => (float)(v + DbuvOffset)).ToArray(), 0, 0, _traces[i].Length, true);
            }
            app.TraceData = _written = data;
            app.TraceXData = new SpannedArray<double>(0);
            app.TraceXData.CopyFrom(_x, 0, 0, _x.Length, true);
            app.FSCTraceDataValid = true;
        }

        public override double[] Trace(int index)
        {
            IEMIReceiverApp app = App;
            SpannedArray<float>[] data = app.TraceData;
            if (app.FSCTraceDataValid && data != _written && data != null && app.TraceXData != null && data.All(t => t != null))
            {
                _x = app.TraceXData.ToFlatArray();
                for (int i = 0; i < 3; i++) _traces[i] = data[i].ToFlatArray().Select(v => v - DbuvOffset).ToArray();
                _written = data;
            }
            return _traces[index];
        }

        /// <summary>Meter settings cannot change while the final measurement or a remeasure uses them.</summary>
        private void EnableMeterSettings()
        {
            bool enabled = _fmStopped.Value && _remeasStopped.Value;
            IDataDictionary d = ParentApplication.DataDictionary;
            foreach (string key in new[] { Names.BargraphState, Names.BargraphDetector, Names.BargraphLimitDisplay })
                foreach (IParameter p in (IParameterArray)d[key]) p.Enabled = enabled;
            d.SafeGet<IParameter>(Names.MeasTime).Enabled = enabled;
        }

        public void HandleContinuousModeChange(bool continuous, int suffix) { Continuous.Value = continuous; }
        public bool QueryContinuousModeChange(int suffix) { return Continuous.Value; }
        public void HandleInitImmediateScpi(int suffix) { AbortAndRestart(true); }
        public void HandleAbortScpi() { Abort(); }
        public void HandlePauseScpi() { }
        public void HandleResumeScpi() { Resume(); }
        public void UIAbortAndRestart(bool restart) { AbortAndRestart(restart); }

        public void ContMeas() { SingleOrCont(true); }
        public void SingleMeas() { SingleOrCont(false); }

        public void ResetContinuousMode() { _savedContinuous = Continuous.Value; Continuous.Value = false; }
        public void UndoContinuousMode() { Continuous.Value = _savedContinuous; }

        /// <summary>After a preset the markers are off and the EMC standard is its Preset To choice.</summary>
        public void PostPreset()
        {
            IDataDictionary d = ParentApplication.DataDictionary;
            d.SafeGet<IEnumParameter>(Names.EmcStandard).Value = d.SafeGet<IEnumParameter>(Names.EmcStandardPresetTo).Value;
            for (int n = 1; n <= 4; n++) { MarkerDataHandler.Get(n, false).On = false; MarkerDataHandler.Get(n, true).On = false; }
        }

        public void RestoreDefaultDetectors()
        {
            var detectors = ParentApplication.DataDictionary.SafeGet<IEnumParameterArray>(Names.BargraphDetector);
            for (int i = 0; i < detectors.Size; i++) detectors[i].Restore(DetectorCoupling.DefaultMeterDetector[i]);
        }

        public void SetSpan(double span)
        {
            double cf = CenterFrequency;
            DataDictionary.SafeGet<IFrequencyParameter>("Start Frequency").Value = cf - span / 2;
            DataDictionary.SafeGet<IFrequencyParameter>("Stop Frequency").Value = cf + span / 2;
        }

        public double GetSpan()
        {
            return DataDictionary.SafeGet<IFrequencyParameter>("Stop Frequency").Value - DataDictionary.SafeGet<IFrequencyParameter>("Start Frequency").Value;
        }
    }

    public class FscPreselectorCenter : CommonPreselectorCenter
    {
        public FscPreselectorCenter(IApplication app) : base(app, "FSCan scan preselector") { }
    }

    public class FreqScanViewContainer : MeasurementViewContainer
    {
        public FreqScanViewContainer(IMeasurement measurement) : base(measurement) { }
    }

    public class FreqScanExportDataPanelInfo : ExportImport.DataPanel
    {
        public FreqScanExportDataPanelInfo(IDataDictionary data, object[] args) : base(data, "Export Data", NameStrings.FreqScanExportDataType,
            NameStrings.FreqScanExportSelectedTrace, NameStrings.FreqScanExportSelectedAmptdCorr, NameStrings.FreqScanExportSelectedLimit) { View = args[0]; }
        public object View { get; }
    }

    public class FreqScanImportDataPanelInfo : ExportImport.DataPanel
    {
        public FreqScanImportDataPanelInfo(IDataDictionary data) : base(data, "Import Data", NameStrings.FreqScanImportDataType,
            NameStrings.FreqScanImportSelectedTrace, NameStrings.FreqScanImportSelectedAmptdCorr, NameStrings.FreqScanImportSelectedLimit) { }
    }
}
