/*
 * Hosts the receiver application, which owns a set of measurements: frequency scan, strip chart,
 * disturbance analyzer, and, depending on platform capabilities, APD and IF monitor spectrum. It
 * routes each SCPI command, preset, pause, resume, abort and save/recall to whichever measurement
 * is current. Initialize builds the state factories, measurements, parameter sharing, events and
 * dependency resolvers in a fixed order, and AddScpi later grafts extra command nodes whose
 * handlers compare CurrentMeasurement against the stored measurement fields. Frequency-scan and
 * disturbance trace buffers live here as shared spanned arrays, so SavePrivateData and
 * RecallPrivateData can flatten and rebuild them. The flag m_measRestartTriggeredByAlign is
 * cleared on preset, recall, application switch and measurement change.
 */
using Agilent.Common;
using Agilent.Common.MemoryManager;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared.Utils;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.Apd;
using Agilent.SA.Measurements.DisturbanceAnalyzer;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Measurements.IFMonitorSpectrum;
using Agilent.SA.Measurements.StripChart;
using Agilent.SA.Measurements.Util;
using Agilent.SA.Serialize;
using Agilent.SA.SystemInternal;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.Cms;
using Keysight.Ccl.Api.Core;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Keysight.SA.InstConfInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.Instrument.Shared;
using Keysight.Ccl.Api.ScpiDataTypes;
using Keysight.SA.GpsaTypes;
using Keysight.SA.Util.Data;
using Keysight.SA.Util.Messages;
using Xsa.Measurement.Core;
using NameStrings = Agilent.SA.Measurements.FrequencyScan.NameStrings;

namespace Agilent.SA.EMIReceiver
{
    public partial class EMIReceiverApp : ApplicationBase, IEMIReceiverApp, IApplicationContainerEvents
    {
        #region private data

        /// <summary>
        /// Created and collected in InitializeModeParams, which the constructor calls, so it exists
        /// before Initialize runs.
        /// </summary>
        private CalcClimitsFail m_calcClimitsFail;
        /// <summary>
        /// The measurement fields are assigned in Initialize; the handlers below identify the
        /// active one by reference comparison with CurrentMeasurement, and the APD and IF monitor
        /// fields stay null on platforms where Initialize skips them.
        /// </summary>
        private FreqScanMeasurement m_freqScanMeasurement;
        private StripChartMeasurement m_schMeasurement;
        private DanMeasurement m_danMeasurement;
        private ApdMeasurement m_apdMeasurement;
        private MonitorSpectrumMeasurement m_IFSpectrumMeasurement;
        /// <summary>
        /// Built by InitializeParameterSharing from the base _sharingTable, after all measurements
        /// have been added.
        /// </summary>
        private ParameterSharing m_ParameterSharing;
        
        // single copy, not to be swaped
        private CommonPreselectorCenter m_commonPreselCenter;
        /// <summary>
        /// Looked up in InitializeDataObjects; its ValueChanged drives OnEmiIdnModelChanged, and
        /// Dispose unsubscribes that handler.
        /// </summary>
        private IEnumParameter m_idnModel;
        /// <summary>
        /// Registered in the data dictionary under the key ExternalGainValueSelection by
        /// InitializeModeParams; DoStart forces it back to ExtGainOff on every start.
        /// </summary>
        private IEnumParameter m_extGainValueSelect;
        /// <summary>
        /// Both list parameters are created in AddTraceDataScpi; OnFormatTypeChange and
        /// OnByteOrderChange reconfigure them, so neither handler may run before that method.
        /// </summary>
        private ListParameter m_traceResponseP;
        private ListParameter m_traceLoadP;

        // Factories
        private ModeESUBwccStateFactory m_modeESUBwccStateFactory;
        /// <summary>
        /// Kept as fields because AddScpi calls ConnectScpi on these two, and the signal-list
        /// factories are used again after InitializeParamFactory has disposed its manager.
        /// </summary>
        private BargraphStateFactory m_bargraphStateFactory;
        private EmiSignalListStateFactory m_signalListStateFactory;
        private EmiSignalListKeyStateFactory m_signalListKeyStateFactory;

        /// <summary>
        /// Created near the end of Initialize with this application's dictionary and events
        /// manager.
        /// </summary>
        private MeterMaxHoldHandler m_maxHoldHandler;

        /// <summary>
        /// Three frequency-scan traces, two disturbance-analyzer traces and one shared frequency
        /// axis; each starts with a single element and is grown by CopyFrom during recall.
        /// </summary>
        private SpannedArray<float>[] m_freqScanTraceData;
        private SpannedArray<float>[] m_danTraceData;
        private SpannedArray<double> m_freqScanTraceX;
        /// <summary>
        /// Cleared by Preset and SavePrivateData and set by RecallPrivateData; external code reads
        /// them through the FSCTraceDataValid and DANTraceDataValid properties.
        /// </summary>
        private bool m_fscTraceDataValid;
        private bool m_danTraceDataValid;
        /// <summary>
        /// One-element list used as the initial value of the trace query response element in
        /// AddTraceDataScpi.
        /// </summary>
        private SAListValue m_currentTraceValue = new SAListValue<double>(new double[] { 0.0 });

        /// <summary>
        /// Fetched from the frequency-scan dictionary at the end of Initialize and reset to false
        /// by Preset, RecallState, the CurrentMeasurement setter, AppPresetted and
        /// PostApplicationSwitched.
        /// </summary>
        private IBooleanParameter m_measRestartTriggeredByAlign;

        /// <summary>
        /// Exposes the factory built in InitializeParamFactory; it is null until Initialize has
        /// run.
        /// </summary>
        public EmiSignalListStateFactory EmiSignalListStateFactory
        {
            get
            {
                return m_signalListStateFactory;
            }
        }

        /// <summary>
        /// Raw accessors over the shared trace buffers; after SavePrivateData the entries and
        /// TraceXData are null until RecallPrivateData rebuilds them.
        /// </summary>
        public SpannedArray<float>[] TraceData
        {
            get
            {
                return m_freqScanTraceData;
            }
            set
            {
                m_freqScanTraceData = value;
            }
        }

        public SpannedArray<float>[] DanTraceData
        {
            get
            {
                return m_danTraceData;
            }
            set
            {
                m_danTraceData = value;
            }
        }

        /// <summary>
        /// Frequency axis shared by all three frequency-scan traces.
        /// </summary>
        public SpannedArray<double> TraceXData
        {
            get
            {
                return m_freqScanTraceX;
            }
            set
            {
                m_freqScanTraceX = value;
            }
        }

        /// <summary>
        /// The setters only store the flag; nothing here checks it against the buffers' contents.
        /// </summary>
        public bool FSCTraceDataValid
        {
            get
            {
                return m_fscTraceDataValid;
            }
            set
            {
                m_fscTraceDataValid = value;
            }
        }

        public bool DANTraceDataValid
        {
            get
            {
                return m_danTraceDataValid;
            }
            set
            {
                m_danTraceDataValid = value;
            }
        }
        /// <summary>
        /// Display-enable array for the frequency-scan traces, created empty at field
        /// initialization and replaceable through the setter.
        /// </summary>
        private IBooleanParameterArray m_traceDisplay = new BooleanParameterArray();
        public IBooleanParameterArray TraceDisplayFreqScan
        {
            get
            {
                return m_traceDisplay;
            }
            set
            {
                m_traceDisplay = value;
            }
        }

        /// <summary>
        /// Message service and resource manager are fetched at the end of Initialize, so SetUnit,
        /// SetUnitPower and SetInputCoupling can post errors only after that.
        /// </summary>
        private IMessageService _messageService;
        private ISAResourceManagerFactory _factory;
        private ISAResourceManager _resources;
        private IEnumParameter _antennaFactorState;
        private IAmplitudeUnitParameter _yAxisUnit;
        private IBooleanParameter _perMHzState;
        /// <summary>
        /// Cached by AddScpi from the tree; the three suffix elements are the ones the existing
        /// LLINe, FSCan:LLINe and LIMit nodes already carry, and the limit helpers bind to them.
        /// </summary>
        private ScpiNode _senseNode, _calcMarkerNode, _calcDeltamarkerNode, _calcLlinNode, _calcFscLlinNode, _calcLimNode;
        private NumericSuffixDataElement _calcLlinSuffix, _calcFscLlinSuffix, _calcLimSuffix;
        #endregion private data

        #region construction

        /// <summary>
        /// Sets identity values, creates the resource manager and the mode-level parameters, then
        /// allocates the trace buffers at length one.
        /// </summary>
        public EMIReceiverApp()
            : base()
        {
            ApplicationName = "EMIReceiver";
            HasPrivateData = true;
            HelpContext = 30034;
            
            // ApplicationName must be assigned first, because the manager is registered under that
            // name and Initialize later fetches it by the literal EMIReceiver, which matches.
            ISAResourceManagerFactory factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            // The resource catalog assembly is expected in the same directory as the executing
            // assembly.
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string resourceCatalog = System.IO.Path.Combine(assemblyPath, "Agilent.SA.EMIReceiver.ResourceCatalog.dll");
            factory.CreateResourceManager(ApplicationName, resourceCatalog);
         
            // Runs before the buffers are allocated; it touches only the data dictionary and does
            // not use them.
            InitializeModeParams();

            // Three frequency-scan trace slots, each holding a one-element array so readers never
            // see a null slot before the first scan.
            m_freqScanTraceData = new SpannedArray<float>[3];
            for (int i = 0; i < 3; i++)
            {
                m_freqScanTraceData[i] = new SpannedArray<float>(1); // length 1 at init time
            }

            // Two disturbance-analyzer trace slots, initialized the same way.
            m_danTraceData = new SpannedArray<float>[2];
            for (int i = 0; i < 2; i++)
            {
                m_danTraceData[i] = new SpannedArray<float>(1); // length 1 at init time
            }

            m_freqScanTraceX = new SpannedArray<double>(1); // length 1 at init time
        }

        

		/// <summary>
		/// Each measurement gets its own configuration with amplitude corrections supported;
		/// Initialize calls this once per measurement instead of sharing one instance.
		/// </summary>
		private MeasConfig CreateMeasConfig()
		{
			MeasConfig cfg = new MeasConfig();			
			cfg.SupportAmpcor = true;
			return cfg;
		}

		#endregion construction

		#region helper functions

        /// <summary>
        /// Compares the licensed product family with one specific family value; DoStart uses this
        /// to enable the preselector state.
        /// </summary>
        private bool IsEMIReceiverProductFamily()
        {
            return LicenseUtil.InstrumentProductFamily == ProductFamilyEnum.E7774A;
        }


        /// <summary>
        /// Wraps only the first entry of the container that is a MeasurementBase in an EmiConfMeas,
        /// registers its Initiate as an overlapped INITiate:FSCan command, and then returns.
        /// </summary>
        private void AddEMIConfInitNode()
        {
            foreach (KeyValuePair<string, IMeasurement> pair in _measurementContainer)
            {
                MeasurementBase measBase = pair.Value as MeasurementBase;

                if (measBase != null)
                {
                    EmiConfMeas measInit = new EmiConfMeas(measBase, this);
                    // The overlapped action hands Initiate an OverlappedOperationEvent, which
                    // DoInitRestartInt signals once the restart has been issued.
                    OverlappedOperationUIAction scpiAction =
                        new OverlappedOperationUIAction(
                                          new DoInitRestartDelegate(measInit.Initiate),
                                          null,
                                          new IScpiSetting[] { OverlappedOperationEventDataElement.Instance }
                                         );

                    ScpiCommand scpiCommand = new ScpiCommand( null, scpiAction);
                   
                    _scpiTree.AddNodeToRoot("INITiate:FSCan", scpiCommand, null);               

                    // The early return keeps INITiate:FSCan from being added to the root more than
                    // once; which measurement is wrapped depends on the container's enumeration
                    // order.
                    return;
                }
            }
        }
        #endregion helper functions

        #region implementation of IEMIReceiverApp interface
        #endregion implementation of IEMIReceiverApp interface

        #region implementation of ApplicationBase virtual functions

        /// <summary>
        /// Chooses a custom identification string from the IdnModel value and the platform's
        /// maximum frequency; any model not listed clears HasCustomIdn so the standard identity is
        /// reported.
        /// </summary>
        public void OnEmiIdnModelChanged(object sender, EventArgs e)
        {
            // The platform database must hold a boxed double under FreqMax, or the unboxing cast
            // below throws.
            Hashtable platformInfo = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");

            double freqMax = (Double)platformInfo["FreqMax"];

            // The default label sits first, but C# matches by value, so the three model cases are
            // still reached.
            switch ((IdnModel)(m_idnModel.Value))
            {
                default:
                    this.HasCustomIdn = false;
                    break;

                case IdnModel.ESU:
                    this.HasCustomIdn = true;
                    // The thresholds are checked from highest to lowest; for example, a FreqMax of
                    // 30e9 fails the 40e9 test and passes the 27e9 test, selecting the middle
                    // string.
                    if (freqMax >= 40e9)
                        this.CustomIdn = "Rohde&Schwarz,ESU-40,000000/000,99.99";
                    else if (freqMax >= 27e9)
                        this.CustomIdn = "Rohde&Schwarz,ESU-26,000000/000,99.99";
                    else
                        this.CustomIdn = "Rohde&Schwarz,ESU-8,000000/000,99.99";
                    break;

                case IdnModel.ESL:
                    this.HasCustomIdn = true;
                    // This model has only two ranges: a FreqMax of 7e9 or more selects the first
                    // string, and anything lower selects the second.
                    if (freqMax >= 7e9)
                        this.CustomIdn = "Rohde&Schwarz,ESL-6,000000/000,99.99";
                    else
                        this.CustomIdn = "Rohde&Schwarz,ESL-3,000000/000,99.99";
                    break;

                case IdnModel.ESR:
                    this.HasCustomIdn = true;
                    // A FreqMax of 8e9 selects the middle string, because it is below 27e9 but
                    // reaches the 8e9 threshold.
                    if (freqMax >= 27e9)
                        this.CustomIdn = "Rohde&Schwarz,ESR-26,000000/000,99.99";
                    else if (freqMax >= 8e9)
                        this.CustomIdn = "Rohde&Schwarz,ESR-8,000000/000,99.99";
                    else
                        this.CustomIdn = "Rohde&Schwarz,ESR-3,000000/000,99.99";

                    break;
            }
        }

