/*
 * Defines the state of three receiver meters, also called bargraphs. Each meter has its own
 * detector, on/off and update flags, limit settings and power readings. The meters share a dwell
 * time, peak-hold settings and auto-range switches. The constructor builds each parameter with its
 * defaults and ranges, and binds SCPI commands through SetScpiCommand and the ScpiExtender.
 * ConnectScpi then rewires the existing METer and CALCulate:METer nodes of a SCPI tree, so that
 * detector, limit-line, limit-fail and power requests reach private callbacks. These callbacks
 * turn the 1-based SCPI suffix into an array index and read the arrays at request time.
 * DoResetMaxHoldTime copies the current readings into the held peak values.
 */
using System;
using System.Collections;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.AppCommon;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Owns one parameter, or one parameter array sized BARGRAPH_NUM, for each meter setting and
    /// reading. It exposes them only through the SCPI bindings and callbacks below.
    /// </summary>
    public class BargraphStateFactory : StateFactoryBase
    {
        #region Fields
        /// <summary>
        /// Shared data dictionary. The power queries and the max-hold reset read it again on each
        /// call, for "Impedance", "Y Axis Unit" and "Center Frequency UI".
        /// </summary>
        private IDataDictionary m_data;
        /// <summary>
        /// Number of meters. It sizes every per-meter array, is the upper bound of the selected
        /// bargraph, and is the numeric suffix count set on the METer SCPI node.
        /// </summary>
        public static readonly int BARGRAPH_NUM = 3;
        /// <summary>
        /// Only meter 1 starts switched on. Index i holds the default for meter i+1.
        /// </summary>
        private static readonly bool[] DefaultBargraphStateArray = new[] { true, false, false };
        /// <summary>
        /// Every meter starts with no limit line in use. This must have at least BARGRAPH_NUM
        /// entries, because the constructor indexes it per meter.
        /// </summary>
        private static readonly Enum[] DefaultUseLimitLineArray = new Enum[] { UseLimitLine.Off, UseLimitLine.Off, UseLimitLine.Off };
        /// <summary>
        /// The selected meter is 1-based, from 1 to BARGRAPH_NUM, and is not an array index.
        /// </summary>
        private IIntParameter m_selectedBargraph;
        private IEnumParameterArray m_detectorArray;
        private IBooleanParameterArray m_bargraphStateArray;
        private IBooleanParameterArray m_bargraphUpdateArray;
        /// <summary>
        /// Per-meter integers, all 0 by default. They are hidden from the customer and are never
        /// saved or recalled.
        /// </summary>
        private IIntParameterArray m_bargraphDetectorMapping;
        private ITimeParameter m_measTime;
        private ImmediateAction m_resetMaxHoldTime;
        /// <summary>
        /// When true, the held peak is meant to be reset on a frequency change. Only the flag and
        /// its SCPI binding are built here.
        /// </summary>
        private IBooleanParameter _resetMaxHoldOnFreqChange;
        private IAmplitudeParameterArray m_maxPower;
        private IFrequencyParameterArray m_maxPowerFreq;
        private ITimeParameter m_maxHoldTime;
        private IEnumParameter m_maxHoldTimeType;
        private IAmplitudeParameterArray m_currPower;
        private IAmplitudeParameterArray m_currBarPower;
        private IAmplitudeParameterArray m_maxBarPower;
        private IBooleanParameterArray m_limitDisplay;
        private IAmplitudeParameterArray m_limitAmplitude;
        /// <summary>
        /// Per-meter pass/fail flags. LimitTest and LimitAllTest overwrite them each time a limit
        /// query runs.
        /// </summary>
        private IBooleanParameterArray m_limitFail;
        private IBooleanParameter m_limitAllFail;
        private IEnumParameterArray m_useLimitLineArray;
        private IBooleanParameter m_autoRange;
        private IBooleanParameter m_autoRangeAttenProtetion;
        private IBooleanParameter m_autoPreamp;
        private ScpiExtender m_scpiExtender;
        private ISAResourceManager m_resources;
        private ISAResourceManagerFactory factory;
        private IAmplitudeParameter signalResult;
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor needs data to hold a "PlatformDatabase" Hashtable with "EMCSupportAvail"
        /// as a bool and "SweepTimeDefault" as a double. Unboxing a missing entry throws. It also
        /// needs the "Y Axis Unit", "Impedance" and, later, "Center Frequency UI" entries, and the
        /// resource manager is fetched before any parameter is built.
        /// </summary>
        public BargraphStateFactory(IDataDictionary data, ScpiExtender scpiExtender)
            : base("BargraphStateFactory")
        {
            this.signalResult = new AmplitudeParameter();
            this.m_data = data;
            this.m_scpiExtender = scpiExtender;

            Hashtable platformDatabase = data.SafeGet<Hashtable>("PlatformDatabase");
            bool emcSupportAvail = (bool)platformDatabase["EMCSupportAvail"];

            this.factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            // The disabled-state messages for the detectors, meter states, limit display and dwell
            // time all come from this resource manager, under "EMIReceiver.MeasurementRunning".
            this.m_resources = factory.GetResourceManager("EMIReceiver");

            m_selectedBargraph = new IntParameter();
            m_selectedBargraph.Key = Names.SelectedBargraph;
            m_selectedBargraph.MinValue = 1;
            m_selectedBargraph.MaxValue = BARGRAPH_NUM;
            // Value and default both start at meter 1.
            m_selectedBargraph.DefaultValue = m_selectedBargraph.Value = 1;
            m_selectedBargraph.SaveRecallType = SaveRecallType.Application;

            // The detector choices come from DetectorCoupling, and the array-level default is
            // Peak. Each element then takes its own default from
            // DetectorCoupling.DefaultMeterDetector[i], so that table must have at least
            // BARGRAPH_NUM entries.
            m_detectorArray = new EnumParameterArray<Detector>(DetectorCoupling.GetDetectorMembers(), true);
            m_detectorArray.Key = Names.BargraphDetector;
            m_detectorArray.SaveRecallType = SaveRecallType.Application;

            m_detectorArray.Size = BARGRAPH_NUM;
            m_detectorArray.DefaultValue = Detector.Peak;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_detectorArray[i].CustomerVisible = true;
                m_detectorArray[i].DisabledErrorMessage = "";
                m_detectorArray[i].DisplayName = "";
                m_detectorArray[i].FormatProvider = null;
                m_detectorArray[i].Key = "";
                m_detectorArray[i].DefaultValue = m_detectorArray[i].Value = DetectorCoupling.DefaultMeterDetector[i];
                // This overwrites the empty message set a few lines above, so each element ends up
                // with the resource message.
                m_detectorArray[i].DisabledErrorMessage = m_resources.GetMessage("EMIReceiver.MeasurementRunning");
            }

            m_bargraphStateArray = new BooleanParameterArray();
            m_bargraphStateArray.CustomerVisible = true;
            m_bargraphStateArray.DefaultValue = false;
            m_bargraphStateArray.DisabledErrorMessage = "";
            m_bargraphStateArray.Key = Names.BargraphState;
            m_bargraphStateArray.SaveRecallType = SaveRecallType.Application;
            m_bargraphStateArray.Size = BARGRAPH_NUM;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_bargraphStateArray[i].CustomerVisible = true;
                m_bargraphStateArray[i].DisabledErrorMessage = "";
                m_bargraphStateArray[i].DisplayName = "";
                m_bargraphStateArray[i].FormattedValue = "Off";
                // The value is set together with the default from DefaultBargraphStateArray, so
                // after construction meter 1 is on and meters 2 and 3 are off.
                m_bargraphStateArray[i].Value = m_bargraphStateArray[i].DefaultValue = DefaultBargraphStateArray[i];
                m_bargraphStateArray[i].FormatProvider = null;
                m_bargraphStateArray[i].Key = "";
                m_bargraphStateArray[i].WrapAround = true;
                m_bargraphStateArray[i].DisabledErrorMessage = m_resources.GetMessage("EMIReceiver.MeasurementRunning");
            }
            // The string concatenation gives ":DISPlay:METer<3>[:STATe]". This puts the meter
            // count inside the suffix brackets, where the single-parameter bindings below use
            // "<>".
            SetScpiCommand(m_bargraphStateArray, (":DISPlay:METer<" + BARGRAPH_NUM + ">[:STATe]"), false);

            m_bargraphUpdateArray = new BooleanParameterArray();
            m_bargraphUpdateArray.CustomerVisible = true;
            m_bargraphUpdateArray.DefaultValue = false;
            m_bargraphUpdateArray.DisabledErrorMessage = "";
            m_bargraphUpdateArray.Key = Names.BargraphUpdate;
            m_bargraphUpdateArray.SaveRecallType = SaveRecallType.Application;
            m_bargraphUpdateArray.Size = BARGRAPH_NUM;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_bargraphUpdateArray[i].CustomerVisible = true;
                m_bargraphUpdateArray[i].DisabledErrorMessage = "";
                m_bargraphUpdateArray[i].DisplayName = "";
                m_bargraphUpdateArray[i].FormattedValue = "Off";
                // Update is on for every meter by default. No SCPI command is bound to this array
                // here.
                m_bargraphUpdateArray[i].Value = m_bargraphUpdateArray[i].DefaultValue = true;
                m_bargraphUpdateArray[i].FormatProvider = null;
                m_bargraphUpdateArray[i].Key = "";
                m_bargraphUpdateArray[i].WrapAround = true;
            }

            m_bargraphDetectorMapping = new IntParameterArray();
            m_bargraphDetectorMapping.CustomerVisible = false;
            m_bargraphDetectorMapping.DisabledErrorMessage = "";
            m_bargraphDetectorMapping.Key = Names.BargraphDetectorMapping;
            m_bargraphDetectorMapping.SaveRecallType = SaveRecallType.None;
            m_bargraphDetectorMapping.Size = BARGRAPH_NUM;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_bargraphDetectorMapping[i].CustomerVisible = true;
                m_bargraphDetectorMapping[i].DisabledErrorMessage = "";
                m_bargraphDetectorMapping[i].DisplayName = "";
                m_bargraphDetectorMapping[i].FormatProvider = null;
                m_bargraphDetectorMapping[i].Key = "";
                m_bargraphDetectorMapping[i].DefaultValue = m_bargraphDetectorMapping[i].Value = 0;
            }

            // The reset action is shared through the data dictionary under Names.ResetMaxHoldTime.
            // If one already exists, it is reused and keeps whatever callback it has. Only a newly
            // created action is added to the dictionary and wired to DoResetMaxHoldTime. The SCPI
            // command is bound in both cases.
            m_resetMaxHoldTime = data[Names.ResetMaxHoldTime] as ImmediateAction;
            if (m_resetMaxHoldTime == null)
            {
                m_resetMaxHoldTime = new ImmediateAction();
                data.Add(Names.ResetMaxHoldTime, m_resetMaxHoldTime);
                m_resetMaxHoldTime.CallbackDelegate = new ImmediateActionDelegate(DoResetMaxHoldTime);
            }
            m_scpiExtender.SetImmediateActionCommand(m_resetMaxHoldTime, "[:SENSe]:METer<>:PHOLd:RESet");

            this._resetMaxHoldOnFreqChange = new BooleanParameter();
            this._resetMaxHoldOnFreqChange.Key = Names.ResetMaxHoldOnFreqChange;
            this._resetMaxHoldOnFreqChange.DefaultValue = false;
            this._resetMaxHoldOnFreqChange.Value = this._resetMaxHoldOnFreqChange.DefaultValue;
            this._resetMaxHoldOnFreqChange.SaveRecallType = SaveRecallType.Application;

            SetScpiCommand(this._resetMaxHoldOnFreqChange, "[:SENSe]:METer:PHOLd:RESet:FREQuency");

            m_limitDisplay = new BooleanParameterArray();
            m_limitDisplay.CustomerVisible = true;
            m_limitDisplay.DefaultValue = false;
            m_limitDisplay.DisabledErrorMessage = "";
            m_limitDisplay.Key = Names.BargraphLimitDisplay;
            m_limitDisplay.SaveRecallType = SaveRecallType.Application;
            m_limitDisplay.Size = BARGRAPH_NUM;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_limitDisplay[i].CustomerVisible = true;
                m_limitDisplay[i].DisabledErrorMessage = "";
                m_limitDisplay[i].DisplayName = "";
                m_limitDisplay[i].DefaultValue = m_limitDisplay[i].Value = false;
                m_limitDisplay[i].FormatProvider = null;
                m_limitDisplay[i].FormattedValue = "Off";
                m_limitDisplay[i].Key = "";
                m_limitDisplay[i].WrapAround = true;
                m_limitDisplay[i].DisabledErrorMessage = m_resources.GetMessage("EMIReceiver.MeasurementRunning");
            }
            // The resulting command path is ":CALCulate:METer<3>:LIMit:STATe".
            SetScpiCommand(m_limitDisplay, (":CALCulate:METer<" + BARGRAPH_NUM + ">:LIMit:STATe"), false);

            // Limits are allowed from -356.99 to 143.01 and default to -26.99. NaN is allowed, and
            // because the limit tests compare with ">", a NaN limit never makes a meter fail.
            m_limitAmplitude = new AmplitudeParameterArray();
            m_limitAmplitude.Key = Names.BargraphLimitAmplitude;
            m_limitAmplitude.Size = BARGRAPH_NUM;
            m_limitAmplitude.MaximumValue = 143.01;
            m_limitAmplitude.MinimumValue = -356.99;
            m_limitAmplitude.SaveRecallType = SaveRecallType.Application;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_limitAmplitude[i].Key = "";
                m_limitAmplitude[i].DisplayName = "Limit";
                m_limitAmplitude[i].AmplitudeUnit = data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
                m_limitAmplitude[i].Impedance = data.SafeGet<IImpedanceParameter>("Impedance");
                m_limitAmplitude[i].NanAllowed = true;
                // Limit values are shown with two fixed decimals. Step keys move the value by 1.0,
                // and the knob moves it by 0.1 per tick at 48 ticks per revolution.
                m_limitAmplitude[i].Accuracy = AccuracyFactory.Fixed(2);
                m_limitAmplitude[i].RpgTicksPerRevolution = 48;
                m_limitAmplitude[i].DefaultValue = m_limitAmplitude[i].Value = -26.99;
                m_limitAmplitude[i].StepProvider = new ConstantStepProvider(1.0);
                m_limitAmplitude[i].RpgProvider = new ConstantStepProvider(0.1);
            }
            SetScpiCommand(m_limitAmplitude, (":CALCulate:METer<" + BARGRAPH_NUM + ">:LIMit[:DATA]"), false);

            // This builds the member table for the limit-line choice by hand, as Off and Line1 to
            // Line6. Each member takes its GUI and SCPI names from EnumUtils and uses its integer
            // value. Only these seven members are offered by the array built from this table.
            EnumMemberInfoHashtable podetectordetectoruseratteninfo
                = new EnumMemberInfoHashtable();
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Off,
                          EnumUtils.GetGuiName(UseLimitLine.Off, null), EnumUtils.GetScpiName(UseLimitLine.Off, null), (int)UseLimitLine.Off, true, true));
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Line1,
                           EnumUtils.GetGuiName(UseLimitLine.Line1, null), EnumUtils.GetScpiName(UseLimitLine.Line1, null), (int)UseLimitLine.Line1, true, true));
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Line2,
                           EnumUtils.GetGuiName(UseLimitLine.Line2, null), EnumUtils.GetScpiName(UseLimitLine.Line2, null), (int)UseLimitLine.Line2, true, true));
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Line3,
                           EnumUtils.GetGuiName(UseLimitLine.Line3, null), EnumUtils.GetScpiName(UseLimitLine.Line3, null), (int)UseLimitLine.Line3, true, true));
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Line4,
                           EnumUtils.GetGuiName(UseLimitLine.Line4, null), EnumUtils.GetScpiName(UseLimitLine.Line4, null), (int)UseLimitLine.Line4, true, true));
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Line5,
                           EnumUtils.GetGuiName(UseLimitLine.Line5, null), EnumUtils.GetScpiName(UseLimitLine.Line5, null), (int)UseLimitLine.Line5, true, true));
            podetectordetectoruseratteninfo.Add(new EnumMemberInfo(UseLimitLine.Line6,
                         EnumUtils.GetGuiName(UseLimitLine.Line6, null), EnumUtils.GetScpiName(UseLimitLine.Line6, null), (int)UseLimitLine.Line6, true, true));

           m_useLimitLineArray = new EnumParameterArray<UseLimitLine>(
                podetectordetectoruseratteninfo, true);
            m_useLimitLineArray.Key = Names.UseLimitLine;
            m_useLimitLineArray.SaveRecallType = SaveRecallType.Application;

            m_useLimitLineArray.Size = BARGRAPH_NUM;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_useLimitLineArray[i].CustomerVisible = true;
                m_useLimitLineArray[i].DisabledErrorMessage = "";
                m_useLimitLineArray[i].DisplayName = "";
                m_useLimitLineArray[i].FormatProvider = null;
                m_useLimitLineArray[i].Key = "";
                m_useLimitLineArray[i].DefaultValue = m_useLimitLineArray[i].Value = DefaultUseLimitLineArray[i];
            }

            // The dwell time defaults to the platform's "SweepTimeDefault" and is limited to
            // 0.01–100 s. Knob changes go through MeterRpgProvider, and step keys go through
            // ThreePPDStepProvider.
            m_measTime = new TimeParameter();
            m_measTime.Key = Names.MeasTime;
            m_measTime.DisplayName = "Dwell Time";
            m_measTime.DefaultValue = (double)platformDatabase["SweepTimeDefault"];
            m_measTime.Value = m_measTime.DefaultValue;
            m_measTime.MinValue = 0.01;
            m_measTime.MaxValue = 100.0;
            m_measTime.FormatString = "{0:A3}s";
            m_measTime.StepProvider = new ThreePPDStepProvider();
            m_measTime.RpgProvider = new MeterRpgProvider();
            m_measTime.RpgTicksPerRevolution = 48;
            m_measTime.DisabledErrorMessage = m_resources.GetMessage("EMIReceiver.MeasurementRunning");
            // ConnectScpi later copies the "[:SENSe]:METer:DETector:DWELl" node and reattaches it
            // after replacing DETector.
            SetScpiCommand(m_measTime, "[:SENSe]:METer<>:DETector:DWELl");

            // The held peak power per meter starts at -1000, the same value the power queries
            // substitute for NaN.
            m_maxPower = new AmplitudeParameterArray();
            m_maxPower.Key = Names.MaxDetectorPower;
            m_maxPower.Size = BARGRAPH_NUM;
            m_maxPower.MinimumValue = -1000;
            m_maxPower.MaximumValue = 1000;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_maxPower[i].Key = "";
                m_maxPower[i].AmplitudeUnit = data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
                m_maxPower[i].Impedance = data.SafeGet<IImpedanceParameter>("Impedance");
                m_maxPower[i].FormatString = "{0:A4}dBm";
                m_maxPower[i].DefaultValue = m_maxPower[i].Value = -1000;
                m_maxPower[i].NanAllowed = true;
            }
            // The frequency of each held peak is NaN until DoResetMaxHoldTime stamps it with the
            // center frequency. Its limits come from the platform's "FreqMin" and "FreqMax".
            m_maxPowerFreq = new FrequencyParameterArray();
            m_maxPowerFreq.Key = Names.MaxDetectorPowerFreq;
            m_maxPowerFreq.Size = BARGRAPH_NUM;
            m_maxPowerFreq.MinimumValue = platformDatabase.SafeGet<double>("FreqMin");
            m_maxPowerFreq.MaximumValue = platformDatabase.SafeGet<double>("FreqMax");
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_maxPowerFreq[i].Key = "";
                m_maxPowerFreq[i].FormatString = "{0:A7}Hz";
                m_maxPowerFreq[i].NanAllowed = true;
                m_maxPowerFreq[i].DefaultValue = Double.NaN;
                m_maxPowerFreq[i].Value = Double.NaN;
                m_maxPowerFreq[i].Accuracy = AccuracyFactory.Complex(12);
            }

            // The peak-hold adjustable time ranges from 0.5 to 1000 s and defaults to 2.0 s. Typed
            // entries and knob steps both use a 0.1 s linear sequence.
            m_maxHoldTime = new TimeParameter();
            m_maxHoldTime.Key = Names.MaxHoldTime;
            m_maxHoldTime.MaxValue = 1000;
            m_maxHoldTime.MinValue = 0.5;
            m_maxHoldTime.DisplayName = "Pk Hold Adj Time";
            m_maxHoldTime.FormatString = "{0:F1} s";
            m_maxHoldTime.EntryQuantizer = new LinearSequenceProvider(0.100);
            m_maxHoldTime.DefaultValue = m_maxHoldTime.Value = 2.0;
            m_maxHoldTime.StepProvider = new ThreePPDStepProvider();
            m_maxHoldTime.RpgProvider = new LinearSequenceProvider(0.100);
            m_maxHoldTime.RpgTicksPerRevolution = 48;
            m_maxHoldTime.SaveRecallType = SaveRecallType.Application;
            SetScpiCommand(m_maxHoldTime, "[:SENSe]:METer<>:PHOLd:ADJustable");

            // The peak-hold type starts as Adjustable, which pairs with m_maxHoldTime above.
            m_maxHoldTimeType = new EnumParameter<MaxHoldTimeType>(true);
            m_maxHoldTimeType.Value = m_maxHoldTimeType.DefaultValue = MaxHoldTimeType.Adjustable;
            m_maxHoldTimeType.Key = Names.MaxHoldTimeType;
            m_maxHoldTimeType.SaveRecallType = SaveRecallType.Application;
            SetScpiCommand(m_maxHoldTimeType, "[:SENSe]:METer<>:PHOLd:TYPE");

            // The current power and the current and held bar powers all follow the same pattern as
            // m_maxPower: per-meter values in the Y-axis unit and impedance from the dictionary, a
            // default of -1000, and NaN allowed.
            m_currPower = new AmplitudeParameterArray();
            m_currPower.Key = Names.CurrDetectorPower;
            m_currPower.Size = BARGRAPH_NUM;
            m_currPower.MinimumValue = -1000;
            m_currPower.MaximumValue = 1000;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_currPower[i].Key = "";
                m_currPower[i].AmplitudeUnit = data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
                m_currPower[i].Impedance = data.SafeGet<IImpedanceParameter>("Impedance");
                m_currPower[i].FormatString = "{0:A4}dBm";
                m_currPower[i].DefaultValue = m_currPower[i].Value = -1000;
                m_currPower[i].NanAllowed = true;
            }
            m_currBarPower = new AmplitudeParameterArray();
            m_currBarPower.Key = Names.CurrDetectorBarPower;
            m_currBarPower.Size = BARGRAPH_NUM;
            m_currBarPower.MinimumValue = -1000;
            m_currBarPower.MaximumValue = 1000;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_currBarPower[i].Key = "";
                m_currBarPower[i].AmplitudeUnit = m_data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
                m_currBarPower[i].Impedance = m_data.SafeGet<IImpedanceParameter>("Impedance");
                m_currBarPower[i].FormatString = "{0:A4}dBm";
                m_currBarPower[i].DefaultValue = m_currBarPower[i].Value = -1000;
                m_currBarPower[i].NanAllowed = true;
            }

            m_maxBarPower = new AmplitudeParameterArray();
            m_maxBarPower.Key = Names.MaxDetectorBarPower;
            m_maxBarPower.Size = BARGRAPH_NUM;
            m_maxBarPower.MinimumValue = -1000;
            m_maxBarPower.MaximumValue = 1000;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_maxBarPower[i].Key = "";
                m_maxBarPower[i].AmplitudeUnit = m_data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
                m_maxBarPower[i].Impedance = m_data.SafeGet<IImpedanceParameter>("Impedance");
                m_maxBarPower[i].FormatString = "{0:A4}dBm";
                m_maxBarPower[i].DefaultValue = m_maxBarPower[i].Value = -1000;
                m_maxBarPower[i].NanAllowed = true;
            }

            // Only the defaults are set here. The values are written by the limit tests when a
            // FAIL query runs.
            m_limitFail = new BooleanParameterArray();
            m_limitFail.Key = Names.MeterLimitFail;
            m_limitFail.Size = BARGRAPH_NUM;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_limitFail[i].DefaultValue = false;
            }

            m_limitAllFail = new BooleanParameter();
            m_limitAllFail.Key = Names.MeterLimitAllFail;
            m_limitAllFail.DefaultValue = false;

            m_autoRange = new BooleanParameter();
            m_autoRange.Key = Names.AutoRange;
            m_autoRange.DefaultValue = false;
            m_autoRange.SaveRecallType = SaveRecallType.Application;
            // The alias lets the ":INPut:ATTenuation:AUTO" form reach the same parameter as the
            // METer form.
            SetScpiCommand(m_autoRange, "[:SENSe]:METer<>:ATTenuation:AUTO");
            SetScpiCommandAlias(m_autoRange,   ":INPut:ATTenuation:AUTO");

            m_autoRangeAttenProtetion = new BooleanParameter();
            m_autoRangeAttenProtetion.Key = Names.AutoRangeAttenProtection;
            m_autoRangeAttenProtetion.DefaultValue = false;
            m_autoRangeAttenProtetion.SaveRecallType = SaveRecallType.Application;
            SetScpiCommand(m_autoRangeAttenProtetion, "[:SENSe]:METer<>:ATTenuation:PROTection");
            SetScpiCommandAlias(m_autoRangeAttenProtetion, ":INPut:ATTenuation:PROTection");
            // Three command paths reach this one protection flag: the METer form and two aliases.
            SetScpiCommandAlias(m_autoRangeAttenProtetion, "[:SENSe]:FSCan:FINal:ATTenuation:PROTection");

            m_autoPreamp = new BooleanParameter();
            m_autoPreamp.Key = Names.AutoPreamp;
            m_autoPreamp.DefaultValue = false;
            m_autoPreamp.SaveRecallType = SaveRecallType.Application;
            SetScpiCommand(m_autoPreamp, "[:SENSe]:METer<>:GAIN:AUTO");
            SetScpiCommandAlias(m_autoPreamp, ":INPut:GAIN:AUTO");

           
        }
        #endregion


        #region SCPI Connections (for EMI Receiver application)
        /// <summary>
        /// ConnectScpi expects the tree to already contain "[:SENSe]:METer", its DETector and
        /// DETector:DWELl nodes, "CALCulate:METer" and "CALCulate:METer:LIMit". FindNode results
        /// are used without null checks. The steps must run in order, because the dwell node is
        /// copied before the DETector node it hangs under is deleted.
        /// </summary>
        public void ConnectScpi(ScpiTree tree)
        {
            ScpiNode sourceNode = tree.FindNode("[:SENSe]:METer:DETector");
            //source analyzer scpi won't be executed in EMI Receiver app, prevent the problem of re-entrant.
            ScpiNode extraNode = tree.FindNode("[:SENSe]:METer:DETector:DWELl");
            // A deep copy is taken here so the dwell branch still exists after DeleteGrandchild
            // removes the original DETector node below.
            ScpiNode node = extraNode.DeepCopy();

            ScpiNode parentNode = tree.FindNode("[:SENSe]:METer");
            parentNode.DeleteGrandchild(sourceNode);
            // Setting the suffix count to BARGRAPH_NUM lets METer1 to METer3 be addressed. The
            // same suffix element is handed to the detector command and query, so the suffix
            // number arrives as their trace argument.
            parentNode.NumericSuffix = new NumericSuffixDataElement(BARGRAPH_NUM);
            NumericSuffixDataElement traceNumber = parentNode.NumericSuffix;
            // One EnumDataElement carries the detector value both ways. The command reads it to
            // call SetDetectorType, and the query fills it from GetDetectorType.
            EnumDataElement detTypeElement = new EnumDataElement(TraceDetector.Peak);
            EnumParameter detType = new EnumParameter(detTypeElement);
            CommandUIAction detTypeCommand = new CommandUIAction(new SetDetectorTypeDelegate(this.SetDetectorType), null, traceNumber, detTypeElement);
            ScpiCommand setDetectorType = new ScpiCommand(new ScpiParameter[] { detType }, detTypeCommand);
            QueryUIAction detTypeQuery = new QueryUIAction(new GetDetectorTypeDelegate(this.GetDetectorType),
                detTypeElement, traceNumber);
            ScpiQuery getDetectorType = new ScpiQuery(null, detTypeQuery, detType);
            // This re-creates DETector as a set/query node under METer, routed to this class
            // instead of the deleted node.
            parentNode.AddChild("DETector", setDetectorType, getDetectorType);
            
            //source analyzer needs to use [DETector] set the detector.
            ScpiNode nodeDetector = tree.FindNode("[:SENSe]:METer:DETector");
            // The copy made before the deletion is attached under the new DETector node, so the
            // dwell command stays reachable.
            nodeDetector.AddChild(node);

            ScpiNode nodeLimit = tree.FindNode("CALCulate:METer");
            ScpiNode node1 = tree.FindNode("CALCulate:METer:LIMit");
            // The CALCulate:METer suffix element is shared by the FAIL and ULLine actions, so the
            // meter number in the command becomes their barNumber or selectedBargraph argument.
            NumericSuffixDataElement limitNumber = nodeLimit.NumericSuffix;
            BooleanDataElement limitFailElement = new BooleanDataElement(false);
            BoolParameter limitFailParam = new BoolParameter(limitFailElement);
            QueryUIAction limitFailQuery = new QueryUIAction(new LimitFailDelegate(this.LimitTest), 
                limitFailElement, limitNumber);
            ScpiQuery limitQuery = new ScpiQuery(null, limitFailQuery, limitFailParam);
            // LIMit:FAIL is query-only, so the set-command slot is null.
            node1.AddChild("FAIL", null, limitQuery);
            BooleanDataElement limitFailAllElement = new BooleanDataElement(false);
            BoolParameter limitFailAllParam = new BoolParameter(limitFailAllElement);
            QueryUIAction limitFailAllQuery = new QueryUIAction(new LimitAllFailDelegate(this.LimitAllTest),
                limitFailAllElement);
            ScpiQuery limitAllQuery = new ScpiQuery(null, limitFailAllQuery, limitFailAllParam);
            // ALL:FAIL takes no suffix element, so LimitAllTest sees every meter at once.
            ScpiNode nodeLimitALL = node1.AddChild("ALL");
            nodeLimitALL.AddChild("FAIL", null, limitAllQuery);
            EnumDataElement useLimitLineTypeElement = new EnumDataElement(UseLimitLine.Off);
            EnumParameter useLimitLineType = new EnumParameter(useLimitLineTypeElement);
            CommandUIAction useLimitLineTypeCommand = new CommandUIAction(new
                SetUseLimitLineTypeDelegate(this.SetUseLimitLineType), null, limitNumber, useLimitLineTypeElement);
            ScpiCommand setuseLimitLineType = new ScpiCommand(new ScpiParameter[] { useLimitLineType }, useLimitLineTypeCommand);
            QueryUIAction useLimitLineTypeQuery = new QueryUIAction(new GetuseLimitLineTypeDelegate(this.GetUseLimitLineType),
                useLimitLineTypeElement, limitNumber);
            ScpiQuery getuseLimitLineType = new ScpiQuery(null, useLimitLineTypeQuery, useLimitLineType);
            // ULLine binds both a set command and a query to the limit-line choice of the
            // addressed meter.
            node1.AddChild("ULLine", setuseLimitLineType, getuseLimitLineType);

            ListDataElement m_IniValue = new ListDataElement(new double[] { 9.9100E+37 });
            // This list parameter starts empty. Each power query fills its data element with
            // BARGRAPH_NUM values, formatted as ASCII with 15 fixed decimals.
            ListParameter powerparam = new ListParameter(new ListDataElement(new ListValue(new double[0])));

            powerparam.OutputFormat = ListResponseFormat.Ascii;
            powerparam.OutputParameter = new DecimalNumericParameter(new DoubleDataElement(0.0, AccuracyFactory.Fixed(15)));

            // The POWer node is added under CALCulate:METer and looked up again by path so the two
            // queries can be attached to it. Both queries share powerparam.
            ScpiNode nodePower = nodeLimit.AddChild("POWer");
            ScpiNode node2 = tree.FindNode("CALCulate:METer:POWer");
            QueryUIAction measCurrQuery = new QueryUIAction(new GetPowerDelegate(this.GetMetersCurrentPower),
                powerparam.DataElement);
            ScpiQuery measCurrListQuery = new ScpiQuery(null, measCurrQuery, powerparam);
            // "[CURRent]" makes CURRent optional, so a plain POWer query also returns the current
            // readings.
            node2.AddChild("[CURRent]", null, measCurrListQuery);

            QueryUIAction measPeakQuery = new QueryUIAction(new GetPowerDelegate(this.GetMetersPeakPower),
                powerparam.DataElement);
            ScpiQuery measPeakListQuery = new ScpiQuery(null, measPeakQuery, powerparam);
            node2.AddChild("PEAK", null, measPeakListQuery);
        }

        /// <summary>
        /// These private delegates give the callback signatures that the UI actions invoke. The int
        /// argument is the 1-based SCPI suffix.
        /// </summary>
        private delegate void SetDetectorTypeDelegate(int trace,TraceDetector detType);
        private delegate TraceDetector GetDetectorTypeDelegate(int trace);

        /// <summary>
        /// LimitAllTest refreshes every per-meter fail flag and returns true when at least one
        /// meter's current power is strictly above its limit. For example, with current powers -20,
        /// -40 and NaN against a limit of -26.99 for each meter, meter 1 fails (6.99 &gt; 0). Meter
        /// 2 passes, and so does meter 3, because any comparison with NaN is false. The result is
        /// true.
        /// </summary>
        private bool LimitAllTest()
        {
            // The overall flag is cleared first, so it only reflects this pass. Any failing meter
            // sets it again.
            m_limitAllFail.Value = false;
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                if ((m_currPower[i].Value - m_limitAmplitude[i].Value) > 0)
                {
                    m_limitFail[i].Value = true;
                    m_limitAllFail.Value = true;
                }
                else
                {
                    m_limitFail[i].Value = false;
                }
            }

            return m_limitAllFail.Value;
        }

        private delegate bool LimitAllFailDelegate();

        /// <summary>
        /// barNumber is the 1-based suffix and becomes index barNumber - 1. No range check is made
        /// here. A meter fails only when its current power is strictly above its limit, so equal
        /// values pass. For example, a current power of -30 against a limit of -26.99 gives -3.01,
        /// so the meter passes.
        /// </summary>
        private bool LimitTest(int barNumber)
        {
            if ((m_currPower[barNumber - 1].Value - m_limitAmplitude[barNumber - 1].Value) > 0)
            {
                m_limitFail[barNumber - 1].Value = true;
            }
            else
            {
                m_limitFail[barNumber - 1].Value = false;
            }

            return m_limitFail[barNumber - 1].Value;
        }

        private delegate bool LimitFailDelegate(int barNumber);

        /// <summary>
        /// This maps the SCPI detector enum onto the meter Detector enum for the meter trace - 1.
        /// Any value not listed leaves the meter's detector unchanged.
        /// </summary>
        private void SetDetectorType(int trace, TraceDetector detType)
        {
            switch(detType)
            {
                case TraceDetector.Peak:
                    m_detectorArray[trace - 1].Value = Detector.Peak;
                    break;
                case TraceDetector.Pit:
                    m_detectorArray[trace - 1].Value = Detector.Pit;
                    break;
                case TraceDetector.QuasiPeak:
                    m_detectorArray[trace - 1].Value = Detector.QuasiPeak;
                    break;
                case TraceDetector.EmiAverage:
                    m_detectorArray[trace - 1].Value = Detector.EmiAverage;
                    break;
                case TraceDetector.RmsAverage:
                    m_detectorArray[trace - 1].Value = Detector.RmsAverage;
                    break;
                case TraceDetector.Average:
                    m_detectorArray[trace - 1].Value = Detector.Average;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// This is the reverse mapping for queries. A Detector value outside the six listed is
        /// reported as Peak.
        /// </summary>
        private TraceDetector GetDetectorType(int trace)
        {
            switch((Detector)m_detectorArray[trace - 1].Value)
            {
                case Detector.Peak: return TraceDetector.Peak;
                case Detector.Pit: return TraceDetector.Pit;
                case Detector.QuasiPeak: return TraceDetector.QuasiPeak;
                case Detector.EmiAverage: return TraceDetector.EmiAverage;
                case Detector.RmsAverage: return TraceDetector.RmsAverage;
                case Detector.Average: return TraceDetector.Average;
                default: return TraceDetector.Peak;
            }
        }

        private void SetUseLimitLineType(int selectedBargraph, UseLimitLine useLimitLineType)
        {
            // Required by the Command Expert 2.0 in A.06.53. There is no API interface corresponding this change.

            IMessageService msgServ = InstrumentServiceProvider.GetService<IMessageService>();
            // If there is no application container or current application, the request is dropped
            // with no message.
            IApplicationContainer appcon = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<IApplicationContainer>();
            if (appcon != null)
            {
                IApplication bApp = appcon.CurrentApplication as IApplication;
                if (bApp != null)
                {
                    // When the current measurement is named "SCHart", "APD" or "DANalyzer", the
                    // request is refused with an error message and the stored choice is not
                    // changed.
                    if ((bApp.CurrentMeasurement.Name=="SCHart") || (bApp.CurrentMeasurement.Name=="APD") || (bApp.CurrentMeasurement.Name=="DANalyzer"))
                    {
                        msgServ.PostErrorMsg(ScpiStatusNumber.MsgSCPIinvalidInApp, CommonResources.MessSCPInotPerfromedInApp);
                        return;
                    }
                    // selectedBargraph is the 1-based suffix, so meter 2 writes index 1.
                    m_useLimitLineArray[selectedBargraph - 1].Value = useLimitLineType;
                }
            }
        }
        private UseLimitLine GetUseLimitLineType(int selectedBargraph)
        {
            // This returns the stored limit-line choice for the 1-based meter number, unchanged by
            // the measurement check in the setter.
            return (UseLimitLine)m_useLimitLineArray[selectedBargraph - 1].Value;
        }
        private delegate void SetUseLimitLineTypeDelegate(int selectedBargraph, UseLimitLine useLimitLineType);
        private delegate UseLimitLine GetuseLimitLineTypeDelegate(int selectedBargraph);

        /// <summary>
        /// GetMetersCurrentPower reads the impedance and Y-axis unit afresh on every query, so the
        /// returned list follows the current unit setting. Each meter's dBm value goes through
        /// YAxisConversion.ConvertFromDbm in meter order. A NaN reading is replaced by -1000 dBm
        /// before conversion, so the list always holds BARGRAPH_NUM numbers.
        /// </summary>
        private ListValue GetMetersCurrentPower()
        {
            IImpedanceParameter impaValue = m_data.SafeGet<IImpedanceParameter>("Impedance");
            IAmplitudeUnitParameter yaxisUnitValue = m_data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
            double[] currPowerValue = new double[BARGRAPH_NUM];

            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                if (Double.IsNaN(m_currPower[i].Value))
                    currPowerValue[i] = YAxisConversion.ConvertFromDbm(-1000.0, yaxisUnitValue, impaValue);
                else
                    currPowerValue[i] = YAxisConversion.ConvertFromDbm(m_currPower[i].Value, yaxisUnitValue, impaValue);
            }

            ListValue retVal;
            retVal = new SAListValue(currPowerValue);
            return retVal;
        }
        private delegate ListValue GetPowerDelegate();
        /// <summary>
        /// This works the same way as GetMetersCurrentPower but reads the held peak values in
        /// m_maxPower, with NaN again replaced by -1000 dBm.
        /// </summary>
        private ListValue GetMetersPeakPower()
        {
            IImpedanceParameter impaValue = m_data.SafeGet<IImpedanceParameter>("Impedance");
            IAmplitudeUnitParameter yaxisUnitValue = m_data.SafeGet<IAmplitudeUnitParameter>("Y Axis Unit");
            double[] peakPowerValue = new double[BARGRAPH_NUM];

            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                if (Double.IsNaN(m_maxPower[i].Value))
                    peakPowerValue[i] = YAxisConversion.ConvertFromDbm(-1000.0, yaxisUnitValue, impaValue);
                else
                    peakPowerValue[i] = YAxisConversion.ConvertFromDbm(m_maxPower[i].Value, yaxisUnitValue, impaValue);
            }

            ListValue retVal;
            retVal = new SAListValue(peakPowerValue);
            return retVal;
        }

        /// <summary>
        /// This is the callback signature wired to the shared reset action in the constructor.
        /// </summary>
        public delegate void ImmediateActionDelegate();

        /// <summary>
        /// DoResetMaxHoldTime restarts the peak hold for every meter by copying the current power
        /// and current bar power into the held values. It also stamps each held-peak frequency with
        /// the current center frequency. It needs "Center Frequency UI" in the dictionary, because
        /// its value is read without a null check.
        /// </summary>
        public void DoResetMaxHoldTime()
        {
            IFrequencyParameter cfParamValue = m_data.SafeGet<IFrequencyParameter>("Center Frequency UI");
            for (int i = 0; i < BARGRAPH_NUM; i++)
            {
                m_maxPower[i].Value = m_currPower[i].Value;
                m_maxBarPower[i].Value = m_currBarPower[i].Value;
                m_maxPowerFreq[i].Value = cfParamValue.Value;
            }
        }
        #endregion
    }
}
