// Stand-in for the EMI measurement library's shared parts (Agilent.SA.Measurements): the receiver
// measurement base with its three traces, markers and peak searches, limit lines with pass/fail
// against the trace, meter readings, the signal list, sweep control and preselector centring.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.Common.MemoryManager;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Types;
using InstrumentPlatform;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>What the EMI measurements read from and write to the mode's application.</summary>
    public interface IEMIReceiverApp : IApplication
    {
        SpannedArray<float>[] TraceData { get; set; }
        SpannedArray<double> TraceXData { get; set; }
        bool FSCTraceDataValid { get; set; }
        SpannedArray<float>[] DanTraceData { get; set; }
        bool DANTraceDataValid { get; set; }
    }

    /// <summary>Remote trace and marker access of a receiver measurement.</summary>
    public interface IBWCC
    {
        void MarkerNormalStateUIAction(int marker, bool state);
        bool MarkerNormalStateQueryUIAction(int marker);
        void markerNormalXNodeUIAction(int marker, double x);
        double markerNormalXQueryUIAction(int marker);
        double markerNormalYQueryUIAction(int marker);
        void MarkerDeltaStateUIAction(int marker, bool state);
        bool MarkerDeltaStateQueryUIAction(int marker);
        void markerDeltaXNodeUIAction(int marker, double x);
        double markerDeltaXQueryUIAction(int marker);
        double markerDeltaYQueryUIAction(int marker);
        void DoLoadTrace(EmiWhichTrace trace, ListValue data);
        ListValue TraceQueryCallback(EmiWhichTrace trace);
    }

    /// <summary>Amplitudes shown in the mode's Y-axis unit.</summary>
    internal static class Units
    {
        public static double FromDbm(IDataDictionary d, double dbm)
        {
            return YAxisConversion.ConvertFromDbm(dbm, d.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit").Value, d.SafeGet<IImpedanceParameter>("Impedance").Value);
        }

        public static double ToDbm(IDataDictionary d, double value)
        {
            return YAxisConversion.ConvertToDbm(value, d.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit").Value, d.SafeGet<IImpedanceParameter>("Impedance").Value);
        }
    }

    /// <summary>A receiver measurement: three traces in dBm over a frequency axis, markers,
    /// and the meters it reads at the centre frequency.</summary>
    public abstract class EmiMeasurement : MeasurementBase, IBWCC
    {
        protected double[] _x = new double[0];
        protected double[][] _traces = { new double[0], new double[0], new double[0] };

        protected EmiMeasurement(string name, IApplication app, MeasConfig config) : base(name, app, config)
        {
            MarkerDataHandler = new MarkerDataHandler(this);
        }

        /// <summary>Meters that follow the receiver while this measurement is current: a meter
        /// switched on, or a new centre frequency, is read at once; at a new centre frequency the
        /// peaks start afresh when the meters are set to reset on a frequency change.</summary>
        protected void KeepMetersLive()
        {
            IDataDictionary d = ParentApplication.DataDictionary;
            ((IParameterArray)d[Names.BargraphState]).ValueChanged += (s, e) => { if (ParentApplication.CurrentMeasurement == this) ReadMeters(); };
            DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency UI").ValueChanged += (s, e) =>
            {
                if (ParentApplication.CurrentMeasurement == this) ReadMeters(d.SafeGet<IBooleanParameter>(Names.ResetMaxHoldOnFreqChange)?.Value == true);
            };
        }

        public MarkerDataHandler MarkerDataHandler { get; }
        protected IEMIReceiverApp App { get { return (IEMIReceiverApp)ParentApplication; } }
        public override double[] DisplayTrace { get { return Trace(0); } }
        public double[] X { get { return _x; } }
        protected double CenterFrequency { get { return DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency UI").Value; } }

        public virtual double[] Trace(int index) { return _traces[index]; }
        protected virtual void StoreTraces() { }
        public override void PrepareSave() { for (int i = 0; i < 3; i++) _traces[i] = Trace(i); StoreTraces(); }

        protected void SetTraces(double[] x, double[] levels)
        {
            _x = x;
            for (int i = 0; i < 3; i++) _traces[i] = (double[])levels.Clone();
            StoreTraces();
        }

        public void DoLoadTrace(EmiWhichTrace which, ListValue data)
        {
            Trace(0);
            double[] values = data.Values.Select(v => Units.ToDbm(DataDictionary, v)).ToArray();
            if (_x.Length != values.Length) _x = Receiver.Frequencies(_x.FirstOrDefault(), _x.LastOrDefault(), values.Length);
            for (int i = 0; i < 3; i++) _traces[i] = Trace(i);
            _traces[(int)which] = values;
            StoreTraces();
        }

        public ListValue TraceQueryCallback(EmiWhichTrace which)
        {
            return new SAListValue(Trace((int)which).Select(v => Units.FromDbm(DataDictionary, v)).ToArray());
        }

        /// <summary>The trace level nearest to a frequency, in dBm.</summary>
        public double LevelAt(double frequency)
        {
            double[] t = Trace(0);
            if (t.Length == 0) return double.NaN;
            int best = 0;
            for (int i = 1; i < _x.Length && i < t.Length; i++) if (Math.Abs(_x[i] - frequency) < Math.Abs(_x[best] - frequency)) best = i;
            return t[best];
        }

        /// <summary>Reads the meters that are on: the receiver's level at the centre frequency, and
        /// the peak held since the last reset (or from this reading on when fresh).</summary>
        protected void ReadMeters(bool fresh = false)
        {
            IDataDictionary d = ParentApplication.DataDictionary;
            var state = d.SafeGet<IBooleanParameterArray>(Names.BargraphState);
            var current = d.SafeGet<IAmplitudeParameterArray>(Names.CurrDetectorPower);
            var bar = d.SafeGet<IAmplitudeParameterArray>(Names.CurrDetectorBarPower);
            var max = d.SafeGet<IAmplitudeParameterArray>(Names.MaxDetectorPower);
            var maxBar = d.SafeGet<IAmplitudeParameterArray>(Names.MaxDetectorBarPower);
            var maxFreq = d.SafeGet<IFrequencyParameterArray>(Names.MaxDetectorPowerFreq);
            if (state == null) return;
            double reading = Receiver.LevelAt(CenterFrequency);
            for (int i = 0; i < state.Size; i++)
            {
                current[i].Value = state[i].Value ? reading : double.NaN;
                bar[i].Value = current[i].Value;
                if (!state[i].Value || !(fresh || double.IsNaN(max[i].Value) || reading > max[i].Value)) continue;
                max[i].Value = reading;
                maxBar[i].Value = reading;
                maxFreq[i].Value = CenterFrequency;
            }
        }

        public void MarkerNormalStateUIAction(int marker, bool state) { MarkerDataHandler.SetState(marker, false, state); }
        public bool MarkerNormalStateQueryUIAction(int marker) { return MarkerDataHandler.Get(marker, false).On; }
        public void markerNormalXNodeUIAction(int marker, double x) { MarkerDataHandler.SetX(marker, false, x); }
        public double markerNormalXQueryUIAction(int marker) { return MarkerDataHandler.Get(marker, false).X; }
        public double markerNormalYQueryUIAction(int marker) { return Units.FromDbm(DataDictionary, LevelAt(MarkerDataHandler.Get(marker, false).X)); }
        public void MarkerDeltaStateUIAction(int marker, bool state) { MarkerDataHandler.SetState(marker, true, state); }
        public bool MarkerDeltaStateQueryUIAction(int marker) { return MarkerDataHandler.Get(marker, true).On; }
        public void markerDeltaXNodeUIAction(int marker, double x) { MarkerDataHandler.SetX(marker, true, x); }
        public double markerDeltaXQueryUIAction(int marker) { return MarkerDataHandler.Get(marker, true).X; }

        /// <summary>A delta marker's level relative to marker 1, in dB.</summary>
        public double markerDeltaYQueryUIAction(int marker)
        {
            return LevelAt(MarkerDataHandler.Get(marker, true).X) - LevelAt(MarkerDataHandler.Get(1, false).X);
        }
    }

    public class Marker
    {
        public bool On;
        public double X = double.NaN;
    }

    /// <summary>Four markers and four delta markers on trace 1, with the peak searches.</summary>
    public class MarkerDataHandler
    {
        private readonly EmiMeasurement _owner;
        private readonly Marker[] _normal = Enumerable.Range(0, 4).Select(i => new Marker()).ToArray();
        private readonly Marker[] _delta = Enumerable.Range(0, 4).Select(i => new Marker()).ToArray();

        public MarkerDataHandler(EmiMeasurement owner) { _owner = owner; }

        public Marker Get(int number, bool delta) { return (delta ? _delta : _normal)[number - 1]; }

        /// <summary>A marker turned on without a position goes to the trace's peak (a delta marker
        /// to marker 1).</summary>
        public void SetState(int number, bool delta, bool on)
        {
            Marker m = Get(number, delta);
            m.On = on;
            if (on && double.IsNaN(m.X)) m.X = delta ? Get(1, false).X : PeakX(Points().OrderByDescending(p => p.Value).FirstOrDefault());
            if (on && double.IsNaN(m.X)) m.X = _owner.X.FirstOrDefault();
        }

        public void SetX(int number, bool delta, double x) { Marker m = Get(number, delta); m.On = true; m.X = x; }

        private List<KeyValuePair<double, double>> Points()
        {
            double[] t = _owner.Trace(0);
            return _owner.X.Zip(t, (x, v) => new KeyValuePair<double, double>(x, v)).ToList();
        }

        private static double PeakX(KeyValuePair<double, double> p) { return p.Equals(default(KeyValuePair<double, double>)) ? double.NaN : p.Key; }

        /// <summary>The local maxima of the trace, left to right.</summary>
        private List<KeyValuePair<double, double>> Peaks()
        {
            var p = Points();
            return p.Where((pt, i) => (i == 0 || pt.Value > p[i - 1].Value) && (i == p.Count - 1 || pt.Value >= p[i + 1].Value)).ToList();
        }

        private void MoveTo(int number, bool delta, double? x)
        {
            if (x == null || double.IsNaN(x.Value))
            {
                InstrumentServiceProvider.GetService<IMessageService>()?.PostErrorMsg(ScpiStatusNumber.SettingsConflict, "No peak found");
                return;
            }
            SetX(number, delta, x.Value);
        }

        private double Level(int number, bool delta) { return _owner.LevelAt(Get(number, delta).X); }

        private void Max(int n, bool d) { MoveTo(n, d, Points().OrderByDescending(p => p.Value).Select(p => (double?)p.Key).FirstOrDefault()); }
        private void Min(int n, bool d) { MoveTo(n, d, Points().OrderBy(p => p.Value).Select(p => (double?)p.Key).FirstOrDefault()); }
        private void Next(int n, bool d) { double l = Level(n, d); MoveTo(n, d, Peaks().Where(p => p.Value < l).OrderByDescending(p => p.Value).Select(p => (double?)p.Key).FirstOrDefault()); }
        private void Left(int n, bool d) { double x = Get(n, d).X; MoveTo(n, d, Peaks().Where(p => p.Key < x).Select(p => (double?)p.Key).LastOrDefault()); }
        private void Right(int n, bool d) { double x = Get(n, d).X; MoveTo(n, d, Peaks().Where(p => p.Key > x).Select(p => (double?)p.Key).FirstOrDefault()); }

        public void PeakSearchMax(int n) { Max(n, false); }
        public void PeakSearchNext(int n) { Next(n, false); }
        public void PeakSearchNextLeft(int n) { Left(n, false); }
        public void PeakSearchNextRight(int n) { Right(n, false); }
        public void PeakSearchMin(int n) { Min(n, false); }
        public void PeakSearchDeltaMax(int n) { Max(n, true); }
        public void PeakSearchDeltaNext(int n) { Next(n, true); }
        public void PeakSearchDeltaNextLeft(int n) { Left(n, true); }
        public void PeakSearchDeltaNextRight(int n) { Right(n, true); }
        public void PeakSearchDeltaMin(int n) { Min(n, true); }
    }

    /// <summary>One limit line: frequencies, upper amplitudes (dBm), texts and a Y offset.</summary>
    public class LimitLine
    {
        public double[] X = new double[0];
        public double[] Upper = new double[0];
        public string Description = "";
        public string Comment = "";
        public double AppliedOffset;
        public bool IsEmpty { get { return Upper.Length == 0; } }

        public LimitLine Copy() { return new LimitLine { X = (double[])X.Clone(), Upper = (double[])Upper.Clone(), Description = Description, Comment = Comment, AppliedOffset = AppliedOffset }; }

        /// <summary>The limit at a frequency, linear between its points and NaN outside them; a
        /// single point holds everywhere.</summary>
        public double At(double f)
        {
            if (X.Length == 1) return Upper[0];
            if (X.Length == 0 || f < X[0] || f > X[X.Length - 1]) return double.NaN;
            for (int i = 1; i < X.Length; i++)
                if (f <= X[i]) return X[i] == X[i - 1] ? Upper[i] : Upper[i - 1] + (Upper[i] - Upper[i - 1]) * (f - X[i - 1]) / (X[i] - X[i - 1]);
            return Upper[0];
        }
    }

    /// <summary>Pass/fail of one limit line against the measurement's trace 1.</summary>
    public class EmiLimitHandler
    {
        private readonly EmiLimitUiFunctionality _limits;
        private readonly int _index;
        public EmiLimitHandler(EmiLimitUiFunctionality limits, int index) { _limits = limits; _index = index; }

        public PassFailValue PassFail
        {
            get
            {
                LimitLine line = _limits.Lines[_index];
                if (line.IsEmpty) return PassFailValue.Pass;
                double[] t = _limits.Owner.Trace(0);
                for (int i = 0; i < t.Length && i < _limits.Owner.X.Length; i++)
                    if (t[i] > line.At(_limits.Owner.X[i])) return PassFailValue.Fail;
                return PassFailValue.Pass;
            }
        }
    }

    /// <summary>The remote limit commands of a measurement: six lines, amplitudes in the Y unit.</summary>
    public class EmiLimitUiFunctionality
    {
        public EmiLimitUiFunctionality(EmiMeasurement owner)
        {
            Owner = owner;
            Lines = Enumerable.Range(0, 6).Select(i => new LimitLine()).ToArray();
            Handlers = Enumerable.Range(0, 6).Select(i => new EmiLimitHandler(this, i)).ToArray();
            YOffset = new AmplitudeParameterArray { Key = "LimitYOffset", Size = 6 };
        }

        public EmiMeasurement Owner { get; }
        public LimitLine[] Lines { get; private set; }
        public EmiLimitHandler[] Handlers { get; }
        /// <summary>The offset each line takes on its next offset update, in dB.</summary>
        public AmplitudeParameterArray YOffset { get; }
        private LimitLine Line(int n) { return Lines[n - 1]; }
        private IDataDictionary Data { get { return Owner.DataDictionary; } }

        /// <summary>Amplitudes in the Y unit; a line without its own frequencies spreads them over
        /// the trace's frequency range.</summary>
        public void UpperCommand(int n, ListValue values)
        {
            LimitLine line = Line(n);
            line.Upper = values.Values.Select(v => Units.ToDbm(Data, v)).ToArray();
            if (line.X.Length != line.Upper.Length)
                line.X = Receiver.Frequencies(Owner.X.FirstOrDefault(), Owner.X.LastOrDefault(), line.Upper.Length);
        }

        public ListValue UpperQuery(int n) { return new SAListValue(Line(n).Upper.Select(v => Units.FromDbm(Data, v)).ToArray()); }
        public int XPointsQuery(int n) { return Line(n).X.Length; }
        public int UpperPointsQuery(int n) { return Line(n).Upper.Length; }
        public void DeleteLimit(int n) { Lines[n - 1] = new LimitLine(); }
        public void DeleteAllLimits() { Lines = Lines.Select(l => new LimitLine()).ToArray(); }
        public void DescriptionCommand(int n, string text) { Line(n).Description = text; }
        public string DescriptionQuery(int n) { return Line(n).Description; }
        public void CommentCommand(int n, string text) { Line(n).Comment = text; }
        public string CommentQuery(int n) { return Line(n).Comment; }
        public void CopyLimit(int to, LimitLines from) { Lines[to - 1] = Lines[(int)from].Copy(); }

        public void BuildFromTraceEnum(int n, TraceWOAll trace)
        {
            LimitLine line = Line(n);
            line.X = (double[])Owner.X.Clone();
            line.Upper = (double[])Owner.Trace((int)trace).Clone();
            line.AppliedOffset = 0;
        }

        /// <summary>Moves the line by the change of its Y offset since the last update.</summary>
        public void UpdateOffset(int n)
        {
            LimitLine line = Line(n);
            double offset = YOffset[n - 1].Value;
            line.Upper = line.Upper.Select(v => v + offset - line.AppliedOffset).ToArray();
            line.AppliedOffset = offset;
        }
    }

    public interface ISignalListDataHandler
    {
        int Count { get; }
        void WaitTillSignalListRecallComplete();
    }

    /// <summary>The signals found in a measurement's trace: peaks 10 dB above the noise floor.</summary>
    public class SignalListDataHandler : ISignalListDataHandler
    {
        private readonly EmiMeasurement _owner;
        public SignalListDataHandler(EmiMeasurement owner) { _owner = owner; }

        public List<double> Frequencies { get; } = new List<double>();
        public int Selected { get; set; }
        public int Count { get { return Frequencies.Count; } }

        public void Update()
        {
            double floor = Platform.Current.Get("NoiseFloor") + 10;
            double[] t = _owner.Trace(0);
            Frequencies.Clear();
            for (int i = 0; i < t.Length && i < _owner.X.Length; i++)
                if (t[i] > floor && (i == 0 || t[i] > t[i - 1]) && (i == t.Length - 1 || t[i] >= t[i + 1])) Frequencies.Add(_owner.X[i]);
        }

        public void WaitTillSignalListRecallComplete() { }
        public void UpdateSignalListFirstTime() { Update(); }
        public void Clear() { Frequencies.Clear(); }

        /// <summary>With coupling to the selected signal on, the meters' centre frequency follows it.</summary>
        public void CoupleSelectedSignalToCF()
        {
            IDataDictionary d = _owner.ParentApplication.DataDictionary;
            if (d.SafeGet<IBooleanParameter>("Emi Couple Meters To Selected Signal")?.Value == true && Selected < Count)
                d.SafeGet<IFrequencyParameter>("Center Frequency UI").Value = Frequencies[Selected];
        }
    }

    /// <summary>Run control of a measurement as its sweep keys drive it.</summary>
    public class SweepControlStateFactory
    {
        private readonly MeasurementBase _owner;
        public SweepControlStateFactory(MeasurementBase owner) { _owner = owner; }

        public void DoAbortRestartUI(bool abort, bool unused, bool restartUi, bool restart)
        {
            if (abort) _owner.Abort();
            if (restart) _owner.Restart();
        }

        public void DoPauseResume(bool pause) { if (pause) _owner.Pause(); else _owner.Resume(); }
        public void DoStopMeasure() { _owner.Abort(); }
        public void DoClearAndStart() { (_owner as FreqScanMeasurement)?.SignalList.Clear(); _owner.AbortAndRestart(true); }
    }

    /// <summary>Centres the preselector on the centre frequency and keeps its adjustment.</summary>
    public class CommonPreselectorCenter
    {
        private readonly IApplication _app;
        private readonly string _who;
        public CommonPreselectorCenter(IApplication app) : this(app, "Preselector") { }
        protected CommonPreselectorCenter(IApplication app, string who) { _app = app; _who = who; }

        public void DoPreselectorCenter()
        {
            IDataDictionary d = _app.CurrentMeasurement.DataDictionary;
            double cf = d.SafeGet<IFrequencyParameter>("Center Frequency UI").Value;
            d.SafeGet<IFrequencyParameter>("Preselector Adjust").Value = Receiver.PreselectorAdjust(cf);
            InstrumentServiceProvider.GetService<IMessageService>()?.PostAdvisoryMsg(_who + " centered at " + cf.ToString("G10", CultureInfo.InvariantCulture) + " Hz");
        }
    }

    public static class LimitSwapping
    {
        /// <summary>Limit lines kept in per-MHz form follow the power-on per-MHz state.</summary>
        public static void SwapLimitsIfNeeded(this IDataDictionary data)
        {
            var perMHz = data.SafeGet<IBooleanParameter>("PerMHzState");
            var stored = data.SafeGet<IBooleanParameter>("IsLimitUpperInPerMHz");
            if (perMHz != null && stored != null && stored.Value != perMHz.Value) stored.Value = perMHz.Value;
        }

        public static void SwapApdLimitsIfNeeded(this IDataDictionary data) { SwapLimitsIfNeeded(data); }
    }
}

namespace Agilent.Common.MemoryManager
{
    /// <summary>A growable array handed out in chunks.</summary>
    public class SpannedArray<T>
    {
        private const int ChunkSize = 512;
        private T[] _items;

        public SpannedArray(int length) { _items = new T[length]; }

        /// <summary>Copies into place, growing the array when allowed.</summary>
        public void CopyFrom(T[] source, int sourceIndex, int destinationIndex, int length, bool grow)
        {
            if (grow && destinationIndex + length > _items.Length) Array.Resize(ref _items, destinationIndex + length);
            Array.Copy(source, sourceIndex, _items, destinationIndex, length);
        }

        public T[][] ToArray()
        {
            var chunks = new List<T[]>();
            for (int i = 0; i < _items.Length; i += ChunkSize) chunks.Add(_items.Skip(i).Take(ChunkSize).ToArray());
            return chunks.ToArray();
        }

        public T[] ToFlatArray() { return (T[])_items.Clone(); }
    }
}