        /// <summary>
        /// Sets up the mode-wide objects the constructor needs before any measurement exists: the
        /// limits-fail calculation, the common preselector center, the external gain selector and
        /// the global support states.
        /// </summary>
        private void InitializeModeParams()
        {
            m_calcClimitsFail = new CalcClimitsFail(this);
            m_calcClimitsFail.InitializeDataObject();
            // Collecting with this application and the SCPI extender makes the calc object's data
            // and commands part of this mode.
            DataCollector.Collect(m_calcClimitsFail, this
							, false, ScpiExtender);

            m_commonPreselCenter = new CommonPreselectorCenter(this);

            // The parameter is built standalone, then given a key, a default and a save/recall
            // type before being added to the dictionary.
            m_extGainValueSelect =
                           new EnumParameter<ExtGain>(
                               false,
                                   null
                              );
            m_extGainValueSelect.Key = "ExternalGainValueSelection";
            m_extGainValueSelect.DefaultValue = ExtGain.ExtGainOff;
            // Value is set from DefaultValue so the parameter starts at ExtGainOff before any
            // preset runs.
            m_extGainValueSelect.Value = m_extGainValueSelect.DefaultValue;
            // SaveRecallType 22 has bit 0 clear (22 & 1 == 0), so BindPonPersistentHandlers does
            // not attach the persistence handler to this parameter.
            m_extGainValueSelect.SaveRecallType = 22;
            DataDictionary.Add("ExternalGainValueSelection",
                        m_extGainValueSelect);

            // re-use of common stuff
            GlobalStateUtility.InitGlobalCenterFrequencySupportedState(DataDictionary);
            GlobalStateUtility.InitGlobalEMCStandardSupportedState(DataDictionary);
        }

        /// <summary>
        /// Must run after every measurement has been added in Initialize, because the sharing table
        /// covers the measurements' parameters.
        /// </summary>
        private void InitializeParameterSharing()
        {
            m_ParameterSharing = new ParameterSharing(this, _sharingTable);
            m_ParameterSharing.AddCommonParams();
        }

        /// <summary>
        /// Registers every dependency rule with the resolver; Initialize calls
        /// DependencyResolver.Init right after, so rules added after that point are not part of the
        /// initial resolution.
        /// </summary>
        protected virtual void AddDependencyInfos()
        {
            // The PureSuperiorDepInfo entries pair with the dependent rule that follows them for
            // the same key, such as the table editor state before the correction state.
            DependencyResolver.Add(new PresetEventDepInfo(this));
            DependencyResolver.Add(new PureSuperiorDepInfo(DataDictionary, "AmpcorTableEditorState", false));
            DependencyResolver.Add(new CorrectionStateDepInfo(DataDictionary));

            // Dependency for Calculate Climits Fail
            DependencyResolver.Add(new ApplyCorrectionsDepInfo(DataDictionary));
            DependencyResolver.Add(new PureSuperiorDepInfo(DataDictionary, "AmpcorGroupTableEditorState", false));
            DependencyResolver.Add(new CorrectionGroupStateDepInfo(DataDictionary));

            DependencyResolver.Add(new PureSuperiorDepInfo(DataDictionary, "AmpcorAntennaUnit", false));
            DependencyResolver.Add(new PureSuperiorArrayDepInfo(DataDictionary, "AmpcorGroupRangeAntUnit"));
            DependencyResolver.Add(new CorrectionGroupAntennaUnitDepInfo(DataDictionary));

			DependencyResolver.Add(new AntennaUnitDepInfo(DataDictionary));
			DependencyResolver.Add(new YAxisUnitsDepInfo(DataDictionary));
			DependencyResolver.Add(new CoupleMetersToSignalDepInfo(DataDictionary));
			DependencyResolver.Add(new CoupleMetersToMarkerDepInfo(DataDictionary));
            DependencyResolver.Add(new Measurements.EMIReceiver.LISNTypeDepInfo(DataDictionary));
            DependencyResolver.Add(new LISNUserPortLineDepInfo(DataDictionary));
            DependencyResolver.Add(new LISNPEDepInfo(DataDictionary));
            DependencyResolver.Add(new LISNHighPassDepInfo(DataDictionary));

            // Reads the child dictionary stored under FSCan, so this method must run after the
            // frequency-scan measurement has been added in Initialize.
            DependencyResolver.Add(new Measurements.EMIReceiver.RemeasStoppedDepInfo(DataDictionary["FSCan"] as DataDictionary));
            DependencyResolver.Add(new PureSuperiorDepInfo(DataDictionary, "PerMHzState", false));
        }

        /// <summary>
        /// Hooks dictionary preset, measurement swap, application preset and container switch
        /// notifications; Dispose unhooks the first three.
        /// </summary>
        private void InitializeEvents()
        {
            IApplicationContainer _appContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();

            ((ISaveRecallable)DataDictionary).Presetted += DataDictionary_Presetted;
            MeasurementSwappedEvent += MeasurementSwapped;
            Presetted += AppPresetted;
            // Advising only PostApplicationSwitched means this container delivers that
            // notification to the handler below.
            _appContainer.Advise(this, ContainerEventType.PostApplicationSwitched);
        }

        /// <summary>
        /// Walks the dictionary tree recursively and attaches OnPonPersistentChanged to every
        /// parameter, and every element of every parameter array, whose SaveRecallType has bit 0
        /// set.
        /// </summary>
        private void BindPonPersistentHandlers(IDataDictionary dictionary)
        {
            foreach (DictionaryEntry pair in dictionary)
            {
                IParameter param = pair.Value as IParameter;
                // For example, a SaveRecallType of 23 has bit 0 set and is bound, while 22 is
                // skipped.
                if (param != null && (((ISetting)param).SaveRecallType & 1) != 0)
                {
                    //cannot do as Signal List is lit and not data and limit table is updated differently
                    if ( !pair.Key.ToString().Contains("Signal List") && !pair.Key.ToString().Contains("Disturbance"))
                    {
                        EventHandler eh = new EventHandler(OnPonPersistentChanged);
                        // Removing before adding keeps a single subscription when the binding pass
                        // is repeated; a new delegate with the same target and method compares
                        // equal to the one removed.
                        param.ValueChanged -= eh;
                        param.ValueChanged += eh;
                    }
                }
                IParameterArray paramArray = pair.Value as IParameterArray;
                if (paramArray != null && (((ISetting)paramArray).SaveRecallType & 1) != 0)
                {
                    //cannot do as Signal List is lit and not data and limit table is updated differently
                    if (!pair.Key.ToString().Contains("Signal List") && !pair.Key.ToString().Contains("Disturbance"))
                    {
                        EventHandler eh = new EventHandler(OnPonPersistentChanged);
                        // Handlers go on each element, so changing any single entry of the array
                        // triggers persistence.
                        foreach (IParameter paramElement in paramArray)
                        {
                            paramElement.ValueChanged -= eh;
                            paramElement.ValueChanged += eh;
                        }
                    }
                }
                IDataDictionary childDict = pair.Value as IDataDictionary;
                if (childDict != null)
                {
                    // Child dictionaries, including measurement dictionaries, are visited
                    // regardless of their own SaveRecallType, so nested parameters are bound by
                    // their own flags.
                    BindPonPersistentHandlers(childDict);
                }
            }
        }

        /// <summary>
        /// Amplitude-correction states are switched on after the base preparation and off again in
        /// ReleaseMeasurement, so the two calls must stay paired.
        /// </summary>
        public override void PrepareMeasurement()
        {
            base.PrepareMeasurement();
            this.SetAmplitudeCorrectionStates(true);
        }

        public override void ReleaseMeasurement()
        {
            base.ReleaseMeasurement();
            this.SetAmplitudeCorrectionStates(false); 
        }

        /// <summary>
        /// Public entry point that starts the recursive binding pass at the application's root
        /// dictionary.
        /// </summary>
        public override void BindPonPersistentHandlers()
        {
            BindPonPersistentHandlers(this.DataDictionary);
        }

        /// <summary>
        /// Resumes the current measurement first, then, under CtrlSynch, uses each measurement's
        /// own UI restart path; others use the base AbortAndRestart.
        /// </summary>
        public override void RestartMeas()
        {
            CurrentMeasurement.Resume();
            // The lock serializes the restart with other code that holds CtrlSynch.
            lock (CtrlSynch)
            {
                if (CurrentMeasurement == m_freqScanMeasurement)
                {
                    m_freqScanMeasurement.UIAbortAndRestart(true);
                }
                else if (CurrentMeasurement == m_schMeasurement)
                {
                    m_schMeasurement.UiAbortAndRestart();
                }
                else if (CurrentMeasurement == m_danMeasurement)
                {
                    m_danMeasurement.UiAbortAndRestart();
                }
                else
                {
                    CurrentMeasurement.AbortAndRestart(true);
                }
            }
        }

        /// <summary>
        /// A DEF-type preset also stores the power-on persistent values, so they match the freshly
        /// defaulted state.
        /// </summary>
        public override void PresetDataObjects(IDataDictionary dictionary, SaveRecallType type)
        {
            base.PresetDataObjects(dictionary, type);
            if (type == SaveRecallType.DEF)
            {
                this.SavePowerOnPersistents();
            }
        }

        /// <summary>
        /// Resets scan bookkeeping and sweep control, runs the base preset, then restores
        /// signal-list coupling and default detectors; any exception is shown in a message box
        /// rather than propagated.
        /// </summary>
        public override void Preset(bool ieee)
        {
            try
            {
                // reset the Fsc trace data validity
                if (CurrentMeasurement != m_freqScanMeasurement)
                {
                    m_fscTraceDataValid = false;
                }

                // reset the DAN trace data validity
                m_danTraceDataValid = false;
                // DoPreset is set before the base preset so the frequency-scan measurement knows
                // the coming parameter changes come from a preset.
                m_freqScanMeasurement.DoPreset = true;
                m_measRestartTriggeredByAlign.Value = false;
                // Sweep control is aborted and the UI restarted before anything is reset, matching
                // the call RecallState makes when a scan is stopped.
                m_freqScanMeasurement.SweepControlStateFactory.DoAbortRestartUI(true, false, true, false);
                                                               
                // On an IEEE preset, continuous mode is reset around the base preset and restored
                // afterwards, and the strip chart and disturbance analyzer are left stopped.
                if (ieee)
                {
                    m_freqScanMeasurement.ResetContinuousMode();
                    base.Preset(ieee);
                    m_freqScanMeasurement.UndoContinuousMode();
                    m_schMeasurement.IsStop = true;
                    if (m_danMeasurement != null)
                    {
                        m_danMeasurement.IsStop = true;
                    }
                }
                else
                {
                    base.Preset(ieee);
                }
                // Waits for the signal-list recall started by the preset before coupling the
                // selected signal to center frequency, so coupling sees the recalled list.
                m_freqScanMeasurement.SignalListDataHandler.WaitTillSignalListRecallComplete();
                ((SignalListDataHandler)m_freqScanMeasurement.SignalListDataHandler).CoupleSelectedSignalToCF();
                m_freqScanMeasurement.RestoreDefaultDetectors();
                if (m_danMeasurement != null)
                {
                    m_danMeasurement.ClearTraces();
                }
            }
            catch (Exception ex)
            {
                // Errors surface as a dialog showing the exception text; the caller sees a normal
                // return.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Pauses the current measurement through its own mechanism: frequency scan handles the
        /// SCPI pause and pauses its sweep, APD pauses its sweep, the disturbance analyzer pauses
        /// itself, and others use the base.
        /// </summary>
        protected override void DoPause()
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.HandlePauseScpi();
                m_freqScanMeasurement.SweepControlStateFactory.DoPauseResume(true);
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                m_apdMeasurement.SweepControlStateFactory.DoPauseResume(true);
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.DoPause();
            }
            else
            {
                base.DoPause();
            }
        }

