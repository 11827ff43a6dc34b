// Stand-in for the host framework's application base class (Agilent.SA.Application): the mode's
// data dictionary with the framework parameters a mode reads, its measurements and the current
// one, the host-level SCPI commands, preset, state files, power-on persistents and private data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using Common.DR;
using InstrumentPlatform;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public interface IDataContainer
    {
        IDataDictionary DataDictionary { get; }
    }

    public interface IApplicationInfo { }

    public interface IApplication : IDataContainer
    {
        string Name { get; }
        IMeasurement CurrentMeasurement { get; set; }
        IMeasurement GetMeasurement(string name);
        IEnumerable<IMeasurement> AllMeasurements { get; }
        event EventHandler Presetted;
        event EventHandler MeasurementSwappedEvent;
    }

    public enum FileType { State, Trace, Data }

    public abstract class ApplicationBase : IApplication, IDisposable
    {
        private readonly DataDictionary _dictionary = new DataDictionary();
        private IMeasurement _current;
        private Hashtable _recalledPrivateData;

        protected ScpiTree _scpiTree = new ScpiTree();
        protected ScpiExtender _scpiExtender;
        protected Hashtable _sharingTable = new Hashtable();
        protected Dictionary<string, IMeasurement> _measurementContainer = new Dictionary<string, IMeasurement>();
        protected IEnumParameter _dataFormatType = new EnumParameter<DataFormatType>(true) { Key = "Data Format Type", SaveRecallType = SaveRecallType.None };
        protected IEnumParameter _byteOrder = new EnumParameter<ByteOrderType>(true) { Key = "Byte Order", SaveRecallType = SaveRecallType.None };

        protected ApplicationBase()
        {
            _scpiExtender = new ScpiExtender(_scpiTree, () => _current != null ? _current.DataDictionary : _dictionary);
            ScpiExtender.Current = _scpiExtender;
            DependencyResolver = new DependencyResolver(_dictionary);
            FrameworkParameters.AddTo(_dictionary);
            _dictionary.Add(_dataFormatType.Key, _dataFormatType);
            _dictionary.Add(_byteOrder.Key, _byteOrder);
        }

        public string ApplicationName { get; set; }
        public string Name { get { return ApplicationName; } }
        public bool HasPrivateData { get; set; }
        public int HelpContext { get; set; }
        public bool HasCustomIdn { get; set; }
        public string CustomIdn { get; set; }
        public IDataDictionary DataDictionary { get { return _dictionary; } }
        public ScpiExtender ScpiExtender { get { return _scpiExtender; } }
        public ScpiTree ScpiTree { get { return _scpiTree; } }
        public Hashtable PrivateData { get; } = new Hashtable();
        public DependencyResolver DependencyResolver { get; }
        public EventConnectionManager EventsManager { get; } = new EventConnectionManager();
        public Dictionary<DataContainerType, IDataSerializer> DataSerializers { get; } = new Dictionary<DataContainerType, IDataSerializer>();
        public object CtrlSynch { get; } = new object();
        public IEnumerable<IMeasurement> AllMeasurements { get { return _measurementContainer.Values; } }

        public event EventHandler Presetted;
        public event EventHandler MeasurementSwappedEvent;

        /// <summary>The current measurement's continuous-mode setting.</summary>
        public IBooleanParameter ContinuousMode { get { return ((MeasurementBase)CurrentMeasurement).Continuous; } }

        /// <summary>Making a measurement current starts nothing: the host's selection of a
        /// measurement (:CONFigure, a recalled state) or the initiate that asks for it does.</summary>
        public virtual IMeasurement CurrentMeasurement
        {
            get { return _current; }
            set
            {
                if (value == null) return;
                bool swapped = value != _current;
                _current = value;
                if (swapped) MeasurementSwappedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public IMeasurement GetMeasurement(string name)
        {
            return _measurementContainer.Values.FirstOrDefault(m => m.Name == name);
        }

        public void AddMeasurement(string scpiName, IMeasurement measurement) { _measurementContainer[scpiName] = measurement; }

        public void SetDefaultOrSelectedMeasurement(IMeasurement defaultMeasurement, string measName)
        {
            _current = GetMeasurement(measName ?? "") ?? defaultMeasurement;
        }

        public ArrayManager<T> GetArrayManager<T>() { return new ArrayManager<T>(); }

        public virtual void Initialize(IApplicationInfo appInfo, string measName)
        {
            Platform.Current.Container.CurrentApplication = this;
        }

        /// <summary>The host's start-up after Initialize: the SCPI tree, then the power-on
        /// persistents, then the start.</summary>
        public void BuildScpi() { AddScpi(_scpiTree); }

        public void Start()
        {
            RecallPonPersistents();
            BindPonPersistentHandlers();
            PrepareMeasurement();
            DoStart();
        }

        protected virtual void DoStart() { CurrentMeasurement.AbortAndRestart(true); }
        public virtual void PrepareMeasurement() { }
        public virtual void ReleaseMeasurement() { }
        public virtual void BindPonPersistentHandlers() { }

        /// <summary>Lets the dependency infos bring coupled parameters into line.</summary>
        protected void CoupleParameters() { DependencyResolver.AdjustAll(); }

        /// <summary>Amplitude corrections apply only while a measurement of this mode is prepared.</summary>
        protected void SetAmplitudeCorrectionStates(bool enabled)
        {
            _dictionary.SafeGet<IParameter>("AmpcorApplyCorrections").Enabled = enabled;
        }

        public ScpiNode FindOrCreateScpiNode(ScpiNode parent, string name, object unused = null)
        {
            return parent.FindChild(name) ?? parent.AddChild(name);
        }

        #region run control
        public virtual void RestartMeas() { lock (CtrlSynch) CurrentMeasurement.AbortAndRestart(true); }
        public virtual void DoAbort() { CurrentMeasurement.Abort(); }
        protected virtual void DoPause() { CurrentMeasurement.Pause(); }
        protected virtual void DoResume() { CurrentMeasurement.Resume(); }

        public virtual void ContMeas() { ((MeasurementBase)CurrentMeasurement).SingleOrCont(true); }
        public virtual void SingleMeas() { ((MeasurementBase)CurrentMeasurement).SingleOrCont(false); }

        protected void InitRestart(OverlappedOperationEvent overlappedOperationEvent)
        {
            CurrentMeasurement.AbortAndRestart(true);
            overlappedOperationEvent?.Set();
            CurrentMeasurement.WaitMeasureDone();
        }
        #endregion

        #region preset, state and persistence
        public virtual void Preset(bool ieee)
        {
            lock (CtrlSynch)
            {
                PresetDataObjects(_dictionary, SaveRecallType.Mode);
                if (ieee) ContinuousMode.Value = false;
                _dictionary.RaisePresetted();
                Presetted?.Invoke(this, EventArgs.Empty);
                CurrentMeasurement.AbortAndRestart(true);
            }
        }

        /// <summary>Restore Mode Defaults: every setting of the mode takes its default.</summary>
        public void RestoreModeDefaults()
        {
            PresetDataObjects(_dictionary, SaveRecallType.DEF);
            Preset(false);
        }

        public virtual void PresetDataObjects(IDataDictionary dictionary, SaveRecallType type)
        {
            ((DataDictionary)dictionary).PresetParameters(type);
        }

        private string PonFile { get { return Path.Combine(Platform.Current.StateFolder, ApplicationName + ".pon"); } }

        public void SavePowerOnPersistents() { Write(PonFile, _dictionary.Capture(SaveRecallType.PowerOn)); }

        protected virtual void RecallPonPersistents()
        {
            if (File.Exists(PonFile)) _dictionary.Apply((Hashtable)Read(PonFile));
        }

        protected void OnPonPersistentChanged(object sender, EventArgs e) { SavePowerOnPersistents(); }

        public virtual void SavePrivateData() { _recalledPrivateData = (Hashtable)PrivateData.Clone(); }

        public virtual void RecallPrivateData()
        {
            PrivateData.Clear();
            foreach (DictionaryEntry e in _recalledPrivateData) PrivateData[e.Key] = e.Value;
        }

        private const string MeasurementKey = "(Measurement)", PrivateKey = "(PrivateData)";

        /// <summary>Writes the settings kept in state files (save/recall type bit 1), the current
        /// measurement and the private data.</summary>
        public virtual bool SaveState(int flag, string path, FileType ftype)
        {
            foreach (IMeasurement m in AllMeasurements) ((MeasurementBase)m).PrepareSave();
            var file = new Hashtable
            {
                [ApplicationName] = _dictionary.Capture(SaveRecallType.Mode),
                [MeasurementKey] = CurrentMeasurement.ScpiName,
            };
            if (HasPrivateData)
            {
                SavePrivateData();
                file[PrivateKey] = _recalledPrivateData;
            }
            Write(path, file);
            return true;
        }

        /// <summary>Reads a state file: switches to its measurement, then recalls it.</summary>
        public void LoadState(string path)
        {
            var file = (Hashtable)Read(path);
            IMeasurement saved = GetMeasurement(file[MeasurementKey] as string ?? "");
            if (saved != null && saved != CurrentMeasurement) { CurrentMeasurement = saved; saved.AbortAndRestart(true); }
            RecallState(_dictionary, file);
        }

        public virtual void RecallState(IDataDictionary dictionary, Hashtable data)
        {
            ((DataDictionary)dictionary).Apply((Hashtable)data[ApplicationName]);
            if (HasPrivateData && data[PrivateKey] is Hashtable privateData)
            {
                _recalledPrivateData = privateData;
                RecallPrivateData();
            }
        }

        private static void Write(string path, object content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path)) new BinaryFormatter().Serialize(stream, content);
        }

        private static object Read(string path)
        {
            using (var stream = File.OpenRead(path)) return new BinaryFormatter().Deserialize(stream);
        }
        #endregion

        #region SCPI
        /// <summary>The host-level commands and the nodes every mode finds in the tree.</summary>
        protected virtual void AddScpi(ScpiTree theTree)
        {
            HostCommands.Add(this, theTree);
            foreach (string node in new[] { "CALCulate:MARKer", ":DISPlay:WINDow:TRACe", ":DISPlay:TRACe", "UNIT", "TRACe", "INPut", "[:SENSe]" })
                theTree.Root.AddChild(node);
            foreach (string node in new[] { ":CALCulate:LLINe<6>", ":CALCulate:FSCan:LLINe<6>", ":CALCulate:LIMit<6>" })
                theTree.Root.AddChild(node);
        }

        internal void RunDoPause() { DoPause(); }
        internal void RunDoResume() { DoResume(); }
        internal IEnumParameter DataFormatType { get { return _dataFormatType; } }
        internal IEnumParameter ByteOrder { get { return _byteOrder; } }
        #endregion

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A measurement's configuration.</summary>
    public class MeasConfig
    {
        public bool SupportAmpcor { get; set; }
    }

    /// <summary>Runs a measurement's initiate: the base makes the measurement current and restarts it.</summary>
    public class ConfMeas
    {
        protected IMeasurement _meas;
        protected IApplication _app;
        public ConfMeas(IMeasurement meas, IApplication app) { _meas = meas; _app = app; }
        public virtual void Initiate(OverlappedOperationEvent overlappedOperationEvent)
        {
            _app.CurrentMeasurement = _meas;
            _meas.AbortAndRestart(true);
            overlappedOperationEvent?.Set();
        }
    }

    /// <summary>Event wiring kept by the application.</summary>
    public class EventConnectionManager
    {
        public void Add(object dataObject, EventHandler handler)
        {
            if (dataObject is IDataObject d) d.ValueChanged += handler;
            else if (dataObject is IParameterArray a) a.ValueChanged += handler;
        }
    }

    /// <summary>The list buffers of one element type that the application manages.</summary>
    public class ArrayManager<T> { }
}
