/*
 * Adapts the recall soft panel to the EMI receiver measurements, deciding everything from the SCPI
 * name of the current measurement. Clicking the recall data key retargets that key's branch to the
 * import panel type that matches the measurement, so the panel that opens next fits the active
 * mode. The label of the selected item is built from enum parameters in the shared data
 * dictionary: a file-type enum picks the branch, a per-type selection enum maps to a number, and
 * that number is appended to a resource base text. When the panel becomes active it forces the
 * trace key visible and sets its enabled state, and the trace subpanel it points to disables its
 * own trace key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI.Scpi;
using Agilent.SA.Measurements;
using EMIReceiverApplication;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Measurements.Apd;
using Agilent.SA.Measurements.StripChart;
using Agilent.SA.Measurements.EMIReceiver;
using Agilent.SA.Measurements.DisturbanceAnalyzer;
using FScanNames = Agilent.SA.Measurements.FrequencyScan.NameStrings;
using ApdNames = Agilent.SA.Measurements.Apd.NameStrings;
using SchNames = Agilent.SA.Measurements.StripChart.NameStrings;
using DanNames = Agilent.SA.Measurements.DisturbanceAnalyzer.NameStrings;


namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// The RecallPanelInfo class to support the Recall panel of the EMI receiver measurements. It has the following responsibilities:
    /// 
    /// 1. Attach the import data panel of the current measurement to the Recall Data button
    /// 2. Return the text of the selected recall item
    /// 3. Show the trace key during ActiveContext, enabled only for the disturbance analyzer
    /// </summary>
    public class EmiRecallPanelInfo : RecallPanelInfo
    {
        /// <summary>
        /// Static, so it is shared by every instance rather than held per panel. The two-argument
        /// constructor writes it, and both OnClickRecallData and GetSelectedButtonText read it. The
        /// one-argument constructor leaves it unchanged, so those two methods depend on a value
        /// stored by an earlier two-argument construction. Each new two-argument construction
        /// replaces the stored view for all instances.
        /// </summary>
        static private EMIReceiverApp m_appView = null;
        /// <summary>
        /// args[0] must be an EMIReceiverApp. An empty array throws IndexOutOfRangeException, and
        /// an element of another type makes the cast throw InvalidCastException.
        /// </summary>
        public EmiRecallPanelInfo(Agilent.SA.InstInterfaces.IDataDictionary data, object[] args)
            : base(data)
        {
            m_appView = (EMIReceiverApp)args[0];
            HelpContext = 32057;
        }

        /// <summary>
        /// Sets neither the shared application view nor HelpContext, so both keep whatever values
        /// they already had.
        /// </summary>
        public EmiRecallPanelInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data)
        {
        }

        /// <summary>
        /// Swaps the branch target of the recall data key before it branches. The switch compares
        /// exact, case-sensitive strings, so "FSCan" matches but "FSCAN" does not.
        /// </summary>
        protected override void OnClickRecallData(object sender, EventArgs e)
        {
            switch (m_appView.CurrentMeasurement.ScpiName)
            {
                case "FSCan":
                    m_recallDataBtn.BranchContext =
                        new SoftPanelActivationInfo(typeof(FreqScanImportDataPanelInfo));
                    break;
                case "APD":
                    m_recallDataBtn.BranchContext =
                        new SoftPanelActivationInfo(typeof(ApdImportDataPanelInfo));
                    break;
                case "SCHart":
                    m_recallDataBtn.BranchContext =
                        new SoftPanelActivationInfo(typeof(StripChartImportDataPanelInfo));
                    break;
                case "DANalyzer":
                    m_recallDataBtn.BranchContext =
                        new SoftPanelActivationInfo(typeof(DanImportDataPanelInfo));
                    break;
                // This branch is the only one that passes an argument array, and that array
                // carries the shared application view to the monitor's import panel info.
                case "MONitor":
                    m_recallDataBtn.BranchContext =
                        new SoftPanelActivationInfo(typeof(EmiImportDataPanelInfo), new object[] { m_appView });
                    break;
                // Any other SCPI name leaves BranchContext as it was, so the key keeps branching
                // to the panel set on an earlier click.
                default: break;
            }
        }

        // return text of button depending on recall data type
        protected override string GetSelectedButtonText()
        {
            // All three start empty, and every path that sets nothing returns "". An empty num
            // also acts as a flag: most branches build "baseText num" only when a number was
            // found.
            string label = "";
            string baseText = "";
            string num = "";

            // The label is read from the shared application view, so it reflects whichever
            // measurement is current at call time.
            string mode_Scpi = m_appView.CurrentMeasurement.ScpiName;
            switch (mode_Scpi)
            {
                case "FSCan":
                    {
                        // retrieve data file type enum
                        IEnumParameter fileImportTypeEnum = _dataDictionary.SafeGet<IEnumParameter>(FScanNames.FreqScanImportDataType);
                        // Only this branch fetches through SafeGet. The other branches use the
                        // indexer with an as-cast, which yields null for an entry that is not an
                        // IEnumParameter, and reading .Value on null then throws
                        // NullReferenceException.
                        FScanImportExportDataType fileType = (FScanImportExportDataType)fileImportTypeEnum.Value;
                        // Full, AmptdCorr and Limit set baseText and num and rely on the check
                        // after the switch. ScanTbl, SigLst and CorrGrp write label directly and
                        // leave num empty, so that check does not overwrite them.
                        switch (fileType)
                        {
                            case FScanImportExportDataType.Full:
                                {
                                    baseText = SoftpanelResources.Trace;
                                    IEnumParameter traceSelected = _dataDictionary[FScanNames.FreqScanImportSelectedTrace] as IEnumParameter;
                                    TraceWOAll trace = (TraceWOAll)traceSelected.Value;
                                    // Only Trace1 to Trace3 are mapped. Any other value leaves num
                                    // empty, and the label stays "".
                                    switch (trace)
                                    {
                                        case TraceWOAll.Trace1:
                                            num = "1";
                                            break;
                                        case TraceWOAll.Trace2:
                                            num = "2";
                                            break;
                                        case TraceWOAll.Trace3:
                                            num = "3";
                                            break;
                                    }
                                    break;
                                }
                            case FScanImportExportDataType.AmptdCorr:
                                {
                                    baseText = SoftpanelResources.AmptdCorr;
                                    IEnumParameter ampcorSelected = _dataDictionary[FScanNames.FreqScanImportSelectedAmptdCorr] as IEnumParameter;
                                    AmptdCorr ampcor = (AmptdCorr)ampcorSelected.Value;
                                    // The eight correction slots map one-to-one to "1" through
                                    // "8". For example, AmptdCorr3 yields num "3", so the label
                                    // becomes the AmptdCorr resource text followed by " 3".
                                    switch (ampcor)
                                    {
                                        case AmptdCorr.AmptdCorr1:
                                            num = "1";
                                            break;
                                        case AmptdCorr.AmptdCorr2:
                                            num = "2";
                                            break;
                                        case AmptdCorr.AmptdCorr3:
                                            num = "3";
                                            break;
                                        case AmptdCorr.AmptdCorr4:
                                            num = "4";
                                            break;
                                        case AmptdCorr.AmptdCorr5:
                                            num = "5";
                                            break;
                                        case AmptdCorr.AmptdCorr6:
                                            num = "6";
                                            break;
                                        case AmptdCorr.AmptdCorr7:
                                            num = "7";
                                            break;
                                        case AmptdCorr.AmptdCorr8:
                                            num = "8";
                                            break;

                                    }
                                    break;
                                }
                            case FScanImportExportDataType.Limit:
                                {
                                    baseText = SoftpanelResources.Limit;
                                    IEnumParameter limitSelected = _dataDictionary[FScanNames.FreqScanImportSelectedLimit] as IEnumParameter;
                                    LimitLines limit = (LimitLines)limitSelected.Value;
                                    // The number here follows this enum's case order, not the
                                    // limit's position in the monitor branch. For example,
                                    // CISPRAVQPK_B is "1" here, while in the monitor branch
                                    // cisprAvgB is "1" and cispr_AvQp_B is "5".
                                    switch (limit)
                                    {
                                        case LimitLines.CISPRAVQPK_B:
                                            num = "1";
                                            break;
                                        case LimitLines.CISPRQPk_B:
                                            num = "2";
                                            break;
                                        case LimitLines.CISPRAVg_B:
                                            num = "3";
                                            break;
                                        case LimitLines.CISPRQPk_A:
                                            num = "4";
                                            break;
                                        case LimitLines.CISPRAVg_A:
                                            num = "5";
                                            break;
                                        case LimitLines.MILSTD_461E:
                                            num = "6";
                                            break;
                                    }
                                    break;
                                }
                            case FScanImportExportDataType.ScanTbl:
                                {
                                    label = SoftpanelResources.ScanTable;
                                    break;
                                }
                            case FScanImportExportDataType.SigLst:
                                {
                                    label = SoftpanelResources.SignalList;
                                    break;
                                }
                            case FScanImportExportDataType.CorrGrp:
                                {
                                    label = SoftpanelResources.CorrGroup;
                                    break;
                                }
                        }
                        // Joins with one space. For example, a Full file with Trace2 selected
                        // gives the Trace resource text, then " 2".
                        if (num != "")
                            label = baseText + " " + num;
                        break;
                    }

                case "APD":
                    {
                        // retrieve data file type enum
                        IEnumParameter fileImportTypeEnum = _dataDictionary[ApdNames.ApdImportDataType] as IEnumParameter;
                        ApdImportExportDataType fileType = (ApdImportExportDataType)fileImportTypeEnum.Value;
                        // Unlike the other modes, APD has no num check after this switch. Full and
                        // SigLst write fixed English literals rather than resource strings, and
                        // AmptdCorr and Limit always assign label even when no number matched.
                        switch (fileType)
                        {
                            case ApdImportExportDataType.Full:
                                {
                                    IEnumParameter apdtracesel = _dataDictionary[ApdNames.ApdImportSelectedTrace] as IEnumParameter;
                                    ApdTraceWAll apdtrace = (ApdTraceWAll)apdtracesel.Value;
                                    // Trace1 gives "Trace- Meas" and Trace2 gives "Trace- Meas 2".
                                    // Any other value, which includes the all-traces choice the
                                    // enum name suggests, leaves the label "".
                                    switch (apdtrace)
                                    {
                                        case ApdTraceWAll.Trace1:
                                            label = "Trace- Meas";
                                            break;
                                        case ApdTraceWAll.Trace2:
                                            label = "Trace- Meas 2";
                                            break;
                                    }
                                    break;
                                }
                            case ApdImportExportDataType.AmptdCorr:
                                {
                                    baseText = SoftpanelResources.AmptdCorr;
                                    IEnumParameter ampcorSelected = _dataDictionary[ApdNames.ApdImportSelectedAmptdCorr] as IEnumParameter;
                                    AmptdCorr ampcor = (AmptdCorr)ampcorSelected.Value;
                                    switch (ampcor)
                                    {
                                        case AmptdCorr.AmptdCorr1:
                                            num = "1";
                                            break;
                                        case AmptdCorr.AmptdCorr2:
                                            num = "2";
                                            break;
                                        case AmptdCorr.AmptdCorr3:
                                            num = "3";
                                            break;
                                        case AmptdCorr.AmptdCorr4:
                                            num = "4";
                                            break;
                                        case AmptdCorr.AmptdCorr5:
                                            num = "5";
                                            break;
                                        case AmptdCorr.AmptdCorr6:
                                            num = "6";
                                            break;
                                        case AmptdCorr.AmptdCorr7:
                                            num = "7";
                                            break;
                                        case AmptdCorr.AmptdCorr8:
                                            num = "8";
                                            break;
                                    }
                                    // This assignment is unconditional, so a value outside the
                                    // eight cases yields the base text followed by a trailing
                                    // space.
                                    label = baseText + " " + num;
                                    break;
                                }
                            case ApdImportExportDataType.Limit:
                                {
                                    baseText = SoftpanelResources.Limit;
                                    IEnumParameter apdlimlinesel = _dataDictionary[ApdNames.ApdImportSelectedLimit] as IEnumParameter;
                                    ApdLimitLines apdlimline = (ApdLimitLines)apdlimlinesel.Value;
                                    // ApdLimitLines maps only APDLimit, to "1". The label is still
                                    // assigned afterwards whatever the value, so an unmatched
                                    // value also ends with a trailing space.
                                    switch (apdlimline)
                                    {
                                        case ApdLimitLines.APDLimit:
                                            num = "1";
                                            break;
                                    }
                                    label = baseText + " " + num;
                                    break;
                                }
                            case ApdImportExportDataType.SigLst:
                                {
                                    label = "Signal List";
                                    break;
                                }
                        }
                        break;
                    }

                case "SCHart":
                    {
                        // retrieve data file type enum
                        IEnumParameter fileImportTypeEnum = _dataDictionary["SCHImportDataType"] as IEnumParameter;
                        StripChartImportExportDataType fileType = (StripChartImportExportDataType)fileImportTypeEnum.Value;
                        switch (fileType)
                        {
                            case StripChartImportExportDataType.AmptdCorr:
                                {
                                    baseText = SoftpanelResources.AmptdCorr;
                                    IEnumParameter ampcorSelected = _dataDictionary[SchNames.SCHImportSelectedAmptdCorr] as IEnumParameter;
                                    SCHAmptdCorr ampcor = (SCHAmptdCorr)ampcorSelected.Value;
                                    switch (ampcor)
                                    {
                                        case SCHAmptdCorr.AmptdCorr1:
                                            num = "1";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr2:
                                            num = "2";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr3:
                                            num = "3";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr4:
                                            num = "4";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr5:
                                            num = "5";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr6:
                                            num = "6";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr7:
                                            num = "7";
                                            break;
                                        case SCHAmptdCorr.AmptdCorr8:
                                            num = "8";
                                            break;
                                    }
                                    break;
                                }
                            // AllTraces maps to "All", which gives the Trace resource text
                            // followed by " All". The frequency scan and monitor branches have no
                            // such case.
                            case StripChartImportExportDataType.Trace:
                                {
                                    baseText = SoftpanelResources.Trace;
                                    IEnumParameter traceSelected = _dataDictionary[SchNames.SCHImportSelectedTrace] as IEnumParameter;
                                    SCHTraceWAll trace = (SCHTraceWAll)traceSelected.Value;
                                    switch (trace)
                                    {
                                        case SCHTraceWAll.Trace1:
                                            num = "1";
                                            break;
                                        case SCHTraceWAll.Trace2:
                                            num = "2";
                                            break;
                                        case SCHTraceWAll.Trace3:
                                            num = "3";
                                            break;
                                        case SCHTraceWAll.AllTraces:
                                            num = "All";
                                            break;
                                    }
                                    break;
                                }
                            case StripChartImportExportDataType.EmiMeasResults:
                                {
                                    // num is set while baseText is still empty, so the final label
                                    // is " Meas Result" with a leading space.
                                    num = "Meas Result";
                                    break;
                                }
                        }
                        // For AmptdCorr, a correction value outside the eight cases leaves num
                        // empty and the label "".
                        if (num != "")
                            label = baseText + " " + num;
                        break;
                    }

                case "MONitor":
                    {
                        // retrieve data file type enum
                        IEnumParameter fileImportTypeEnum = _dataDictionary["Emi Import Data Type"] as IEnumParameter;
                        enumEmiDataFileType fileType = (enumEmiDataFileType)fileImportTypeEnum.Value;
                        // return text of button depending on recall data type
                        string temp_num;
                        switch (fileType)
                        {
                            case enumEmiDataFileType.Full:
                                {
                                    baseText = SoftpanelResources.Trace;
                                    IEnumParameter evEnum = _dataDictionary["Emi Import Selected Trace"] as IEnumParameter;
                                    enumEmiTraceWAll evValue = (enumEmiTraceWAll)evEnum.Value;
                                    switch (evValue)
                                    {
                                        case enumEmiTraceWAll.Trace1:
                                            temp_num = "1";
                                            break;
                                        case enumEmiTraceWAll.Trace2:
                                            temp_num = "2";
                                            break;
                                        case enumEmiTraceWAll.Trace3:
                                            temp_num = "3";
                                            break;
                                        default:
                                            temp_num = "";
                                            break;
                                    }
                                    num = temp_num;
                                    break;
                                }
                            case enumEmiDataFileType.AmptCorr:
                                {
                                    baseText = SoftpanelResources.AmptdCorr;
                                    // A null result from SafeGet throws.
                                    num = _dataDictionary.SafeGet<IIntParameter>("AmpcorSelected").Value.ToString();
                                    break;
                                }
                            case enumEmiDataFileType.Limit:
                                {
                                    baseText = SoftpanelResources.Limit;
                                    IEnumParameter limSelectedEnum = _dataDictionary["Emi Import Selected Limit"] as IEnumParameter;
                                    enumEmiLimitLines limSelectedValue = (enumEmiLimitLines)limSelectedEnum.Value;
                                    // Here cisprAvgB is "1" and cispr_AvQp_B is "5", the reverse
                                    // of the frequency scan numbering for the same kinds of limit.
                                    // An unmatched value falls to the default and leaves the label
                                    // "".
                                    switch (limSelectedValue)
                                    {
                                        case enumEmiLimitLines.cisprAvgB:
                                            temp_num = "1";
                                            break;
                                        case enumEmiLimitLines.cisprAvgA:
                                            temp_num = "2";
                                            break;
                                        case enumEmiLimitLines.cisprQPeakB:
                                            temp_num = "3";
                                            break;
                                        case enumEmiLimitLines.cisprQPeakA:
                                            temp_num = "4";
                                            break;
                                        case enumEmiLimitLines.cispr_AvQp_B:
                                            temp_num = "5";
                                            break;
                                        case enumEmiLimitLines.milStd461E:
                                            temp_num = "6";
                                            break;
                                        default:
                                            temp_num = "";
                                            break;
                                    }
                                    num = temp_num;
                                    break;
                                }
                        }
                        // A file type not covered by the switch also leaves num empty, so the
                        // label stays "".
                        if (num != "")
                            label = baseText + " " + num;
                        break;
                    }

                case "DANalyzer":
                    {
                        // retrieve data file type enum
                        IEnumParameter fileImportTypeEnum = _dataDictionary[DanNames.DANImportDataType] as IEnumParameter;
                        DisturbanceAnalyzerImportExportDataType fileType = (DisturbanceAnalyzerImportExportDataType)fileImportTypeEnum.Value;
                        // Full and Disturbance set label directly without a number. Only AmptdCorr
                        // goes through the num check below.
                        switch (fileType)
                        {
                            case DisturbanceAnalyzerImportExportDataType.Full:
                                {
                                    label = SoftpanelResources.Trace;
                                    break;
                                }
                            case DisturbanceAnalyzerImportExportDataType.AmptdCorr:
                                {
                                    baseText = SoftpanelResources.AmptdCorr;
                                    IEnumParameter evEnum = _dataDictionary[DanNames.DANImportSelectedAmptdCorr] as IEnumParameter;
                                    AmptdCorr evValue = (AmptdCorr)evEnum.Value;
                                    switch (evValue)
                                    {
                                        case AmptdCorr.AmptdCorr1:
                                            num = "1";
                                            break;
                                        case AmptdCorr.AmptdCorr2:
                                            num = "2";
                                            break;
                                        case AmptdCorr.AmptdCorr3:
                                            num = "3";
                                            break;
                                        case AmptdCorr.AmptdCorr4:
                                            num = "4";
                                            break;
                                        case AmptdCorr.AmptdCorr5:
                                            num = "5";
                                            break;
                                        case AmptdCorr.AmptdCorr6:
                                            num = "6";
                                            break;
                                        case AmptdCorr.AmptdCorr7:
                                            num = "7";
                                            break;
                                        case AmptdCorr.AmptdCorr8:
                                            num = "8";
                                            break;

                                    }
                                    break;
                                }
                            case DisturbanceAnalyzerImportExportDataType.Disturbance:
                                {
                                    // The disturbance list title resource is used as the whole
                                    // label.
                                    label = SoftpanelResources.DisturbanceListTitle;
                                    break;
                                }
                        }
                        if (num != "")
                            label = baseText + " " + num;
                        break;
                    }
                // An unrecognized measurement returns "" at once, which matches what the empty
                // label would produce anyway.
                default:
                    {
                        return "";
                    }
            }
            return label;

        }

        /// <summary>
        /// The base handler runs first, so the visibility and enabled state set below are the final
        /// values this call leaves on the trace key.
        /// </summary>
        protected override void OnActiveContext(object sender, EventArgs e)
        {
            base.OnActiveContext(sender, e);
            // The measurement is read from the service container's current application, not from
            // the static view field. If the container or the application is missing, the trace key
            // stays as the base handler left it.
            IApplicationContainer applicationContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();
            if (applicationContainer != null)
            {
                IApplication app = applicationContainer.CurrentApplication as IApplication;
                if (app != null)
                {
                    // Always display trace key for emi
                    this.m_traceBtn.Visible = true;
                    // Keys on ScpiName, as the other methods do; only the disturbance analyzer
                    // enables the key.
                    switch (app.CurrentMeasurement.ScpiName)
                    {
                        // The enabled state is rewritten on every activation, so switching
                        // measurements and reactivating the panel updates the key.
                        case "DANalyzer":
                            {
                                this.m_traceBtn.Enabled = true;
                                break;
                            }
                        default:
                            {
                                this.m_traceBtn.Enabled = false;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the trace panel type, so the trace key leads to the EMI variant below instead
        /// of the base trace panel.
        /// </summary>
        protected override Type TracePanelType
        {
            get { return typeof(EmiRecallTracePanelInfo); }
        }


    }

    /// <summary>
    /// Trace panel opened from the EMI recall panel. It reuses the base key layout and changes only
    /// the state of one key.
    /// </summary>
    internal class EmiRecallTracePanelInfo : RecallTracePanelInfo
    {
        public EmiRecallTracePanelInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data)
        { }

        /// <summary>
        /// The base call builds the keys first. Disabling m_trace afterwards makes disabled the
        /// final state of that key when construction ends.
        /// </summary>
        protected override void ConstructAdditionalKeys()
        {
            base.ConstructAdditionalKeys();
            this.m_trace.Enabled = false;
        }


    }


}