        /// <summary>
        /// Resume mirrors DoPause except for the strip chart, which has no pause branch and is
        /// restarted instead.
        /// </summary>
        protected override void DoResume()
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.HandleResumeScpi();
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_schMeasurement.DoRestart();
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                m_apdMeasurement.SweepControlStateFactory.DoPauseResume(false);
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.DoResume();
            }
            else
            {
                base.DoResume();
            }
        }

        /// <summary>
        /// Event unhooking happens only for an explicit dispose, and the base dispose always runs
        /// last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.MeasurementSwappedEvent -= MeasurementSwapped;
                this.Presetted -= AppPresetted;
                // DataDictionary is null-checked before unhooking its Presetted event.
                if (this.DataDictionary != null)
                {
                    ((ISaveRecallable)this.DataDictionary).Presetted -= DataDictionary_Presetted;
                }

                
                if (m_idnModel != null)
                {
                    m_idnModel.ValueChanged -= OnEmiIdnModelChanged;  // grab the event at runtime so we can remove the event
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Continuous mode is routed to each measurement's own handler; the disturbance analyzer's
        /// second argument is false here and true in SetContinuousMode.
        /// </summary>
        public override void ContMeas()
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.ContMeas();
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_schMeasurement.HandleContinuousModeChange(true);
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.HandleContinuousModeChange(true, false);
            }
            else
            {
                base.ContMeas();
            }
        }

        /// <summary>
        /// Single mode mirrors ContMeas, passing false to the strip-chart and disturbance-analyzer
        /// continuous-mode handlers.
        /// </summary>
        public override void SingleMeas()
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.SingleMeas();
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_schMeasurement.HandleContinuousModeChange(false);
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.HandleContinuousModeChange(false, false);
            }
            else
            {
                base.SingleMeas();
            }
        }

        /// <summary>
        /// Builds the application in a fixed order: base, state factories, data object lookups,
        /// measurements, default measurement, model handling, sharing, events, dependencies, meter
        /// handler, correction serializer, then services.
        /// </summary>
        public override void Initialize(IApplicationInfo appInfo, string measName)
        {
            // Both capability flags are read before base.Initialize and decide which optional
            // measurements are created below.
            Hashtable platformInfo = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            bool ApdAvailable = platformInfo.SafeGet<bool>("ApdAvailable");
            bool TdscReady = FpgaUtil.TimeDomainScanFpgaIsLoaded;

            // The base must initialize first, because the factories and lookups that follow use
            // the data dictionary and SCPI extender it prepares.
            base.Initialize(appInfo, measName);
            InitializeParamFactory();

            // Fetches m_idnModel and the unit parameters; the model event hookup below depends on
            // m_idnModel being set here.
            InitializeDataObjects();

            AssemblySettings asmSettings = new AssemblySettings();
            string appVersion = asmSettings["ApplicationVersion"];
            // The key path combines a fixed prefix with the ApplicationVersion assembly setting,
            // for example EMIReceiver.X when that setting is X, and every measurement is bound to
            // the same path.
            string relativeKeyPath = "EMIReceiver." + appVersion;
            
            m_freqScanMeasurement = new FreqScanMeasurement("FSCan",this,CreateMeasConfig());

            // The IF monitor measurement is constructed whenever the time-domain scan FPGA is
            // loaded, but it is added to the container only if APD is also available.
            if (TdscReady)
            {
                m_IFSpectrumMeasurement =
                    new MonitorSpectrumMeasurement("MONitor", this,CreateMeasConfig());
                m_IFSpectrumMeasurement.ConstructRelationWithMac(relativeKeyPath);
            }
           
            // The frequency-scan measurement is added first, ahead of the strip chart, APD and
            // disturbance analyzer.
            m_freqScanMeasurement.ConstructRelationWithMac(relativeKeyPath);
            AddMeasurement(m_freqScanMeasurement.ScpiName, m_freqScanMeasurement);
            m_schMeasurement = new StripChartMeasurement("SCHart", this,CreateMeasConfig());
            m_schMeasurement.ConstructRelationWithMac(relativeKeyPath);
            AddMeasurement(m_schMeasurement.ScpiName, m_schMeasurement);

            // Without APD support m_apdMeasurement stays null, and the IF monitor measurement, if
            // built, is not added.
            if (ApdAvailable)
            {
                if (TdscReady)
                {
                    AddMeasurement(m_IFSpectrumMeasurement.ScpiName, m_IFSpectrumMeasurement);
                }

                m_apdMeasurement =
                    new ApdMeasurement("APD", this, CreateMeasConfig());
                m_apdMeasurement.ConstructRelationWithMac(relativeKeyPath);
                AddMeasurement(m_apdMeasurement.ScpiName, m_apdMeasurement);
            }

            // The disturbance analyzer is always created, although several handlers still
            // null-check it.
            m_danMeasurement =
                new DanMeasurement("DANalyzer", this,CreateMeasConfig());
            m_danMeasurement.ConstructRelationWithMac(relativeKeyPath);
            AddMeasurement(m_danMeasurement.ScpiName, m_danMeasurement);

            
            // The frequency scan is the fallback when measName does not select another
            // measurement.
            SetDefaultOrSelectedMeasurement(m_freqScanMeasurement, measName);

            // The signal-list key factory starts on the frequency-scan handler; MeasurementSwapped
            // changes it as measurements switch.
            m_signalListKeyStateFactory.SetSignalListDataHandler((SignalListDataHandler)m_freqScanMeasurement.SignalListDataHandler);
            // Idn Model Monitoring
            m_idnModel.ValueChanged += OnEmiIdnModelChanged;
            // A direct call with null arguments applies the current model immediately, since
            // subscribing alone reacts only to later changes.
            this.OnEmiIdnModelChanged(null, null);

            // Sharing and events are set up only after all measurements exist and the default is
            // selected.
            InitializeParameterSharing();
            InitializeEvents();

           
            // Rules are added and the resolver initialized after the measurements, because some
            // rules read measurement dictionaries.
            AddDependencyInfos();
            DependencyResolver.Init();

            // for max meter handler
            m_maxHoldHandler = new MeterMaxHoldHandler(this.DataDictionary, this, this.EventsManager);

            // Add since private data for emi correction are saved in real docking dataSerializer  
            DataSerializers.Add(DataContainerType.Collection, new EmiCorrectionDataSerializer(this));

            // The serializer is read back by type so its dictionary can be redirected to the
            // system application's dictionary before loading.
            EmiCorrectionDataSerializer dataSerializer =
                DataSerializers[DataContainerType.Collection] as EmiCorrectionDataSerializer;

            if (dataSerializer != null)
            {
                ISystemApplication _sysApp =
                        InstrumentServiceProvider.GetService<ISystemApplication>();

                if (_sysApp != null)
                {
                    IDataContainer dataContainer =
                        _sysApp as IDataContainer;

                    IDataDictionary dataD =
                        dataContainer.DataDictionary;

                    // If the system application service is missing, LoadData runs against whatever
                    // dictionary the serializer was built with.
                    dataSerializer.DataDictionary = dataD;
                }
                dataSerializer.LoadData();
            }

            // Read only here, so the Preset, RecallState and CurrentMeasurement setters that use
            // it expect Initialize to have completed.
            m_measRestartTriggeredByAlign = m_freqScanMeasurement.DataDictionary.SafeGet<IBooleanParameter>(NameStrings.MeasRestartTriggeredByAlign);

            _messageService =
                InstrumentServiceProvider.GetService<IMessageService>();

            // Fetch an factory instance from the Kernel Services (IOC Container)
            _factory =
                InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();

            // Load an existing resource manager instance
            _resources =
                _factory.GetResourceManager("EMIReceiver");
        }

        /// <summary>
        /// Looks up four parameters by key; SafeGet is used for every lookup, so the keys must
        /// already exist in the base dictionary.
        /// </summary>
        private void InitializeDataObjects()
        {
            this.m_idnModel = DataDictionary.SafeGet<IEnumParameter>(Names.IdnModel);
            _antennaFactorState = DataDictionary.SafeGet<IEnumParameter>("AmpcorAntennaFactorState");
            _yAxisUnit = DataDictionary.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
            _perMHzState = DataDictionary.SafeGet<IBooleanParameter>("PerMHzState");
        }

        /// <summary>
        /// Flattens each trace buffer into jagged arrays stored in PrivateData, lets the base
        /// persist them, then drops the buffers and marks both trace sets invalid.
        /// </summary>
        public override void SavePrivateData()
        {
            this.PrivateData.Clear();
            // ToArray yields chunks, which RecallPrivateData concatenates back in the same order.
            double[][] fscTa = m_freqScanTraceX.ToArray();
            float[][] fscTd1 = m_freqScanTraceData[0].ToArray();
            float[][] fscTd2 = m_freqScanTraceData[1].ToArray();
            float[][] fscTd3 = m_freqScanTraceData[2].ToArray();
            this.PrivateData.Add("m_freqScanTraceX", fscTa);
            this.PrivateData.Add("m_freqScanTraceData1", fscTd1);
            this.PrivateData.Add("m_freqScanTraceData2", fscTd2);
            this.PrivateData.Add("m_freqScanTraceData3", fscTd3);
            float[][] danTd1 = m_danTraceData[0].ToArray();
            float[][] danTd2 = m_danTraceData[1].ToArray();
            this.PrivateData.Add("m_danTraceData1", danTd1);
            this.PrivateData.Add("m_danTraceData2", danTd2);
            // The base save must run while the arrays are still present in PrivateData and before
            // the buffers are released.
            base.SavePrivateData();

            // set trace data to null to free memory on the instrument
            for (int i = 0; i < 3; i++)
            {
                // Dispose the SpannedArray for release hy heap
                m_freqScanTraceData[i] = null;
            }

            for (int i = 0; i < 2; i++)
            {
                m_danTraceData[i] = null;
            }

            m_freqScanTraceX = null;
            // Both flags are false after a save, so trace data is not treated as current until
            // RecallPrivateData sets them.
            m_fscTraceDataValid = false;
            m_danTraceDataValid = false;

        }

        /// <summary>
        /// Rebuilds fresh one-element buffers, lets the base reload PrivateData, then appends each
        /// stored chunk and marks both trace sets valid.
        /// </summary>
        public override void RecallPrivateData()
        {
            // Initialize SpannedArray to trun off reaster
            m_freqScanTraceData = new SpannedArray<float>[3];
            for (int i = 0; i < 3; i++)
            {
                m_freqScanTraceData[i] = new SpannedArray<float>(1); // length 1 at init time
            }
            m_freqScanTraceX = new SpannedArray<double>(1); // length 1 at init time

            // initialize dan trace data to length 1
            m_danTraceData = new SpannedArray<float>[2];
            for (int i = 0; i < 2; i++)
            {
                m_danTraceData[i] = new SpannedArray<float>(1); // length 1 at init time
            }


            // The base recall must come after the buffers are recreated and before the loops,
            // which read the arrays it restores.
            base.RecallPrivateData();

            // k is the running destination offset: chunks of 3 and 5 values copy to offsets 0 and
            // 3, leaving k at 8, and each trace resets k to 0.
            int k = 0;
            foreach (double[] dd in (double[][])base.PrivateData["m_freqScanTraceX"])
            {
                m_freqScanTraceX.CopyFrom(dd, 0, k, dd.Length, true);
                k += dd.Length;
            }

            k = 0;
            foreach (float[] dd in (float[][])base.PrivateData["m_freqScanTraceData1"])
            {
                m_freqScanTraceData[0].CopyFrom(dd, 0, k, dd.Length, true);
                k += dd.Length;
            }
            k = 0;
            foreach (float[] dd in (float[][])base.PrivateData["m_freqScanTraceData2"])
            {
                m_freqScanTraceData[1].CopyFrom(dd, 0, k, dd.Length, true);
                k += dd.Length;
            }
            k = 0;
            foreach (float[] dd in (float[][])base.PrivateData["m_freqScanTraceData3"])
            {
                m_freqScanTraceData[2].CopyFrom(dd, 0, k, dd.Length, true);
                k += dd.Length;
            }

            k = 0;
            foreach (float[] dd in (float[][])base.PrivateData["m_danTraceData1"])
            {
                m_danTraceData[0].CopyFrom(dd, 0, k, dd.Length, true);
                k += dd.Length;
            }
            k = 0;
            foreach (float[] dd in (float[][])base.PrivateData["m_danTraceData2"])
            {
                m_danTraceData[1].CopyFrom(dd, 0, k, dd.Length, true);
                k += dd.Length;
            }
            // Both flags are set to true regardless of how many chunks were recalled.
            m_fscTraceDataValid = true;
            m_danTraceDataValid = true;
        }

        /// <summary>
        /// Resets external-gain parameters, assigns numeric suffix 2 to the top-level SCPI roots
        /// that lack one, enables the preselector on one product family, couples parameters, and
        /// then calls the base start.
        /// </summary>
        protected override void DoStart()
        {
            // Among the external-gain amounts, only the preamp value stays enabled; each lookup
            // uses as, so a parameter of another type is skipped.
            IRelativeAmplitudeParameter extPreampParam = DataDictionary["ExtGainPreampDb"] as IRelativeAmplitudeParameter;
            if (extPreampParam != null)
            {
                extPreampParam.Enabled = true;
            }

            IRelativeAmplitudeParameter extMsParam = DataDictionary["ExtGainMsDb"] as IRelativeAmplitudeParameter;
            if (extMsParam != null)
            {
                extMsParam.Enabled = false;
            }
            IRelativeAmplitudeParameter extBtsParam = DataDictionary["ExtGainBtsDb"] as IRelativeAmplitudeParameter;
            if (extBtsParam != null)
            {
                extBtsParam.Enabled = false;
            }
            IRelativeAmplitudeParameter extMsLossParam = DataDictionary["ExtGainMsLossDb"] as IRelativeAmplitudeParameter;
            if (extMsLossParam != null)
            {
                extMsLossParam.Enabled = false;
            }

            IRelativeAmplitudeParameter extBtsLossParam = DataDictionary["ExtGainBtsLossDb"] as IRelativeAmplitudeParameter;
            if (extBtsLossParam != null)
            {
                extBtsLossParam.Enabled = false;
            }
            // Both the dictionary ExtGainEnum and the mode selector are forced to ExtGainOff at
            // start.
            IEnumParameter extGainEnumParam = DataDictionary["ExtGainEnum"] as IEnumParameter;
            if (extGainEnumParam != null)
            {
                extGainEnumParam.Value = ExtGain.ExtGainOff;
            }


            m_extGainValueSelect.Value = ExtGain.ExtGainOff;
          
            // done this way to support the per segment COMMENT and DESCRIPTION
            NumericSuffixDataElement ns2 = new NumericSuffixDataElement(2);
            // A suffix already set on a node is kept; only nodes without one receive the shared
            // suffix element with value 2.
            ScpiNode scpiRoot = FindOrCreateScpiNode(this._scpiTree.Root, "DISPlay");
            if (scpiRoot.NumericSuffix == null)
                scpiRoot.NumericSuffix = ns2;
            // WINDow is looked up beneath DISPlay without creating it, so this expects the base
            // tree to define it.
            ScpiNode windowChild = scpiRoot.FindChild("WINDow");
            if (windowChild.NumericSuffix == null)
                windowChild.NumericSuffix = ns2;

            ScpiNode senseChild = FindOrCreateScpiNode(this._scpiTree.Root, "[SENSe]");
            if (senseChild.NumericSuffix == null)
                senseChild.NumericSuffix = ns2;

            ScpiNode calcChild = FindOrCreateScpiNode(this._scpiTree.Root, "CALCulate");
            if (calcChild.NumericSuffix == null)
                calcChild.NumericSuffix = ns2;

            ScpiNode unitChild = FindOrCreateScpiNode(this._scpiTree.Root, "UNIT");
            if (unitChild.NumericSuffix == null)
                unitChild.NumericSuffix = ns2;

            ScpiNode inputChild = FindOrCreateScpiNode(this._scpiTree.Root, "INPut");
            if (inputChild.NumericSuffix == null)
                inputChild.NumericSuffix = ns2;

            // The preselector state is enabled only on this product family and only if it was
            // disabled.
            if (IsEMIReceiverProductFamily())
            {
                var emiPreselectorState = DataDictionary.SafeGet<IBooleanParameter>("EMIPreselectorState");
                if (!emiPreselectorState.Enabled)
                    emiPreselectorState.Enabled = true;
            }

            // Coupling runs before base.DoStart, so the start sees coupled values.
            CoupleParameters();
            base.DoStart();
        }

        /// <summary>
        /// For the disturbance analyzer, the save type of its data trace and current segment
        /// depends on whether the path contains .state (0) or not (22); other measurements save
        /// unchanged.
        /// </summary>
        public override bool SaveState(int flag, string path, FileType ftype)
        {
            if (CurrentMeasurement == m_danMeasurement)
            {
                var data = m_danMeasurement.DataDictionary.SafeGet<SAListParameterArray<float>>(Measurements.DisturbanceAnalyzer.NameStrings.DataTrace);
                var curSeg = m_danMeasurement.DataDictionary.SafeGet<IIntParameterArray>(Measurements.DisturbanceAnalyzer.NameStrings.CurrentSegment);
                if (path.Contains(".state"))
                {
                    data.SaveRecallType = 0;
                    curSeg.SaveRecallType = 0;
                }
                else
                {
                    data.SaveRecallType = 22;
                    curSeg.SaveRecallType = 22;

                }
            }
            return base.SaveState(flag, path, ftype);
        }

		public override void RecallState(IDataDictionary dictionary, Hashtable data)
		{
			// The flag is cleared before the base recall applies the saved state.
			m_measRestartTriggeredByAlign.Value = false;
			base.RecallState(dictionary, data);
			if (CurrentMeasurement == m_freqScanMeasurement)
			{
				// The saved table is read as nested hashtables: the EMIReceiver entry, then its
				// FSCan entry.
				Hashtable userDataHash = (Hashtable)data["EMIReceiver"];
				Hashtable fscDataHash = (Hashtable)userDataHash["FSCan"];
				bool scanStopped = true;
				// A file without the IsScanStopped key is treated as stopped, taking the same
				// abort path that Preset uses.
				if (fscDataHash.ContainsKey(NameStrings.IsScanStopped))
				{
					scanStopped = (bool)fscDataHash[NameStrings.IsScanStopped];
				}

				// A stopped scan uses the same four arguments as Preset; a running scan flips the
				// first and last arguments.
				if (scanStopped )
				{
					m_freqScanMeasurement.SweepControlStateFactory.DoAbortRestartUI(true, false, true, false);
				}
				else
				{
					m_freqScanMeasurement.SweepControlStateFactory.DoAbortRestartUI(false, false, true, true);
				}
			}
		}
		/// <summary>
		/// After the base recall of power-on values, limits are swapped where needed, then the
		/// recall-done flag is set before the signal list is first refreshed.
		/// </summary>
		protected override void RecallPonPersistents()
        {
            base.RecallPonPersistents();

            m_freqScanMeasurement.DataDictionary.SwapLimitsIfNeeded();

            Hashtable platformInfo = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            bool ApdAvailable = platformInfo.SafeGet<bool>("ApdAvailable");
            // APD limits are touched only when the platform reports APD, which matches the only
            // case in which Initialize creates m_apdMeasurement.
            if (ApdAvailable)
            {
                m_apdMeasurement.DataDictionary.SwapApdLimitsIfNeeded();
            }

            // The flag is raised before UpdateSignalListFirstTime, so code observing it sees the
            // recall as finished by then.
            IBooleanParameter ponPersistentRecall = DataDictionary.SafeGet<IBooleanParameter>("PonPersistentRecallDone");
            ponPersistentRecall.Value = true;
            ((SignalListDataHandler)m_freqScanMeasurement.SignalListDataHandler).UpdateSignalListFirstTime();
        }

        /// <summary>
        /// Registers this mode's state factories; the manager is disposed at the end of the using
        /// block, so later access goes through the fields kept here.
        /// </summary>
        private void InitializeParamFactory()
        {
            using (StateFactoryManager stateFactoryMgr = new StateFactoryManager(this.DataDictionary, this._scpiExtender))
            {
                stateFactoryMgr.Add(new SaveRecallStateFactory(this.DataDictionary), true);
                stateFactoryMgr.Add(new ModeSetupStateFactory(this.DataDictionary), true);
                stateFactoryMgr.Add(new YAxisUnitStateFactory(this.DataDictionary), true);
                stateFactoryMgr.Add(new ModeTriggerParamFactory(this.DataDictionary, this._scpiExtender), true);
                m_modeESUBwccStateFactory = new ModeESUBwccStateFactory(this.DataDictionary);
                stateFactoryMgr.Add(m_modeESUBwccStateFactory, true);
                m_bargraphStateFactory = new BargraphStateFactory(this.DataDictionary, this._scpiExtender);
                stateFactoryMgr.Add(m_bargraphStateFactory, true);
                stateFactoryMgr.Add(new BWStateFactory(this.DataDictionary), true);

                // The signal-list factory receives this application's double array manager for its
                // list storage.
                m_signalListStateFactory = new EmiSignalListStateFactory(this.DataDictionary, this.GetArrayManager<double>());
                stateFactoryMgr.Add(m_signalListStateFactory, true);

                // The key factory gets this application so it can act on it; its data handler is
                // set later in Initialize.
                m_signalListKeyStateFactory = new EmiSignalListKeyStateFactory(this.DataDictionary, this);
                stateFactoryMgr.Add(m_signalListKeyStateFactory, true);

                stateFactoryMgr.Add(new EmiCommonStateFactory(this.DataDictionary), true);

                EmiActionStateFactory emiActionStateFactory = new EmiActionStateFactory(this.DataDictionary, this);
                stateFactoryMgr.Add(emiActionStateFactory, true);
            }
        }


        /// <summary>
        /// Only logs an information message; the assembly is meant to be loaded by the host, not
        /// run directly.
        /// </summary>
        static void Main()
        {
            MessageLogger.Instance.Publish("Main", EventLogEntryType.Information,
                                       "My Application must be launched from xSA.exe");
        }


        #region Overridden BasicApp virtual functions.

        /// <summary>
        /// The getter defers to the base; only the setter adds behaviour.
        /// </summary>
        public override IMeasurement CurrentMeasurement
        {
            get
            {
                return base.CurrentMeasurement;
            }
            set
            {
                //Abort sweeping and restart UI when switching between FSC and other apps.
                //Otherwise, Errors may appear if this condition is not abort because of DS or compound measurement status.
                m_measRestartTriggeredByAlign.Value = false;
                // The abort also runs when value is the frequency scan itself, because only the
                // previous measurement is checked.
                if (base.CurrentMeasurement == m_freqScanMeasurement)
                {
                    m_freqScanMeasurement.SweepControlStateFactory.DoAbortRestartUI(true, false, true, false);
                }
                base.CurrentMeasurement = value;
            }
        }
