/*
 * Maps receiver-style SCPI commands onto state held in a shared data dictionary: the bandwidth
 * type, the three bargraph detectors and the sweep time. ConnectScpi registers three tree nodes.
 * Each node binds a Set method as the command handler and a Get method as the query handler to
 * data elements that carry the parsed arguments and the results. The handlers find every parameter
 * by key in m_data at call time, so those keys must already resolve there. A rejected setting
 * posts a SettingsConflict error with text from the "EMIReceiver" resource manager and leaves all
 * state untouched.
 */
namespace Agilent.SA.EMIReceiver
{
	using System;
	using System.Text;

	using Keysight.Ccl.Api;
	using Keysight.Ccl.Api.UI;
	using Keysight.Ccl.Api.UI.Scpi;

	using Sa.System;

	using Agilent.SA.Types;

	using Keysight.SA.Data;
	using Keysight.SA.InstConfInterfaces;

	using Agilent.SA.Application;
	using Agilent.SA.GPSA;
	using Agilent.SA.Utils;

	using Agilent.SA.Measurements;
	using Agilent.SA.InstInterfaces;

    public class ModeESUBwccStateFactory : StateFactoryBase
    {
        /// <summary>
        /// Dictionary that every getter and setter reads and writes. It is set once, in the
        /// constructor.
        /// </summary>
        private IDataDictionary m_data;

        /// <summary>
        /// handle the resource manager for messages
        /// </summary>
        private ISAResourceManager m_resources;
        /// <summary>
        /// Used only in the constructor, to obtain m_resources.
        /// </summary>
        ISAResourceManagerFactory factory = null;

        public ModeESUBwccStateFactory(IDataDictionary data) : base("ModeESUBwccStateFactory")
        {
            m_data = data;

            // The resource manager is resolved once here and reused for every error message the
            // setters post.
            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            m_resources = factory.GetResourceManager("EMIReceiver");
		}

        /// <summary>
        /// Walks bargraph slots 0 through BARGRAPH_NUM-1, skips slots whose state is false and
        /// joins one mnemonic per enabled slot. For example, slot 0 QuasiPeak on, slot 1 off and
        /// slot 2 Positive on gives "QPE,POS". A detector outside the six cases adds nothing. The
        /// text is handed back as the characters of a ListValue for the detector query.
        /// </summary>
        private ListValue GetRcvrDetector()
		{
            StringBuilder sb = new StringBuilder();
            ESUBwccBarGraphDetectorQuery[] d = new ESUBwccBarGraphDetectorQuery[3];
            // Both lookups use "as", so an entry of another type gives null and the indexing below
            // throws NullReferenceException.
            IEnumParameterArray barGrDet = m_data[Names.BargraphDetector] as IEnumParameterArray;
            IBooleanParameterArray barGrState = m_data[Names.BargraphState] as IBooleanParameterArray;
            for (int i = 0; i < BargraphStateFactory.BARGRAPH_NUM; i++)
            {
                if (barGrState[i].Value == true)
                {
                    switch ((Detector)barGrDet[i].Value)
                    {
                        // Cispr reads back as CAV. SetRcvrDetector stores Cispr when it is given
                        // CisprAverage.
                        case Detector.Cispr:
                            // The comma goes in once something was already written, so a
                            // list with slot 0 off starts with its first detector, e.g. "POS,QPE".
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("CAV");
                            break;
                        case Detector.Positive:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("POS");
                            break;
                        case Detector.Negative:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("NEG");
                            break;
                        case Detector.AverageVideo:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("AVER");
                            break;
                        case Detector.QuasiPeak:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("QPE");
                            break;
                        // RMS and CisprRMS are both stored as RmsVideoLinear, so either one reads
                        // back here as CRMS.
                        case Detector.RmsVideoLinear:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("CRMS");
                            break;
                    }
                }
            }

            return new ListValue(sb.ToString().ToCharArray());
		}

        /// <summary>
        /// Builds the same comma-joined text as GetRcvrDetector and returns it as a plain string.
        /// </summary>
        private string QueryRcvrDetector()
        {
            StringBuilder sb = new StringBuilder();
            ESUBwccBarGraphDetectorQuery[] d = new ESUBwccBarGraphDetectorQuery[3];
            IEnumParameterArray barGrDet = m_data[Names.BargraphDetector] as IEnumParameterArray;
            IBooleanParameterArray barGrState = m_data[Names.BargraphState] as IBooleanParameterArray;
            for (int i = 0; i < BargraphStateFactory.BARGRAPH_NUM; i++)
            {
                if (barGrState[i].Value == true)
                {
                    switch ((Detector)barGrDet[i].Value)
                    {
                        case Detector.Cispr:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("CAV");
                            break;
                        case Detector.Positive:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("POS");
                            break;
                        case Detector.Negative:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("NEG");
                            break;
                        case Detector.AverageVideo:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("AVER");
                            break;
                        case Detector.QuasiPeak:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("QPE");
                            break;
                        case Detector.RmsVideoLinear:
                            if (sb.Length != 0)
                                sb.Append(",");
                            sb.Append("CRMS");
                            break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The three arguments are the parsed detectors for slots 0, 1 and 2. The conflict checks
        /// run only when all three are something other than Off. A failed check returns before any
        /// slot is written, so a rejected command changes nothing.
        /// </summary>
        private void SetRcvrDetector(ESUBwccBarGraphDetector rcvrDet1, ESUBwccBarGraphDetector rcvrDet2, ESUBwccBarGraphDetector rcvrDet3)
        {
            ESUBwccBarGraphDetector[] rcvrDet = new ESUBwccBarGraphDetector[3] { rcvrDet1, rcvrDet2, rcvrDet3 };

            // The indices stand for EMI detector categories: 0 is QuasiPeak, 1 is CisprAverage and
            // 2 is RMS or CisprRMS.
            bool[] detectSelectionCheck = new bool[3];
            bool averSelectionCheck = false;

            IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
            
            // If any slot is Off, the checks are skipped entirely. For example, QuasiPeak,
            // CisprAverage, Off goes straight to the write loop.
            if ((rcvrDet[0] != ESUBwccBarGraphDetector.Off) && (rcvrDet[1] != ESUBwccBarGraphDetector.Off) && (rcvrDet[2] != ESUBwccBarGraphDetector.Off))
            {
                // Marks which EMI detector categories (QP, CISPR average, RMS) and whether average are selected.
                for (int i=0; i<3; i++)
                {
                    if (rcvrDet[i] == ESUBwccBarGraphDetector.QuasiPeak)
                    {
                        detectSelectionCheck[0] = true;
                    }

                    if (rcvrDet[i] == ESUBwccBarGraphDetector.CisprAverage)
                    {
                        detectSelectionCheck[1] = true;
                    }

                    if ((rcvrDet[i] == ESUBwccBarGraphDetector.RMS) || (rcvrDet[i] == ESUBwccBarGraphDetector.CisprRMS))
                    {
                        detectSelectionCheck[2] = true;
                    }

                    if (rcvrDet[i] == ESUBwccBarGraphDetector.Average)
                    {
                        averSelectionCheck = true;
                    }
                }

                int emiDetectCount = 0;
                
                for (int i=0; i<3; i++)
                {
                    // Convert.ToInt16 turns each flag into 1 or 0. The sum therefore counts
                    // distinct categories, not detectors: QuasiPeak, QuasiPeak, QuasiPeak counts
                    // 1.
                    emiDetectCount += Convert.ToInt16((detectSelectionCheck[i]));
                }

                // Three EMI detectors check
                if (emiDetectCount == 3)
                {
                    // For example, QuasiPeak, CisprAverage and CisprRMS fill all three categories,
                    // so the command is refused.
                    msgService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, m_resources.GetMessage("EMIReceiver.ThreeEMIDetectorsNotAllowed"));

                    return;
                }
                else
                {
                    // Average may sit beside QuasiPeak but not beside CisprAverage or either RMS.
                    // Average, QuasiPeak, Positive passes; Average, CisprAverage, Positive is
                    // refused.
                    if (averSelectionCheck == true)
                    {
                        if ((detectSelectionCheck[1]) || (detectSelectionCheck[2]))
                        {
                            msgService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, m_resources.GetMessage("EMIReceiver.EMIDetectorsAverageNotAllowed"));

                            return;
                        }
                    }
                }
            }
            // Always 3, the length of the array built from the three arguments.
            int detectorLength = rcvrDet.Length;

            IEnumParameterArray barGrDet = m_data[Names.BargraphDetector] as IEnumParameterArray;
            IBooleanParameterArray barGrState = m_data[Names.BargraphState] as IBooleanParameterArray;
            
            // Slot i takes rcvrDet[i]. Off only clears the slot's state and keeps its old
            // detector, which GetRcvrDetector then skips because the state is false.
            for (int i = 0; i < detectorLength; i++)
            {
                switch (rcvrDet[i])
                {
                    case ESUBwccBarGraphDetector.Positive:
                        barGrDet[i].Value = Detector.Positive;
                        barGrState[i].Value = true;
                        break;
                    case ESUBwccBarGraphDetector.Negative:
                        barGrDet[i].Value = Detector.Negative;
                        barGrState[i].Value = true;
                        break;
                    case ESUBwccBarGraphDetector.RMS:
                        barGrDet[i].Value = Detector.RmsVideoLinear;
                        barGrState[i].Value = true;
                        break;
                    // CisprRMS and RMS store the same detector, so the two cannot be told apart
                    // afterwards.
                    case ESUBwccBarGraphDetector.CisprRMS:
                        barGrDet[i].Value = Detector.RmsVideoLinear;
                        barGrState[i].Value = true;
                        break;
                    case ESUBwccBarGraphDetector.Average:
                        barGrDet[i].Value = Detector.AverageVideo;
                        barGrState[i].Value = true;
                        break;
                    case ESUBwccBarGraphDetector.CisprAverage:
                        barGrDet[i].Value = Detector.Cispr;
                        barGrState[i].Value = true;
                        break;
                    case ESUBwccBarGraphDetector.QuasiPeak:
                        barGrDet[i].Value = Detector.QuasiPeak;
                        barGrState[i].Value = true;
                        break;
                    case ESUBwccBarGraphDetector.Off:
                        barGrState[i].Value = false;
                        break;
                }
            }
		}

        /// <summary>
        /// This function is to return a value for the FilterType primitive. 
        /// The return value is always an enum constant for this primitive.
        /// </summary>
        /// <returns>filter type</returns>
        private BWTypeBwcc GetBWType()
        {
            // Reports the value stored under "BW Type Bwcc", which SetBWType keeps equal to what
            // it actually applied.
            IEnumParameter bwType = m_data.SafeGet<IEnumParameter>("BW Type Bwcc");

            return (Agilent.SA.Types.BWTypeBwcc)bwType.Value;
        }

        /// <summary>
        /// This function is to handle the value that set to the FilterType primitive
        /// </summary>
        private void SetBWType(BWTypeBwcc bwTypeSet)
		{
            // All parameters are fetched before the switch. The pulse-mode flag lives in the
            // nested "FSCan" dictionary, reached by a direct cast that throws InvalidCastException
            // if that entry is not a DataDictionary.
            IEnumParameter  rbwFilterBw = m_data.SafeGet<IEnumParameter>("Resolution Bandwidth Filter Bandwidth");
            IEnumParameter  bwType = m_data.SafeGet<IEnumParameter>("BW Type Bwcc");
            IEnumParameter emcMode = m_data.SafeGet<IEnumParameter>(Names.EmcStandard);
            IEnumParameter idnModel = m_data.SafeGet<IEnumParameter>(Names.IdnModel);
            IBooleanParameter rbwPulseMode = ((DataDictionary)m_data["FSCan"]).SafeGet<IBooleanParameter>(Agilent.SA.Measurements.FrequencyScan.NameStrings.RbwPulseMode);

            IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();

            // Type3dB, Type6dB and Impulse take effect only while the EMC standard is Off;
            // otherwise an error is posted and nothing changes. Each accepted case writes the
            // filter and the stored type together and turns pulse mode off.
            switch(bwTypeSet)
            {
                case BWTypeBwcc.Type3dB:
                    if ((EmcStandard)emcMode.Value == EmcStandard.Off)
                    {
                        rbwFilterBw.Value = RbwFilterBw.Num3dB;
                        bwType.Value = BWTypeBwcc.Type3dB;
                        rbwPulseMode.Value = false;
                    }
                    else
                    {
                        msgService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, m_resources.GetMessage("EMIReceiver.FunctionUnavailableforEMCStd"));
                    }
                    break;

                case BWTypeBwcc.Type6dB:
                    if ((EmcStandard)emcMode.Value == EmcStandard.Off)
                    {
                        rbwFilterBw.Value = RbwFilterBw.Num6dB;
                        bwType.Value = BWTypeBwcc.Type6dB;
                        rbwPulseMode.Value = false;
                    }
                    else
                    {
                        msgService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, m_resources.GetMessage("EMIReceiver.FunctionUnavailableforEMCStd"));
                    }
                    break;

                case BWTypeBwcc.Impulse:
                    if ((EmcStandard)emcMode.Value == EmcStandard.Off)
                    {
                        rbwFilterBw.Value = RbwFilterBw.Impulse;
                        bwType.Value = BWTypeBwcc.Impulse;
                        rbwPulseMode.Value = false;
                    }
                    else
                    {
                        msgService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, m_resources.GetMessage("EMIReceiver.FunctionUnavailableforEMCStd"));
                    }
                    break;

                // With the IDN model Off, Noise follows the same rule as the cases above. With any
                // other IDN model, Noise is not applied: the EMC standard is switched Off and the
                // 3 dB filter is set instead.
                case BWTypeBwcc.Noise:
                    if ((IdnModel)idnModel.Value == IdnModel.Off)
                    {
                        if ((EmcStandard)emcMode.Value == EmcStandard.Off)
                        {
                            rbwFilterBw.Value = RbwFilterBw.Noise;
                            bwType.Value = BWTypeBwcc.Noise;
                            rbwPulseMode.Value = false;
                        }
                        else
                        {
                            msgService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, m_resources.GetMessage("EMIReceiver.FunctionUnavailableforEMCStd"));
                        }
                    }
                    else
                    {
                        emcMode.Value = EmcStandard.Off;
                        rbwFilterBw.Value = RbwFilterBw.Num3dB;
                        bwType.Value = BWTypeBwcc.Type3dB;
                        rbwPulseMode.Value = false;
                    }
                    break;