#endregion Overridden BasicApp virtual functions.

        #endregion implementation of ApplicationBase virtual functions

        #region IApplicationContainerEvents implemntation

        /// <summary>
        /// The container interface requires these handlers; only PostApplicationSwitched acts.
        /// </summary>
        public void OnApplicationLoaded(object sender, ContainerEventArgs args)
        {
           
        }

        public void OnApplicationRemoved(object sender, ContainerEventArgs args)
        {
            
        }

        public void PreApplicationSwitched(object sender, ContainerEventArgs args)
        {
         
        }

        /// <summary>
        /// Registered for this notification by Advise in InitializeEvents.
        /// </summary>
        public void PostApplicationSwitched(object sender, ContainerEventArgs args)
        {
            //Emi & Analyzer applications are related through Limit Testing.
            //It causes limit testing fail when user switch between these two Application.
            //Therefore, these 2 parameters below are reset for each time the Application switch.
            m_measRestartTriggeredByAlign.Value = false;
        }
        
        #endregion
        

        #region EventHandler

        private void AppPresetted(object sender, EventArgs e)
        {
            //Limit testing ressuing measurement after app switch now should be cleared to keep consistent state with analyzer App.
            //Although it is better to clear this for sender == AnalyzerApp.this only.  But when it is overide, it leanes to the same.
            //Channel App does not respond to Presetted.    
            m_measRestartTriggeredByAlign.Value = false; 
        }

        /// <summary>
        /// Points the signal-list key factory at the new measurement's list handler and flags the
        /// other measurement's meters for a pending update; other measurements leave the factory on
        /// its previous handler.
        /// </summary>
        private void MeasurementSwapped(object sender, EventArgs e)
        {
            if (CurrentMeasurement == m_freqScanMeasurement )
            {
                this.m_signalListKeyStateFactory.SetSignalListDataHandler((SignalListDataHandler)m_freqScanMeasurement.SignalListDataHandler);
                // Switching to the frequency scan marks the strip chart's meters as needing an
                // update, and the strip-chart branch below does the reverse.
                m_schMeasurement.IsPendingSchMeterUpdate = true;

            }
            else if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                this.m_signalListKeyStateFactory.SetSignalListDataHandler(m_IFSpectrumMeasurement.SignalListDataHandler);
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_freqScanMeasurement.IsPendingFscMeterUpdate = true;
                this.m_signalListKeyStateFactory.SetSignalListDataHandler(m_schMeasurement.SignalListDataHandler);
            }
        }

        /// <summary>
        /// Runs after the data dictionary preset; the frequency scan always gets PostPreset, and
        /// the disturbance analyzer only if it exists.
        /// </summary>
        private void DataDictionary_Presetted(object sender, EventArgs e)
        {
            m_freqScanMeasurement.PostPreset();
            if (m_danMeasurement != null)
            {
                m_danMeasurement.PostPreset();
            }
            
        }

        #endregion
        #region Scpi Event Handlers

        /// <summary>
        /// Maps the SCPI data format to a list element type and switches both trace list parameters
        /// between ASCII and block transfer; an unlisted format returns with both unchanged.
        /// </summary>
        private void OnFormatTypeChange(object sender, EventArgs ea)
        {
            DataFormatType formatType = (DataFormatType)_dataFormatType.Value;
            Type t;
            switch (formatType)
            {
                // A default label before the other cases still matches only values not covered
                // below.
                default: return;
                case DataFormatType.Ascii: t = typeof(byte); break;
                case DataFormatType.Int: t = typeof(int); break;
                case DataFormatType.Float: t = typeof(float); break;
                case DataFormatType.Double: t = typeof(double); break;
            }
            // For example, Float sets t to float and takes the block branch, so both parameters
            // accept and emit float blocks.
            if (formatType == DataFormatType.Ascii)
            {
                m_traceResponseP.EnableAsciiListInput = true;
                m_traceResponseP.EnableBlockInput = false;
                m_traceResponseP.OutputFormat = ListResponseFormat.AsciiFormat;//transfer format is ascii 
                m_traceResponseP.BlockElementType = t; //t will be typeof(byte)

                m_traceLoadP.EnableAsciiListInput = true;
                m_traceLoadP.EnableBlockInput = false;
                m_traceLoadP.OutputFormat = ListResponseFormat.AsciiFormat; //transfer format is ascii
                m_traceLoadP.BlockElementType = t; //t will be typeof(byte)
            }

            // ASCII will have command overide command since the block command has alais within
            else
            {
                m_traceResponseP.EnableAsciiListInput = false;
                m_traceResponseP.EnableBlockInput = true;
                m_traceResponseP.OutputFormat = ListResponseFormat.BlockFormat;  //transfer format is block 
                m_traceResponseP.BlockElementType = t; //t based on user input and chage through ui

                m_traceLoadP.EnableAsciiListInput = false;
                m_traceLoadP.EnableBlockInput = true;
                m_traceLoadP.OutputFormat = ListResponseFormat.BlockFormat;  //transfer format is block 
                m_traceLoadP.BlockElementType = t; //t based on user input and change through ui
            }
        }

        /// <summary>
        /// Only the query response parameter follows the byte order; the load parameter keeps the
        /// DoLittleEndian value set in AddTraceDataScpi.
        /// </summary>
        private void OnByteOrderChange(object sender, EventArgs e)
        {
            ByteOrderType byteOrder = (ByteOrderType)_byteOrder.Value;
            if (byteOrder == ByteOrderType.Normal)
            {
                m_traceResponseP.DoLittleEndian = false;
            }
            else
            {
                m_traceResponseP.DoLittleEndian = true;
            }

        }

        #endregion

        #region Scpi Tree Function

        /// <summary>
        /// After the base tree is built, this caches the nodes and suffixes later helpers bind to,
        /// then adds init, abort, unit, marker, display, signal-list, demod, trace, span, limit and
        /// input coupling commands.
        /// </summary>
        protected override void AddScpi(ScpiTree theTree)
        {

            /// <summary>
            /// 
            /// Config EMI
            /// _senseNode, _calcMarkerNode, _calcDeltamarkerNode, _calcLlinNode, _calcFscLlinNode, _calcLimNode;
            /// NumericSuffixDataElement _calcLlinSuffix, _calcFscLlinSuffix, _calcLimSuffix;
            /// 
            /// <remarks>
            base.AddScpi(theTree);
            // The tree is cached because DoStart and AddPowerScpi reach it later through
            // _scpiTree.
            _scpiTree = theTree;
            _senseNode = theTree.FindNode("[:SENSe]");
            _calcMarkerNode = theTree.FindNode("CALCulate:MARKer");
            // Marker and delta-marker nodes share one suffix element, and the 4 is passed into
            // that element.
            NumericSuffixDataElement _calcMarkerSuffix = new NumericSuffixDataElement(4);
            _calcMarkerNode.NumericSuffix = _calcMarkerSuffix;
            ScpiNode _calcNode = theTree.FindNode("CALCulate");
            _calcDeltamarkerNode = FindOrCreateScpiNode(_calcNode, "DELTamarker");
            _calcDeltamarkerNode.NumericSuffix = _calcMarkerSuffix;

            // The three limit suffixes are taken from the existing nodes, so limit commands added
            // here read the same suffix value those nodes parse.
            _calcLlinNode = theTree.FindNode(":CALCulate:LLINe");
            _calcLlinSuffix = _calcLlinNode.NumericSuffix;
            _calcFscLlinNode = theTree.FindNode(":CALCulate:FSCan:LLINe");
            _calcFscLlinSuffix = _calcFscLlinNode.NumericSuffix;
            _calcLimNode = theTree.FindNode(":CALCulate:LIMit");
            _calcLimSuffix = _calcLimNode.NumericSuffix;

            // Added before the display-update alias and the factory connections; the remaining
            // helpers reuse the nodes cached above.
            AddInitScpi(theTree);

            //base class has the parameters we need
            IBooleanParameter paramB = this.DataDictionary.SafeGet<IBooleanParameter>("DisplayEnable");
            // Maps the base DisplayEnable parameter to SYSTem:DISPlay:UPDate.
            this.ScpiExtender.SetScpiAlias(paramB, "SYSTem:DISPlay:UPDate", true, true);

            m_modeESUBwccStateFactory.ConnectScpi(this._scpiTree);
            m_bargraphStateFactory.ConnectScpi(this._scpiTree);

            AddAbortScpi(theTree);


            AddPowerScpi(theTree);

            /// <summary>
            /// 
            /// MARKER
            /// 
            /// </remarks>
            AddMarkerScpi(theTree);

            AddDisplayScpi(theTree);

            m_signalListKeyStateFactory.ConnectScpi(theTree);
           
            AddTuneListenScpi(theTree);

            // The trace list parameters are created inside this helper, so OnFormatTypeChange is
            // subscribed and then called only after it runs.
            AddTraceDataScpi(theTree);
            EventsManager.Add(this._dataFormatType, OnFormatTypeChange);
            EventsManager.Add(this._byteOrder, OnByteOrderChange);
            // The direct call applies the current format immediately, since the events manager
            // reacts only to later changes.
            OnFormatTypeChange(this, null);
            AddFreqSpanScpi(theTree);

            // The limit helpers read _calcLlinNode, _calcFscLlinNode and _calcLimNode, so they
            // must follow the lookups above.
            AddLimitScpi(theTree);
            AddInputCouplingScpi(theTree);
         }
        #endregion

        #region scpi tree helpers
        /// <summary>
        /// Adds an ABORt child to the frequency-scan SCAN node, the strip-chart node and INITiate,
        /// each with its own command object; all of them call DoAbort.
        /// </summary>
        private void AddAbortScpi(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config ABORT commands at each node
            /// 
            /// </remarks>  
            CommandUIAction scpiActionKey =
               new CommandUIAction(new Action(DoAbort));
            ScpiCommand _commandAbort =
             new ScpiCommand(new ScpiParameter[0],
                 scpiActionKey);

            ScpiNode calcFscNode = theTree.FindNode(":[SENSe]:FSCan:SCAN");
            calcFscNode.AddChild("ABORt", _commandAbort, null);

            scpiActionKey =
              new CommandUIAction(new Action(DoAbort));
            _commandAbort =
             new ScpiCommand(new ScpiParameter[0],
                 scpiActionKey);
            ScpiNode calcSchNode = theTree.FindNode(":[SENSe]:SCHart");
            calcSchNode.AddChild("ABORt", _commandAbort, null);

            scpiActionKey =
             new CommandUIAction(new Action(DoAbort));
            _commandAbort =
            new ScpiCommand(new ScpiParameter[0],
                scpiActionKey);
            ScpiNode initNode = theTree.FindNode(":INITiate");
            initNode.AddChild("ABORt", _commandAbort, null);
        }

        /// <summary>
        /// Adds CALCulate:UNIT:POWer, routed through SetUnit, and UNIT:POWer plus UNIT:APD:POWer,
        /// routed through SetUnitPower; all three queries answer through GetUnit.
        /// </summary>
        private void AddPowerScpi(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config UNIT:POWer at root and CALCulate node
            /// 
            /// </remarks>
            EnumDataElement unitPowerEnum =
                   new EnumDataElement(ESUBwccAmplitudeUnit.DecibelMicrovolt);

            // Enum Parameter
            Keysight.Ccl.Api.UI.Scpi.EnumParameter unitPowerEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(unitPowerEnum);

            // Command UIAction
            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<ESUBwccAmplitudeUnit>(SetUnit),
                    null,
                    new IScpiSetting[] { unitPowerEnum });

            // Define SCPI SET command
            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { unitPowerEnumParam },
                    scpiActionSet);

            // Enum Key
            EnumDataElement unitPowerKeyEnum =
                new EnumDataElement(AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter);

            // The query result element starts at dB microvolts per meter, which is also GetUnit's
            // answer for the disturbance analyzer.
            Keysight.Ccl.Api.UI.Scpi.EnumParameter unitPowerKeyEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(unitPowerKeyEnum);

            QueryUIAction scpiActionKey =
                new QueryUIAction(
                    new Func<AntennaAmplitudeUnit>(GetUnit),
                    unitPowerKeyEnum);

            // Define SCPI Query command
            ScpiQuery scpiQueryKey =
                new ScpiQuery(
                    null,
                    scpiActionKey,
                    new ScpiParameter[] { unitPowerKeyEnumParam });

            // CALCulate and its UNIT child are created if absent, and POWer is attached there.
            ScpiNode calcNode = FindOrCreateScpiNode(this._scpiTree.Root, "CALCulate");
            ScpiNode calcUnit = FindOrCreateScpiNode(calcNode, "UNIT");

            ScpiNode powerNode =
                 new ScpiNode(
                    "POWer",
                    scpiCommandSet,
                    scpiQueryKey);

            calcUnit.AddChild(powerNode);

            // Special POWer behaviour during EMI app

            // symbol - Enum Parameter
            unitPowerEnum =
                   new EnumDataElement(Measurements.EmiUtilities.AmplitudeUnitPowerWithPMHz.DecibelMicrovolt);

            // Enum Parameter
            unitPowerEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(unitPowerEnum);

            // Command UIAction
            scpiActionSet =
                new CommandUIAction(
                    new Action<Measurements.EmiUtilities.AmplitudeUnitPowerWithPMHz>(SetUnitPower), null,
                    new IScpiSetting[] { unitPowerEnum });

            // Define SCPI SET command
            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { unitPowerEnumParam },
                    scpiActionSet);


            // A new query element and parameter are built for the second set, so the CALCulate
            // node and the UNIT nodes do not share them.
            unitPowerKeyEnum =
                new EnumDataElement(AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter);

            unitPowerKeyEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(unitPowerKeyEnum);

            scpiActionKey =
                new QueryUIAction(
                    new Func<AntennaAmplitudeUnit>(GetUnit),
                    unitPowerKeyEnum);

            // Define SCPI Query command
            scpiQueryKey =
                new ScpiQuery(
                    null,
                    scpiActionKey,
                    new ScpiParameter[] { unitPowerKeyEnumParam });

            // CreateOrUpdateNode replaces any POWer handlers the base tree already defined on
            // UNIT.
            ScpiNode unitNode = theTree.FindNode("UNIT");
            unitNode.CreateOrUpdateNode("POWer",
                scpiCommandSet,
                scpiQueryKey);

            // The APD variant is a separate node but reuses the same command and query objects as
            // UNIT:POWer.
            ScpiNode unitPowNode =
                 new ScpiNode(
                    "POWer",
                    scpiCommandSet,
                    scpiQueryKey);

            ScpiNode apdNode = unitNode.AddChild("APD");
            apdNode.AddChild(unitPowNode);
        }

        /// <summary>
        /// Groups the normal, delta and peak-search marker registrations, which bind to the marker
        /// nodes and suffix set up in AddScpi.
        /// </summary>
        private void AddMarkerScpi(ScpiTree theTree)
        {
            AddMarkerNormalScpi(theTree);
            AddDeltamarkerScpi(theTree);
            AddPeakSearchMarkerScpi(theTree);
        }


        /// <summary>
        /// Adds BOTTom and TOP under both DISPlay:WINDow:TRACe:Y[:SCALe] and
        /// DISPlay:TRACe:Y[:SCALe], with both paths sharing one command and query per level.
        /// </summary>
        private void AddDisplayScpi(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config Y:SCALe:BOTTom/TOP nodes
            /// 
            /// </remarks>  
            EnumDataElement enumKey =
                new EnumDataElement(QueryParameterValue.Immediate);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter enumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(enumKey);
            // The query argument is optional, so a bare query passes the element's initial value,
            // Immediate, to QueryGridBott.
            enumParam.IsOptional = true;

            // The -163.01 passed here matches the dB microvolts per meter answer of the Min branch
            // in QueryGridBott.
            DoubleDataElement codeDataD =
                 new DoubleDataElement(
                     6.99,
                     AccuracyFactory.Fixed(2),
                     -163.01,
                     106.99);

            ScpiNumericParameter paramD =
                new ScpiNumericParameter(codeDataD);

            // DefaultEnabled lets the numeric parameter accept a DEFault keyword.
            paramD.DefaultEnabled = true;

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<double>(SetGridBott),
                    null,
                    new IScpiSetting[] { codeDataD });

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { paramD },
                    scpiActionSet);

            QueryUIAction scpiQueryAction =
                new QueryUIAction(
                    new Func<QueryParameterValue, double>(this.QueryGridBott),
                    codeDataD,
                    new IScpiSetting[] { enumKey });

            ScpiQuery scpiQuery =
                new ScpiQuery(
                    new ScpiParameter[] { enumParam },
                    scpiQueryAction,
                    new ScpiParameter[] { paramD });

            // Y and [SCALe] children are added under both trace nodes and then found again by full
            // path, so the paths must match the names just added.
            ScpiNode displayNode = theTree.FindNode(":DISPlay:WINDow:TRACe");
            ScpiNode displayTraceNode = theTree.FindNode(":DISPlay:TRACe");

            displayNode.AddChild("Y");
            displayTraceNode.AddChild("Y");

            ScpiNode displayWindowYNode = theTree.FindNode(":DISPlay:WINDow:TRACe:Y");
            ScpiNode displayTraceYNode = theTree.FindNode(":DISPlay:TRACe:Y");

            displayWindowYNode.AddChild("[SCALe]");
            displayTraceYNode.AddChild("[SCALe]");

            ScpiNode displayWindowYNodeScale = theTree.FindNode(":DISPlay:WINDow:TRACe:Y[:SCALe]");
            ScpiNode displayTraceYNodeScale = theTree.FindNode(":DISPlay:TRACe:Y[:SCALe]");

            // Each parent receives its own node instance, built from the same command and query
            // objects.
            ScpiNode botNode =
                 new ScpiNode(
                    "BOTTom",
                    scpiCommandSet,
                    scpiQuery);

            displayWindowYNodeScale.AddChild(botNode);


            ScpiNode botNode2 =
                new ScpiNode(
                   "BOTTom",
                   scpiCommandSet,
                   scpiQuery);

            displayTraceYNodeScale.AddChild(botNode2);

            /// <summary>
            /// 
            /// Config Y:SCALe:TOP nodes
            /// 
            /// </remarks>  
            DoubleDataElement codeDataD2 =
                new DoubleDataElement(
                    106.99,
                    AccuracyFactory.Fixed(2),
                    -63.01,
                    206.99);


            // The top-level bounds sit 100 above the bottom ones (-63.01 vs -163.01, 206.99 vs
            // 106.99), and QueryGridTop's Min matches -63.01.
            ScpiNumericParameter paramD2 =
                new ScpiNumericParameter(codeDataD2);

            paramD2.DefaultEnabled = true;

            scpiActionSet =
                new CommandUIAction(
                    new Action<double>(SetGridTop),
                    null,
                    new IScpiSetting[] { codeDataD2 });

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { paramD2 },
                    scpiActionSet);

            scpiQueryAction =
                new QueryUIAction(
                    new Func<QueryParameterValue, double>(this.QueryGridTop),
                    codeDataD2,
                    new IScpiSetting[] { enumKey });

            scpiQuery =
                new ScpiQuery(
                    new ScpiParameter[] { enumParam },
                    scpiQueryAction,
                    new ScpiParameter[] { paramD2 });

            ScpiNode topNode =
                 new ScpiNode(
                    "TOP",
                    scpiCommandSet,
                    scpiQuery);

            displayWindowYNodeScale.AddChild(topNode);

            ScpiNode topNode2 =
                new ScpiNode(
                   "TOP",
                   scpiCommandSet,
                   scpiQuery);

            displayTraceYNodeScale.AddChild(topNode2);
        }

        /// <summary>
        /// Adds [:SENSe]:DEMod; setting and querying go to the frequency scan or IF monitor through
        /// SetDemodType and QueryDemodType.
        /// </summary>
        private void AddTuneListenScpi(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config [DEMod] node
            /// <remarks>
            EnumDataElement demodTypeEnum =
                new EnumDataElement(DemodType.AMCW);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter demodTypeParameter =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(demodTypeEnum);

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<DemodType>(SetDemodType),
                    null,
                    new IScpiSetting[] { demodTypeEnum });

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { demodTypeParameter },
                    scpiActionSet);

            QueryUIAction scpiActionKey =
                new QueryUIAction(
                    new Func<DemodType>(QueryDemodType),
                    demodTypeEnum);

            ScpiQuery scpiQueryKey =
                new ScpiQuery(
                    null,
                    scpiActionKey,
                    new ScpiParameter[] { demodTypeParameter });

            theTree.AddNodeToRoot("[:SENSe]:DEMod", scpiCommandSet, scpiQueryKey);
        }

        /// <summary>
        /// Adds TRACe:[DATA], whose command loads and whose query reads a trace chosen by an
        /// EmiWhichTrace enum, both through the current IBWCC measurement.
        /// </summary>
        private void AddTraceDataScpi(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config TRACe
            /// 
            /// </remarks>
            ScpiNode traceNode = theTree.FindNode("TRACe");
            EnumDataElement whichTraceEnum =
                new EnumDataElement(EmiWhichTrace.EMI_AVERAGE);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter whichTraceEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(whichTraceEnum);

            // The 0.0 with relative accuracy of 10 formats individual list elements; the list
            // itself starts empty.
            DecimalNumericParameter pointsEnumNumParam =
                new DecimalNumericParameter(
                    new DoubleDataElement(
                        0.0,
                        AccuracyFactory.Relative(10)));

            ListDataElement traceLoadList
                = new ListDataElement(new ListValue(new double[0]));

            // The load parameter starts as ASCII with byte elements and big-endian order;
            // OnFormatTypeChange later switches it to match the data format.
            m_traceLoadP = new ListParameter(traceLoadList, pointsEnumNumParam);
            m_traceLoadP.EnableAsciiListInput = true;
            m_traceLoadP.EnableBlockInput = false;
            m_traceLoadP.DoLittleEndian = false;
            m_traceLoadP.OutputFormat = ListResponseFormat.AsciiFormat;
            m_traceLoadP.BlockElementType = typeof(byte);

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<EmiWhichTrace, ListValue>(DoLoadTrace),
                    null,
                    new IScpiSetting[] { whichTraceEnum, traceLoadList });

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { whichTraceEnumParam, m_traceLoadP },
                    scpiActionSet);

            EnumDataElement whichTraceQueryEnum =
                new EnumDataElement(EmiWhichTrace.EMI_AVERAGE);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter whichTraceQueryEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(whichTraceQueryEnum);

            // The response element starts from the shared one-element list field.
            ListDataElement traceQueryResponseList = new ListDataElement(m_currentTraceValue);

            DecimalNumericParameter pointsQueryEnumNumParam =
                new DecimalNumericParameter(
                    new DoubleDataElement(
                        0.0,
                        AccuracyFactory.Relative(10)));

            // The response parameter starts with the same settings as the load parameter;
            // OnByteOrderChange affects only this one.
            m_traceResponseP = new ListParameter(traceQueryResponseList, pointsQueryEnumNumParam);
            m_traceResponseP.EnableAsciiListInput = true;
            m_traceResponseP.EnableBlockInput = false;
            m_traceResponseP.DoLittleEndian = false;
            m_traceResponseP.OutputFormat = ListResponseFormat.AsciiFormat;
            m_traceResponseP.BlockElementType = typeof(byte);

            QueryUIAction scpiActionKey =
                new QueryUIAction(
                    new Func<EmiWhichTrace, ListValue>(this.TraceQueryCallback),
                    traceQueryResponseList,
                    new IScpiSetting[] { whichTraceQueryEnum });

            ScpiQuery scpiQueryKey =
                new ScpiQuery(
                    new ScpiParameter[] { whichTraceQueryEnumParam },
                    scpiActionKey,
                    new ScpiParameter[] { m_traceResponseP });

            // The bracketed name makes DATA optional in the command path.
            ScpiNode SAPointsNode =
                 new ScpiNode(
                    "[DATA]",
                    scpiCommandSet,
                    scpiQueryKey);

            traceNode.AddChild(SAPointsNode);
        }


        /// <summary>
        /// Adds or replaces [SENSe]:FREQuency:SPAN, with an upper bound from the platform database
        /// and dispatch through SetSpan and GetSpan.
        /// </summary>
        private void AddFreqSpanScpi(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config SPAN
            /// 
            /// </remarks>  
            ScpiNode psNode =
                   FindOrCreateScpiNode(_senseNode, "FREQuency", null);

            // SpanMax must be a boxed double in the platform database, or the cast throws while
            // the tree is built.
            Hashtable platformInfo = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");

            FrequencyDataElement freqSpanSAData =
                new FrequencyDataElement(
                    0.0,
                    AccuracyFactory.Fixed(20),
                    0.0,
                    (double)platformInfo["SpanMax"]
                    );

            Keysight.Ccl.Api.UI.Scpi.DecimalNumericParameter<double> freqSpanSAParam =
                new Keysight.Ccl.Api.UI.Scpi.DecimalNumericParameter<double>(freqSpanSAData);

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<double>(SetSpan),
                    null,
                    new IScpiSetting[] { freqSpanSAData });

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { freqSpanSAParam },
                    scpiActionSet);

            QueryUIAction scpiActionKey =
                new QueryUIAction(
                    new Func<double>(GetSpan),
                    freqSpanSAData);

            ScpiQuery scpiQueryKey =
                new ScpiQuery(
                    null,
                    scpiActionKey,
                    new ScpiParameter[] { freqSpanSAParam });

            psNode.CreateOrUpdateNode("SPAN",
                scpiCommandSet,
                scpiQueryKey);
        }

        #region Limit

        /// <summary>
        /// The six limit helpers each register commands on the LLINe, FSCan:LLINe and LIMit nodes
        /// cached by AddScpi.
        /// </summary>
        private void AddLimitScpi(ScpiTree theTree)
        {
            AddLimitCopy(theTree);
            AddLimitDelete(theTree);
            AddLimitCommentAndDescription(theTree);
            AddLimitLineUpperAndPoints(theTree);
            AddLimitBuildFromTrace(theTree);
            AddLimitFail(theTree);
        }

        /// <summary>
        /// Adds COPY under LLINe, LIMit and FSCan:LLINe, with the destination number taken from
        /// each node's own suffix and the source from the enum argument.
        /// </summary>
        private void AddLimitCopy(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config LIMIT:COPY
            /// 
            /// </remarks>  
            EnumDataElement limitEnum =
                      new EnumDataElement(LimitLines.Limit1Line);

            // One enum parameter is shared by all three commands; only the suffix element in each
            // action differs.
            Keysight.Ccl.Api.UI.Scpi.EnumParameter limitParameter =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(limitEnum);

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<int, LimitLines>(CopyLimitCommand),
                    null,
                    new IScpiSetting[] { _calcLlinSuffix, limitEnum }
                        );

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { limitParameter },
                    scpiActionSet);

            theTree.AddNodeToRoot(":CALCulate:LLINe:COPY", scpiCommandSet, null);

            scpiActionSet =
                            new CommandUIAction(
                                new Action<int, LimitLines>(CopyLimitCommand),
                                null,
                                new IScpiSetting[] { _calcLimSuffix, limitEnum }
                                    );

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { limitParameter },
                    scpiActionSet);

            _calcLimNode.AddChild("COPY", scpiCommandSet, null);

            scpiActionSet =
                            new CommandUIAction(
                                new Action<int, LimitLines>(CopyLimitCommand),
                                null,
                                new IScpiSetting[] { _calcFscLlinSuffix, limitEnum }
                                    );

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { limitParameter },
                    scpiActionSet);

            theTree.AddNodeToRoot(":CALCulate:FSCan:LLINe:COPY", scpiCommandSet, null);
        }

        /// <summary>
        /// Adds DELete under the three limit nodes, each bound to that node's suffix, so the suffix
        /// selects which limit is deleted.
        /// </summary>
        private void AddLimitDelete(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config LIMit:DELete
            /// 
            /// </remarks>  
            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<int>(DeleteLimitCommand),
                    null,
                    new IScpiSetting[] { _calcLlinSuffix });

            // The command takes no arguments; the limit number comes only from the suffix.
            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { },
                    scpiActionSet);

            _calcLlinNode.AddChild("DELete", scpiCommandSet, null);

            scpiActionSet =
                new CommandUIAction(
                    new Action<int>(DeleteLimitCommand),
                    null,
                    new IScpiSetting[] { _calcFscLlinSuffix });

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { },
                    scpiActionSet);

            _calcFscLlinNode.AddChild("DELete", scpiCommandSet, null);

            scpiActionSet =
                new CommandUIAction(
                    new Action<int>(DeleteLimitCommand),
                    null,
                    new IScpiSetting[] { _calcLimSuffix });

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { },
                    scpiActionSet);

            _calcLimNode.AddChild("DELete", scpiCommandSet, null);
        }

        /// <summary>
        /// Adds DESCription and COMMent string commands and queries under LLINe and FSCan:LLINe;
        /// under LIMit, the description is exposed as NAME.
        /// </summary>
        private void AddLimitCommentAndDescription(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config LIMit:name node(COMMENT & DESCRIPTION)
            /// 
            /// <remarks>
            ScpiCommand scpiCommandSet;
            ScpiQuery scpiQuery;

            // The helper builds the command and query pair from a setter, a 300 length value, an
            // empty default, the suffix element and a getter.
            HppCclUtil.StringParmArray(
                    new HppCclUtil.Delegate_int_string(this.DescriptionCommand),
                    300,
                    "",
                    _calcLlinSuffix,
                    new HppCclUtil.str_Delegate_int(DescriptionQuery),
                    out scpiCommandSet,
                    out scpiQuery);
            theTree.AddNodeToRoot(":CALCulate:LLINe:DESCription", scpiCommandSet, scpiQuery);
            HppCclUtil.StringParmArray(
                    new HppCclUtil.Delegate_int_string(this.CommentCommand),
                    300,
                    "",
                    _calcLlinSuffix,
                    new HppCclUtil.str_Delegate_int(CommentQuery),
                    out scpiCommandSet,
                    out scpiQuery);
            theTree.AddNodeToRoot(":CALCulate:LLINe:COMMent", scpiCommandSet, scpiQuery);

            HppCclUtil.StringParmArray(
                    new HppCclUtil.Delegate_int_string(this.DescriptionCommand),
                    300,
                    "",
                    _calcFscLlinSuffix,
                    new HppCclUtil.str_Delegate_int(DescriptionQuery),
                    out scpiCommandSet,
                    out scpiQuery);
            theTree.AddNodeToRoot(":CALCulate:FSCan:LLINe:DESCription", scpiCommandSet, scpiQuery);
            HppCclUtil.StringParmArray(
                    new HppCclUtil.Delegate_int_string(this.CommentCommand),
                    300,
                    "",
                    _calcFscLlinSuffix,
                    new HppCclUtil.str_Delegate_int(CommentQuery),
                    out scpiCommandSet,
                    out scpiQuery);

            theTree.AddNodeToRoot(":CALCulate:FSCan:LLINe:COMMent", scpiCommandSet, scpiQuery);

            HppCclUtil.StringParmArray(
                   new HppCclUtil.Delegate_int_string(this.DescriptionCommand),
                   300,
                   "",
                   _calcLimSuffix,
                   new HppCclUtil.str_Delegate_int(DescriptionQuery),
                   out scpiCommandSet,
                   out scpiQuery);
            // The LIMit description is attached as a child node named NAME instead of being added
            // by a root path.
            ScpiNode nameNode = new ScpiNode("NAME", scpiCommandSet, scpiQuery);

            ScpiNode limitNode = theTree.FindNode(":CALCulate:LIMit");
            limitNode.AddChild(nameNode);

            HppCclUtil.StringParmArray(
                    new HppCclUtil.Delegate_int_string(this.CommentCommand),
                    300,
                    "",
                    _calcLimSuffix,
                    new HppCclUtil.str_Delegate_int(CommentQuery),
                    out scpiCommandSet,
                    out scpiQuery);
            theTree.AddNodeToRoot(":CALCulate:LIMit:COMMent", scpiCommandSet, scpiQuery);

        }


        /// <summary>
        /// Adds UPPer:[DATA] list commands and queries under all three limit nodes, plus
        /// CONTrol:POINts and UPPer:POINts queries under LLINe and FSCan:LLINe.
        /// </summary>
        private void AddLimitLineUpperAndPoints(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config LLINe:ULINe, POINTS
            /// 
            /// </remarks>  
            ScpiNode upperNode = _calcLlinNode.AddChild("UPPer");
            ScpiNode upperFscNode = _calcFscLlinNode.AddChild("UPPer");
            ScpiNode upperLimNode = _calcLimNode.AddChild("UPPer");

            // A single list element and parameter serve all three UPPer:[DATA] nodes; the suffix
            // element in each action picks the limit.
            ListDataElement lineListData
                = new ListDataElement(new ListValue(new double[0]));

            DoubleDataElement unknownDataD =
                       new DoubleDataElement(
                           0.0,
                           AccuracyFactory.Relative(4));

            DecimalNumericParameter unknownDataParam =
                      new DecimalNumericParameter(unknownDataD);

            ListParameter lineParam =
                new ListParameter(lineListData);
            lineParam.EnableAsciiListInput = true;
            lineParam.EnableBlockInput = false;
            lineParam.DoLittleEndian = false;
            lineParam.OutputFormat = ListResponseFormat.AsciiFormat;
            lineParam.BlockElementType = typeof(byte);
            // The same numeric parameter formats list elements for both input and output.
            lineParam.InputParameter = unknownDataParam;
            lineParam.OutputParameter = unknownDataParam;

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<int, ListValue>(LimitUpperCommand),
                    null,
                    new IScpiSetting[] { _calcLlinSuffix, lineListData });

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { lineParam },
                    scpiActionSet);

            QueryUIAction scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, ListValue>(LimitUpperQuery),
                    lineListData,
                    new IScpiSetting[] { _calcLlinSuffix });

            ScpiQuery scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { lineParam });

            ScpiNode arrayNode =
                     new ScpiNode(
                        "[DATA]",
                        scpiCommandSet,
                        scpiQuery);

            upperNode.AddChild(arrayNode);

            scpiActionSet =
               new CommandUIAction(
                   new Action<int, ListValue>(LimitUpperCommand),
                   null,
                   new IScpiSetting[] { _calcFscLlinSuffix, lineListData });

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { lineParam },
                    scpiActionSet);

            scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, ListValue>(LimitUpperQuery),
                    lineListData,
                    new IScpiSetting[] { _calcFscLlinSuffix });

            scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { lineParam });

            ScpiNode arrayFscNode =
                     new ScpiNode(
                        "[DATA]",
                        scpiCommandSet,
                        scpiQuery);

            upperFscNode.AddChild(arrayFscNode);

            scpiActionSet =
               new CommandUIAction(
                   new Action<int, ListValue>(LimitUpperCommand),
                   null,
                   new IScpiSetting[] { _calcLimSuffix, lineListData });

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { lineParam },
                    scpiActionSet);

            scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, ListValue>(LimitUpperQuery),
                    lineListData,
                    new IScpiSetting[] { _calcLimSuffix });

            scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { lineParam });

            ScpiNode arrayLimNode =
                     new ScpiNode(
                        "[DATA]",
                        scpiCommandSet,
                        scpiQuery);

            upperLimNode.AddChild(arrayLimNode);

            // Point-count queries return an int through their own element and have no set command.
            IntDataElement pointsData =
              new IntDataElement(0);

            DecimalNumericParameter<int> pointsParam =
                new DecimalNumericParameter<int>(pointsData);

            scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, int>(LimitXPointsQuery),
                    pointsData,
                    new IScpiSetting[] { _calcLlinSuffix });

            scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { pointsParam });

            theTree.AddNodeToRoot(":CALCulate:LLINe:CONTrol:POINts", null, scpiQuery);

            scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, int>(LimitUpperPointsQuery),
                    pointsData,
                    new IScpiSetting[] { _calcLlinSuffix });

            scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { pointsParam });

            theTree.AddNodeToRoot(":CALCulate:LLINe:UPPer:POINts", null, scpiQuery);

            // A new points element is used for the FSCan:LLINe pair, while the LLINe pair shares
            // the first.
            pointsData =
               new IntDataElement(0);

            pointsParam =
                new DecimalNumericParameter<int>(pointsData);

            scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, int>(LimitXPointsQuery),
                    pointsData,
                    new IScpiSetting[] { _calcFscLlinSuffix });

            scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { pointsParam });

            theTree.AddNodeToRoot(":CALCulate:FSCan:LLINe:CONTrol:POINts", null, scpiQuery);

            scpiQueryActionKey =
                new QueryUIAction(
                    new Func<int, int>(LimitUpperPointsQuery),
                    pointsData,
                    new IScpiSetting[] { _calcFscLlinSuffix });

            scpiQuery =
                new ScpiQuery(
                    null,
                    scpiQueryActionKey,
                    new ScpiParameter[] { pointsParam });

            theTree.AddNodeToRoot(":CALCulate:FSCan:LLINe:UPPer:POINts", null, scpiQuery);
        }

        /// <summary>
        /// Adds BUILd under LLINe and FSCan:LLINe, building a limit from a trace enum that starts
        /// at Trace1.
        /// </summary>
        private void AddLimitBuildFromTrace(ScpiTree theTree)
        {
            /// <summary>
            /// 
            /// Config Limt:BUILD...
            /// 
            /// </remarks>  
            EnumDataElement traceEnum =
                        new EnumDataElement(TraceWOAll.Trace1);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter traceParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(traceEnum);

            CommandUIAction scpiActionSet =
                new CommandUIAction(
                    new Action<int, TraceWOAll>(BuildFromTraceEnum),
                    null,
                    new IScpiSetting[] { _calcLlinSuffix, traceEnum });

            ScpiCommand scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { traceParam },
                    scpiActionSet);

            theTree.AddNodeToRoot(":CALCulate:LLINe:BUILd", scpiCommandSet, null);

            traceEnum =
                        new EnumDataElement(TraceWOAll.Trace1);

            traceParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(traceEnum);

            scpiActionSet =
                            new CommandUIAction(
                                new Action<int, TraceWOAll>(BuildFromTraceEnum),
                                null,
                                new IScpiSetting[] { _calcFscLlinSuffix, traceEnum });

            scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { traceParam },
                    scpiActionSet);

            theTree.AddNodeToRoot(":CALCulate:FSCan:LLINe:BUILd", scpiCommandSet, null);
        }

        /// <summary>
        /// Adds LIMit:FAIL as a query only, answered by QueryLimitFail with the number taken from
        /// the LIMit suffix.
        /// </summary>
        private void AddLimitFail(ScpiTree theTree)
        {
            BooleanDataElement boolData =
                      new BooleanDataElement(false);

            Keysight.Ccl.Api.UI.Scpi.BoolParameter boolParameter =
                new Keysight.Ccl.Api.UI.Scpi.BoolParameter(boolData);

            QueryUIAction scpiActionKey =
                new QueryUIAction(
                    new Func<int, bool>(QueryLimitFail),
                    boolData,
                    new IScpiSetting[] { _calcLimSuffix });

            ScpiQuery scpiQueryKey =
                new ScpiQuery(
                    null,
                    scpiActionKey,
                    new ScpiParameter[] { boolParameter });

            theTree.AddNodeToRoot(":CALCulate:LIMit:FAIL", null, scpiQueryKey);
        }

        #endregion

        /// <summary>
        /// Adds or replaces INPut:COUPling, using separate enum elements for the set argument and
        /// the query result.
        /// </summary>
        private void AddInputCouplingScpi(ScpiTree theTree)
        {
            #region Input Input:Coupling SCPI
            /// <summary>
            /// 
            /// Config Input Input:Coupling
            /// 
            /// </remarks>  
            EnumDataElement _inputCouplingEnum =
                new EnumDataElement(InputCoupling.DC);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter _inputCouplingEnumParam =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(_inputCouplingEnum);


            CommandUIAction _scpiActionSet =
                new CommandUIAction(
                    new Action<InputCoupling>(SetInputCoupling), null,
                    new IScpiSetting[] { _inputCouplingEnum });

            ScpiCommand _scpiCommandSet =
                new ScpiCommand(
                    new ScpiParameter[] { _inputCouplingEnumParam },
                    _scpiActionSet);

            EnumDataElement _inputCouplingEnumSCPI =
                new EnumDataElement(InputCoupling.DC);

            Keysight.Ccl.Api.UI.Scpi.EnumParameter _inputCouplingEnumParamSCPI =
                new Keysight.Ccl.Api.UI.Scpi.EnumParameter(_inputCouplingEnumSCPI);

            QueryUIAction _scpiActionKey =
                new QueryUIAction(
                    new Func<InputCoupling>(GetInputCoupling),
                    _inputCouplingEnumSCPI);


            ScpiQuery _scpiQueryKey =
                new ScpiQuery(
                    null,
                    _scpiActionKey,
                    new ScpiParameter[] { _inputCouplingEnumParamSCPI });

            theTree.CreateOrUpdateNode("INPut:COUPling",
                _scpiCommandSet,
                _scpiQueryKey);
            #endregion
        }

        /// <summary>
        /// The frequency scan centers its preselector through its own object; all other
        /// measurements use the shared one.
        /// </summary>
        public void PreselectorCenterCommand()
        {

            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.PreselectorCenter.DoPreselectorCenter();
            }
            else
            {
                m_commonPreselCenter.DoPreselectorCenter();
            }
        }

        /// <summary>
        /// Issues a restart through the current measurement's own path, signals the overlapped
        /// event, then blocks until the measurement is done; unknown measurements use InitRestart.
        /// </summary>
        private void DoInitRestartInt(OverlappedOperationEvent overlappedOperationEvent, int suffix)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.HandleInitImmediateScpi(suffix);

                // The event is set after the restart begins and before the blocking wait, so a
                // waiter on the event is released before the measurement finishes.
                if (overlappedOperationEvent != null)
                {
                    overlappedOperationEvent.Set();
                }

                CurrentMeasurement.WaitMeasureDone();
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_schMeasurement.UiAbortAndRestart();

                if (overlappedOperationEvent != null)
                {
                    overlappedOperationEvent.Set();
                }

                CurrentMeasurement.WaitMeasureDone();
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.SCPIAbortAndRestart();

                if (overlappedOperationEvent != null)
                {
                    overlappedOperationEvent.Set();
                }

                CurrentMeasurement.WaitMeasureDone();
            }
            else
            {
                InitRestart(overlappedOperationEvent);
            }
        }
        

        /// <summary>
        /// Sets the clear-list trigger flag, then asks sweep control to clear and start; only the
        /// frequency scan is handled, and otherwise the event is not set.
        /// </summary>
        private void DoClearAndStart(OverlappedOperationEvent overlappedOperationEvent)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                var seqTriggerByClearListStart = m_freqScanMeasurement.DataDictionary.SafeGet<IBooleanParameter>(NameStrings.SeqTriggerByClearListStart);
                seqTriggerByClearListStart.Value = true;
                m_freqScanMeasurement.SweepControlStateFactory.DoClearAndStart();
                if (overlappedOperationEvent != null)
                {
                    overlappedOperationEvent.Set();
                }

                CurrentMeasurement.WaitMeasureDone();
            }
        }

        /// <summary>
        /// Abort goes through each measurement's stop path: SCPI abort for frequency scan, stop for
        /// strip chart and APD, and the disturbance analyzer's own abort.
        /// </summary>
        public override void DoAbort()
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.HandleAbortScpi();
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_schMeasurement.DoStop();
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                m_apdMeasurement.SweepControlStateFactory.DoStopMeasure();
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.DoAbort();
            }
            else
            {
                base.DoAbort();
            }
        }

        /// <summary>
        /// Forwards continuous mode to the measurement's handler, passing the suffix only to the
        /// frequency scan and true as the disturbance analyzer's second argument.
        /// </summary>
        private void SetContinuousMode(int suffix, bool contState)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.HandleContinuousModeChange(contState, suffix);
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                m_schMeasurement.HandleContinuousModeChange(contState);
            }
            else if (CurrentMeasurement == m_danMeasurement)
            {
                m_danMeasurement.HandleContinuousModeChange(contState, true);
            }
            else
            {
                // Measurements without a branch fall back to the application's ContinuousMode
                // parameter.
                ContinuousMode.Value = contState;
            }
        }

        /// <summary>
        /// The frequency scan answers per suffix and the strip chart from its own state; everything
        /// else, including the disturbance analyzer, reports ContinuousMode.Value.
        /// </summary>
        private bool GetContinuousMode(int suffix)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                return m_freqScanMeasurement.QueryContinuousModeChange(suffix);
            }
            else if (CurrentMeasurement == m_schMeasurement)
            {
                return m_schMeasurement.QueryContinuousModeChange();
            }
            else
            {
                return this.ContinuousMode.Value;
            }
        }

        /// <summary>
        /// Maps a CALCulate:UNIT:POWer enum to the Y-axis unit and the per-MHz flag, with
        /// restrictions for the disturbance analyzer and electric-field antenna units.
        /// </summary>
        private void SetUnit(ESUBwccAmplitudeUnit unit)
        {
            // The disturbance analyzer keeps dB microvolt; asking for anything else posts a
            // settings-conflict message and changes nothing.
            if (CurrentMeasurement == m_danMeasurement)
            {
                if (unit != ESUBwccAmplitudeUnit.DecibelMicrovolt)
                {
                    _messageService.PostErrorMsg(ScpiStatusNumber.SettingsConflict,
                        _resources.GetMessage("EMIReceiver.YUnitCantBeChanged"));
                }
                return;
            }

            // With antenna unit E, a dB microampere request is ignored silently, while its per-MHz
            // variant still goes through.
            var isDecibelMicroampereBlocked = ((AntennaUnit)_antennaFactorState.Value == AntennaUnit.E && unit == ESUBwccAmplitudeUnit.DecibelMicroampere);
            if (isDecibelMicroampereBlocked) return;

            // Per-MHz units set PerMHzState to true, and the others clear it; the flag and the
            // unit are always written together.
            switch (unit)
            {
                case ESUBwccAmplitudeUnit.DecibelMicroampere:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMicroampere;
                    _perMHzState.Value = false;
                    break;
                case ESUBwccAmplitudeUnit.DecibelMillivolt:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMillivolt;
                    _perMHzState.Value = false;
                    break;
                case ESUBwccAmplitudeUnit.DecibelMilliWatt:
                    _perMHzState.Value = false;
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMilliWatt;
                    break;
                case ESUBwccAmplitudeUnit.DecibelPicotesla:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelPicoteslas;
                    _perMHzState.Value = false;
                    break;
                case ESUBwccAmplitudeUnit.DecibelPicowatt:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelPicowatts;
                    _perMHzState.Value = false;
                    break;
                case ESUBwccAmplitudeUnit.DecibelMicroamperePerMHz:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMicroamperePerMHz;
                    _perMHzState.Value = true;
                    break;
                case ESUBwccAmplitudeUnit.DecibelMicrovoltPerMHz:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMicrovoltPerMHz;
                    _perMHzState.Value = true;
                    break;
                case ESUBwccAmplitudeUnit.DecibelMillivoltPerMHz:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMillivoltPerMHz;
                    _perMHzState.Value = true;
                    break;
                case ESUBwccAmplitudeUnit.DecibelPicoteslaPerMHz:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelPicoteslasPerMHz;
                    _perMHzState.Value = true;
                    break;
                case ESUBwccAmplitudeUnit.DecibelPicowattPerMHz:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelPicowattsPerMHz;
                    _perMHzState.Value = true;
                    break;
                // dB microvolt and any unlisted value map to dB microvolts per meter, with per-MHz
                // off.
                case ESUBwccAmplitudeUnit.DecibelMicrovolt:
                default:
                    _yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter;
                    _perMHzState.Value = false;
                    break;
            }
        }

        /// <summary>
        /// Reports the unit the queries return, which is not always the stored Y-axis unit.
        /// </summary>
        private AntennaAmplitudeUnit GetUnit()
        {
            if (CurrentMeasurement == m_danMeasurement)
            {
                return AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter;
            }
            // With antenna unit E the answer is dB microampere or its per-MHz form, chosen by
            // PerMHzState regardless of _yAxisUnit.
            if ((AntennaUnit)_antennaFactorState.Value == AntennaUnit.E)
            {
                return _perMHzState.Value ? AntennaAmplitudeUnit.DecibelMicroamperePerMHz : AntennaAmplitudeUnit.DecibelMicroampere;
            }
            return _yAxisUnit.Value;
        }

        /// <summary>
        /// Similar to SetUnit, but the enum is cast directly to AntennaAmplitudeUnit, so the two
        /// enums' numeric values must line up.
        /// </summary>
        private void SetUnitPower(Measurements.EmiUtilities.AmplitudeUnitPowerWithPMHz input)
        {
            // For example, the input's dB microvolt value must cast to dB microvolts per meter,
            // the unit the disturbance-analyzer check below compares against.
            var unit = (AntennaAmplitudeUnit)input;

            if (CurrentMeasurement == m_danMeasurement)
            {
                if (unit != AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter)
                {
                    _messageService.PostErrorMsg(ScpiStatusNumber.SettingsConflict,
                        _resources.GetMessage("EMIReceiver.YUnitCantBeChanged"));
                }
                return;
            }
            else if (((AntennaUnit)_antennaFactorState.Value == AntennaUnit.E)
                && unit == AntennaAmplitudeUnit.DecibelMicroampere)
            {
                return;
            }

            // Both branches store the same unit; only the order of writes and the flag value
            // differ, and the per-MHz flag is written after the unit in the first branch.
            if (unit.IsPerMHz())
            {
                _yAxisUnit.Value = unit;
                _perMHzState.Value = true;
            }
            else
            {
                _perMHzState.Value = false;
                _yAxisUnit.Value = unit;
            }
        }

        /// <summary>
        /// These marker wrappers require the current measurement to implement IBWCC, because the as
        /// cast yields null otherwise.
        /// </summary>
        private void MarkerNormalStateUIAction(int intSuffix, bool bState)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            bwccMeas.MarkerNormalStateUIAction(intSuffix, bState);
        }

        private bool MarkerNormalStateQueryUIAction(int intSuffix)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.MarkerNormalStateQueryUIAction(intSuffix);
        }

        private void markerNormalXNodeUIAction(int intSuffix, double value)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            bwccMeas.markerNormalXNodeUIAction(intSuffix, value);
        }

        private double markerNormalXQueryUIAction(int intSuffix)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.markerNormalXQueryUIAction(intSuffix);
        }

        private double markerNormalYQueryUIAction(int intSuffix)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.markerNormalYQueryUIAction(intSuffix);
        }


        /// <summary>
        /// Delta-marker wrappers follow the same pattern and the same precondition as the
        /// normal-marker wrappers above.
        /// </summary>
        private void MarkerDeltaStateUIAction(int intSuffix, bool bState)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            bwccMeas.MarkerDeltaStateUIAction(intSuffix, bState);
        }

        private bool MarkerDeltaStateQueryUIAction(int intSuffix)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.MarkerDeltaStateQueryUIAction(intSuffix);
        }

        private void markerDeltaXNodeUIAction(int intSuffix, double value)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            bwccMeas.markerDeltaXNodeUIAction(intSuffix, value);
        }

        private double markerDeltaXQueryUIAction(int intSuffix)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.markerDeltaXQueryUIAction(intSuffix);
        }

        private double markerDeltaYQueryUIAction(int intSuffix)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.markerDeltaYQueryUIAction(intSuffix);
        }

        // Marker functions

        private void PeakSearchMax(int markerNum)
        {
            // Each peak-search wrapper acts only while the IF monitor spectrum is current and does
            // nothing for other measurements.
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchMax(markerNum);
            }
        }

        private void PeakSearchNext(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchNext(markerNum);
            }
        }

        private void PeakSearchNextLeft(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchNextLeft(markerNum);
            }
        }

        private void PeakSearchNextRight(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchNextRight(markerNum);
            }
        }

        private void PeakSearchMin(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchMin(markerNum);
            }
        }

        private void PeakSearchDeltaMax(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchDeltaMax(markerNum);
            }
        }

        private void PeakSearchDeltaNext(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchDeltaNext(markerNum);
            }
        }

        private void PeakSearchDeltaNextLeft(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchDeltaNextLeft(markerNum);
            }
        }

        private void PeakSearchDeltaNextRight(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchDeltaNextRight(markerNum);
            }
        }

        private void PeakSearchDeltaMin(int markerNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.MarkerDataHandler.PeakSearchDeltaMin(markerNum);
            }
        }

        // Display commands
        private void SetGridBott(double value)
        {
			// The value is read in the current Y-axis unit and written to the frequency scan's or
			// IF monitor's grid-bottom parameter; other measurements ignore it.
			if (CurrentMeasurement == m_freqScanMeasurement)
			{
                var gridBottomLevelParameter = m_freqScanMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(NameStrings.ESUGridBottomLevel);
				gridBottomLevelParameter.SetValue(_yAxisUnit.Value, value);

			}
			else if (CurrentMeasurement == m_IFSpectrumMeasurement)
			{
                var gridBottomLevelParameter = m_IFSpectrumMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(Measurements.IFMonitorSpectrum.NameStrings.GridBottomLevel);
				gridBottomLevelParameter.SetValue(_yAxisUnit.Value, value);
			}
		}

        /// <summary>
        /// Returns the current, default or minimum grid bottom, converting dBm anchors to the
        /// current unit unless that unit is dB microvolts per meter.
        /// </summary>
        private double QueryGridBott(QueryParameterValue value)
        {
			var impedance = this.DataDictionary.SafeGet<IImpedanceParameter>("Impedance");
			// NaN is returned whenever the current measurement is neither the frequency scan nor
			// the IF monitor.
			double val = double.NaN;
			switch (value)
			{
				case QueryParameterValue.Immediate:
				default:
					if ((CurrentMeasurement == m_freqScanMeasurement))
					{
                        val = m_freqScanMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(NameStrings.ESUGridBottomLevel).GetValue(_yAxisUnit.Value);
					}
					else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
					{
                        val = m_IFSpectrumMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(Measurements.IFMonitorSpectrum.NameStrings.GridBottomLevel).GetValue(_yAxisUnit.Value);
					}
					break;

				// The default anchor is -70 dBm, or 36.99 directly for dB microvolts per meter.
				case QueryParameterValue.Default:
					if ((CurrentMeasurement == m_freqScanMeasurement)
                        || (CurrentMeasurement == m_IFSpectrumMeasurement))
					{
						if (_yAxisUnit.Value.Equals(AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter))
						{
							val = 36.99;
						}
						else
						{
							val = YAxisConversion.ConvertFromDbm(-70.0, _yAxisUnit, impedance);
						}
					}
					break;

				// The minimum anchor is -270 dBm, or -163.01 directly for dB microvolts per meter.
				case QueryParameterValue.Min:
					if ((CurrentMeasurement == m_freqScanMeasurement)
                        || (CurrentMeasurement == m_IFSpectrumMeasurement))
					{
						if (_yAxisUnit.Value.Equals(AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter))
						{
							val = -163.01;
						}
						else
						{
							val = YAxisConversion.ConvertFromDbm(-270.0, _yAxisUnit, impedance);
						}
					}
					break;
			}
			return val;
        }

        /// <summary>
        /// Mirrors SetGridBott for the top-level parameters.
        /// </summary>
        private void SetGridTop(double value)
        {
			if (CurrentMeasurement == m_freqScanMeasurement)
			{
                var gridTopLevelState = m_freqScanMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(NameStrings.ESUGridTopLevel);
				gridTopLevelState.SetValue(_yAxisUnit.Value, value);

			}
			else if (CurrentMeasurement == m_IFSpectrumMeasurement)
			{
                var gridTopLevelState = m_IFSpectrumMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(Measurements.IFMonitorSpectrum.NameStrings.GridTopLevel);
				gridTopLevelState.SetValue(_yAxisUnit.Value, value);
			}
        }

		/// <summary>
		/// Mirrors QueryGridBott, with every anchor 100 dB higher: default 30 dBm or 136.99, and
		/// minimum -170 dBm or -63.01.
		/// </summary>
		private double QueryGridTop(QueryParameterValue value)
		{
			var impedance = this.DataDictionary.SafeGet<IImpedanceParameter>("Impedance");
			double val = double.NaN;
			switch (value)
			{
				case QueryParameterValue.Immediate:
				default:
					if ((CurrentMeasurement == m_freqScanMeasurement))
					{
                        val = m_freqScanMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(NameStrings.ESUGridTopLevel).GetValue(_yAxisUnit.Value);
					}
					else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
					{
                        val = m_IFSpectrumMeasurement.DataDictionary.SafeGet<IAmplitudeParameter>(Measurements.IFMonitorSpectrum.NameStrings.GridTopLevel).GetValue(_yAxisUnit.Value);
					}
					break;

				case QueryParameterValue.Default:
					if ((CurrentMeasurement == m_freqScanMeasurement)
                        || (CurrentMeasurement == m_IFSpectrumMeasurement))
					{
						if (_yAxisUnit.Value.Equals(AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter))
						{
							val = 136.99;
						}
						else
						{
							val = YAxisConversion.ConvertFromDbm(30, _yAxisUnit, impedance);
						}
					}

					break;

				case QueryParameterValue.Min:
					if ((CurrentMeasurement == m_freqScanMeasurement)
                        || (CurrentMeasurement == m_IFSpectrumMeasurement))
					{
						if (_yAxisUnit.Value.Equals(AntennaAmplitudeUnit.DecibelMicrovoltsPerMeter))
						{
							val = -63.01;
						}
						else
						{
							val = YAxisConversion.ConvertFromDbm(-170, _yAxisUnit, impedance);
						}
					}
					break;
			}
			return val;
		}

        // Tune & Listen Commands
        private void SetDemodType(DemodType demodType)
        {
            // Writes the DemodType parameter of the frequency scan or IF monitor; for other
            // measurements the command has no effect.
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                var demodParam = m_freqScanMeasurement.DataDictionary.SafeGet<IEnumParameter>("DemodType");
                demodParam.Value = demodType;
            }
            else if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                var demodParam = m_IFSpectrumMeasurement.DataDictionary.SafeGet<IEnumParameter>("DemodType");
                demodParam.Value = demodType;
            }
        }

        private DemodType QueryDemodType()
        {
           
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                return (DemodType)m_freqScanMeasurement.DataDictionary.SafeGet<IEnumParameter>("DemodType").Value;
            }
            else if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return (DemodType)m_IFSpectrumMeasurement.DataDictionary.SafeGet<IEnumParameter>("DemodType").Value;
            }
            // Off is reported for any measurement that has no DemodType parameter routed here.
            return DemodType.Off;
        }

        // Trace Data
        private void DoLoadTrace(EmiWhichTrace traceNum, ListValue traceData)
        {
            // Loading and querying traces both require the current measurement to implement IBWCC,
            // which handles the trace selection.
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            bwccMeas.DoLoadTrace(traceNum, traceData);
        }

        private ListValue TraceQueryCallback(EmiWhichTrace whichTrace)
        {
            IBWCC bwccMeas = CurrentMeasurement as IBWCC;
            return bwccMeas.TraceQueryCallback(whichTrace);
        }


        // Frequency/Span commands

        private void SetSpan(double val)
        {
            // Span goes to the IF monitor when it is current; every other measurement, not only
            // the frequency scan, routes to the frequency scan.
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.SetSpan(val);
            }
            else
            {
                m_freqScanMeasurement.SetSpan(val);
            }
        }

        private double GetSpan()
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return m_IFSpectrumMeasurement.GetSpan();
            }
            else
            {
                return m_freqScanMeasurement.GetSpan();
            }
        }

        // Limit command handlers

        private void LimitUpperCommand(int limitNum, ListValue lv)
        {
            // Upper-limit data is written only for the frequency scan or IF monitor; reads below
            // fall back to the frequency scan.
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.UpperCommand(limitNum, lv);
            }
            else if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.UpperCommand(limitNum, lv);
            }
        }

        /// <summary>
        /// The limit queries answer from the frequency scan unless the IF monitor is current, so
        /// they reply even while another measurement is active.
        /// </summary>
        private ListValue LimitUpperQuery(int limitNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return m_IFSpectrumMeasurement.EmiLimitUiFunctionality.UpperQuery(limitNum);
            }
            else
            {
                return m_freqScanMeasurement.EmiLimitUiFunctionality.UpperQuery(limitNum);
            }
        }

        private Int32 LimitXPointsQuery(int limitNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return m_IFSpectrumMeasurement.EmiLimitUiFunctionality.XPointsQuery(limitNum);
            }
            else
            {
                return m_freqScanMeasurement.EmiLimitUiFunctionality.XPointsQuery(limitNum);
            }
        }

        private Int32 LimitUpperPointsQuery(int limitNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return m_IFSpectrumMeasurement.EmiLimitUiFunctionality.UpperPointsQuery(limitNum);
            }
            else
            {
                return m_freqScanMeasurement.EmiLimitUiFunctionality.UpperPointsQuery(limitNum);
            }
        }

        /// <summary>
        /// Deleting, deleting all, copying, building and offset updates act only for the frequency
        /// scan and IF monitor, and they ignore other measurements.
        /// </summary>
        private void DeleteLimitCommand(int limitNum)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.DeleteLimit(limitNum);
            }
            else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.DeleteLimit(limitNum);
            }
        }

        public void DeleteAllLimitCommand()
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.DeleteAllLimits();
            }
            else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.DeleteAllLimits();
            }
        }

        /// <summary>
        /// Description and comment reach APD through its limit-line factory, in addition to the
        /// frequency scan and IF monitor.
        /// </summary>
        private void DescriptionCommand(int limitNum, string data)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.DescriptionCommand(limitNum, data);
            }
            else if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.DescriptionCommand(limitNum, data);
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                m_apdMeasurement.LimitLineStateFactory.DescriptionCommand(limitNum, data);
            }
        }

        /// <summary>
        /// Queries fall back to the frequency scan when neither the IF monitor nor APD is current.
        /// </summary>
        public string DescriptionQuery(int limitNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return m_IFSpectrumMeasurement.EmiLimitUiFunctionality.DescriptionQuery(limitNum);
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                return m_apdMeasurement.LimitLineStateFactory.DescriptionQuery(limitNum);
            }
            else
            {
                return m_freqScanMeasurement.EmiLimitUiFunctionality.DescriptionQuery(limitNum);
            }
        }

        private void CommentCommand(int limitNum, string data)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.CommentCommand(limitNum, data);
            }
            else if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.CommentCommand(limitNum, data);
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                m_apdMeasurement.LimitLineStateFactory.CommentCommand(limitNum, data);
            }
        }

        public string CommentQuery(int limitNum)
        {
            if (CurrentMeasurement == m_IFSpectrumMeasurement)
            {
                return m_IFSpectrumMeasurement.EmiLimitUiFunctionality.CommentQuery(limitNum);
            }
            else if (CurrentMeasurement == m_apdMeasurement)
            {
                return m_apdMeasurement.LimitLineStateFactory.CommentQuery(limitNum);
            }
            else
            {
                return m_freqScanMeasurement.EmiLimitUiFunctionality.CommentQuery(limitNum);
            }
        }

        private void CopyLimitCommand(int limitNumTo, LimitLines limitEnumFrom)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.CopyLimit(limitNumTo, limitEnumFrom);
            }
            else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.CopyLimit(limitNumTo, limitEnumFrom);
            }
        }

        public void BuildFromTraceEnum(int limitNum, TraceWOAll fromTrace)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.BuildFromTraceEnum(limitNum, fromTrace);
            }
            else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.BuildFromTraceEnum(limitNum, fromTrace);
            }
        }

        public void UpdateOffsetCommand(int limitNum)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                m_freqScanMeasurement.EmiLimitUiFunctionality.UpdateOffset(limitNum);
            }
            else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
            {
                m_IFSpectrumMeasurement.EmiLimitUiFunctionality.UpdateOffset(limitNum);
            }
        }

        /// <summary>
        /// The limit number is one-based; for example, LIMit2:FAIL? reads LimitHandler[1], and any
        /// result other than Pass counts as a fail.
        /// </summary>
        public bool QueryLimitFail(int limitNum)
        {
            if (CurrentMeasurement == m_freqScanMeasurement)
            {
                if (m_freqScanMeasurement.LimitHandler[limitNum - 1].PassFail != PassFailValue.Pass)
                    return true;
                else return false;
            }
            else if ((CurrentMeasurement == m_IFSpectrumMeasurement))
            {
                if (m_IFSpectrumMeasurement.LimitHandler[limitNum - 1].PassFail != PassFailValue.Pass)
                    return true;
                else return false;
            }
            // Measurements other than the frequency scan and IF monitor always report no fail.
            return false;
        }

        private InputCoupling GetInputCoupling()
        {
            IEnumParameter inputCoupling = this.DataDictionary.SafeGet<IEnumParameter>("Input Coupling");
            return (InputCoupling)inputCoupling.Value;
        }

        /// <summary>
        /// Applies input coupling after checking that the parameter is enabled; AC falls back to DC
        /// on platforms without AC coupling.
        /// </summary>
        private void SetInputCoupling(InputCoupling input)
        {
            Hashtable platformDatabaseHash = this.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            bool rfInputAC = platformDatabaseHash.SafeGet<bool>("RFInputACCoupling");

            IEnumParameter inputCoupling = this.DataDictionary.SafeGet<IEnumParameter>("Input Coupling");

            // A disabled parameter posts its own disabled message and leaves the value unchanged.
            if (!inputCoupling.Enabled)
            {
                _messageService.PostErrorMsg(ScpiStatusNumber.SettingsConflict,
                          inputCoupling.DisabledErrorMessage);
                return;
            }

            switch (input)
            {
                // AC
                case InputCoupling.AC:
                    // Without AC support the value is forced to DC before deciding whether to
                    // report an error.
                    if (rfInputAC == false)
                    {
                        inputCoupling.Value = InputCoupling.DC;

                        // On this product family, with one of the two models checked by
                        // IsBwccEsuMode and the frequency scan current, the fallback to DC happens
                        // without an error message.
                        if (LicenseUtil.InstrumentProductFamily == ProductFamilyEnum.E7774A 
							&& IsBwccEsuMode() && CurrentMeasurement == m_freqScanMeasurement)
                        {
                            return;
                        }

                        else
                        {
                            _messageService.PostErrorMsg(ScpiStatusNumber.IllegalParameterValue, CommonResources.WARNING_SPECTRUM_ANALYSIS_MODE_ONLY);
                        }
                    }
                    else
                    {
                        inputCoupling.Value = InputCoupling.AC;
                    }
                    break;
                // DC
                case InputCoupling.DC:
                    inputCoupling.Value = InputCoupling.DC;
                    break;
            }
        }
        /// <summary>
        /// True when the IdnModel parameter holds either of the two models tested below; it is read
        /// fresh from the dictionary rather than from m_idnModel.
        /// </summary>
        private bool IsBwccEsuMode()
        {
            IEnumParameter idnModelParameter = DataDictionary.SafeGet<IEnumParameter>(Names.IdnModel);
            return ((IdnModel)idnModelParameter.Value == IdnModel.ESU ||
                                (IdnModel)idnModelParameter.Value == IdnModel.ESL);
        }
        #endregion scpi tree helpers
        #region DoInitRestart Delegate
        /// <summary>
        /// Adapts the base configuration-measurement helper so that INITiate:FSCan runs through
        /// this application's restart routing.
        /// </summary>
        protected class EmiConfMeas : ConfMeas
        {

            public EmiConfMeas(IMeasurement meas, IApplication app) : base(meas, app)
            {
            }

            /// <summary>
            /// Makes the wrapped measurement current before the restart, which also goes through
            /// the CurrentMeasurement setter's abort and flag reset, and then restarts with suffix
            /// 2.
            /// </summary>
            public override void Initiate(OverlappedOperationEvent overlappedOperationEvent)
            {

                // to fix the edge case where EMIR has gone through the LBA correction calibration and goes back to FSC from LBA and Initiate the measurement
                _app.CurrentMeasurement = _meas;
                ((EMIReceiverApp)_app).DoInitRestartInt(overlappedOperationEvent, 2);
            }
        }
        #endregion

        /// <summary>
        /// Signature matching EmiConfMeas.Initiate, used when AddEMIConfInitNode builds the
        /// overlapped action.
        /// </summary>
        private delegate void DoInitRestartDelegate(OverlappedOperationEvent overlappedOperationEvent);

    }
}