                // FftBw is never stored as such. It switches the EMC standard Off and stores
                // Type3dB, so a later query answers Type3dB.
                case BWTypeBwcc.FftBw:
                    emcMode.Value = EmcStandard.Off;
                    rbwFilterBw.Value = RbwFilterBw.Num3dB;
                    bwType.Value = BWTypeBwcc.Type3dB;
                    rbwPulseMode.Value = false;
                    break;

                // Turns the EMC standard on and pulse mode on. The filter and the stored type keep
                // their current values.
                case BWTypeBwcc.EmcStd:
                    emcMode.Value = EmcStandard.Std;
                    rbwPulseMode.Value = true;
                    break;
            }
        }

        /// <summary>
        /// Values of 10 ms or more are stored as given. Any smaller value stores 10 ms. The warning
        /// depends on the instrument: when the family is not Bench or the IDN model is Off, every
        /// value below 10 ms warns with 10 ms as the minimum. On a Bench unit with an IDN model
        /// set, only values below 100 µs warn, naming 100 µs; for example, 500 µs stores 10 ms
        /// without a warning.
        /// </summary>
        private void SetDwellTime(double val)
        {
            ITimeParameter measTime = m_data.SafeGet<ITimeParameter>(Names.MeasTime);
            IEnumParameter idnModel = m_data.SafeGet<IEnumParameter>(Names.IdnModel);

            if (val >= 10.0E-3)
            {
                measTime.Value = val;
            }
            else
            {
                if ((LicenseUtil.InstrumentProductFamily != ProductFamilyEnum.Bench) || ((IdnModel)idnModel.Value == IdnModel.Off))
                {
                    EmiUtilities.PostWarningValueClippedToMin(val, 10.0E-3);
                }
                else 
			    {
				    if (val < 100.0E-6)
				    {
					    EmiUtilities.PostWarningValueClippedToMin(val, 100.0E-6);
				    }
			    }
                measTime.Value = 10.0E-3;
            }
        }

        /// <summary>
        /// Max and Min return the parameter's own limits. Any other value, including the Immediate
        /// default set in ConnectScpi, returns the current dwell time.
        /// </summary>
        private double GetDwellTime(QueryParameterValue value)
        {
            ITimeParameter measTime = m_data.SafeGet<ITimeParameter>(Names.MeasTime);

            switch (value)
            {
                case QueryParameterValue.Max:
                    return measTime.MaxValue;

                case QueryParameterValue.Min:
                    return measTime.MinValue;

                default:
                    return measTime.Value;
            }
        }

        /// <summary>
        /// Wires the receiver-compatible commands: the bandwidth filter type, the three receiver
        /// detectors and the dwell time, whose query also answers MIN and MAX.
        /// </summary>
        public void ConnectScpi(ScpiTree tree)
        {
            // The command and the query share one element: the command reads the parsed type from
            // it and the query writes its result into it.
            EnumDataElement bwTypeElement = new EnumDataElement(BWTypeBwcc.Type3dB);
            EnumParameter bwType = new EnumParameter(bwTypeElement);
            CommandUIAction bwTypeCommand = new CommandUIAction(new SetBWTypeDelegate(this.SetBWType), null, bwTypeElement);
            QueryUIAction bwTypeQuery = new QueryUIAction(new GetBWTypeDelegate(this.GetBWType), bwTypeElement);
            tree.AddNodeToRoot("[:SENSe]:BANDwidth[:RESolution]:TYPE",
                new ScpiCommand(new ScpiParameter[] { bwType }, bwTypeCommand), new ScpiQuery(null, bwTypeQuery, bwType));

            // One element per bargraph slot, each starting at Off. The command hands all three to
            // SetRcvrDetector in slot order.
            EnumDataElement[] detElements = new EnumDataElement[3];
            ScpiParameter[] detParams = new ScpiParameter[3];
            for (int i = 0; i < 3; i++)
            {
                detElements[i] = new EnumDataElement(ESUBwccBarGraphDetector.Off);
                detParams[i] = new EnumParameter(detElements[i]);
            }
            CommandUIAction detCommand = new CommandUIAction(new SetRcvrDetectorDelegate(this.SetRcvrDetector), null, detElements);
            // Starts as an empty list. GetRcvrDetector supplies the value the query returns.
            ListDataElement detList = new ListDataElement(new ListValue(new double[0]));
            QueryUIAction detQuery = new QueryUIAction(new GetRcvrDetectorDelegate(this.GetRcvrDetector), detList);
            tree.AddNodeToRoot("[:SENSe]:DETector:RECeiver[:FUNCtion]",
                new ScpiCommand(detParams, detCommand), new ScpiQuery(null, detQuery, new ListParameter(detList)));

            DoubleDataElement dwellElement = new DoubleDataElement(0.0, AccuracyFactory.Relative(10));
            DecimalNumericParameter dwell = new DecimalNumericParameter(dwellElement);
            EnumDataElement dwellQueryElement = new EnumDataElement(QueryParameterValue.Immediate);
            EnumParameter dwellQueryParam = new EnumParameter(dwellQueryElement);
            // Marked optional so that a bare query falls back to Immediate and GetDwellTime
            // returns the current value.
            dwellQueryParam.IsOptional = true;
            CommandUIAction dwellCommand = new CommandUIAction(new SetDwellTimeDelegate(this.SetDwellTime), null, dwellElement);
            QueryUIAction dwellQuery = new QueryUIAction(new GetDwellTimeDelegate(this.GetDwellTime), dwellElement, dwellQueryElement);
            tree.AddNodeToRoot("[:SENSe]:SWEep:TIME",
                new ScpiCommand(new ScpiParameter[] { dwell }, dwellCommand), new ScpiQuery(new ScpiParameter[] { dwellQueryParam }, dwellQuery, dwell));
        }

        /// <summary>
        /// Each delegate must match the signature of the handler it wraps, so changing a handler's
        /// parameters means changing its delegate as well.
        /// </summary>
        private delegate BWTypeBwcc GetBWTypeDelegate();

        private delegate double GetDwellTimeDelegate(QueryParameterValue value);

        private delegate ListValue GetRcvrDetectorDelegate();

        private delegate string GetRcvrVoidHandler();

        private delegate void SetBWTypeDelegate(BWTypeBwcc filterType);

        private delegate void SetDwellTimeDelegate(double val);

        private delegate void SetRcvrDetectorDelegate(ESUBwccBarGraphDetector detector1, ESUBwccBarGraphDetector detector2, ESUBwccBarGraphDetector detector3);
    }
}
