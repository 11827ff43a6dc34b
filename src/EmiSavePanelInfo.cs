/*
 * Builds the EMI receiver's save soft panel, whose labels and export branch follow the current
 * measurement. The measurement's SCPI name ("FSCan", "APD", "SCHart", "MONitor", "DANalyzer")
 * picks the branch in each method. The constructor that takes args stores the application and, for
 * frequency scan or disturbance analyzer, its view container in static fields.
 * GetSelectedButtonText later reads those fields, and OnClickSaveData hands them on to the export
 * panel it opens. The selected-item label is built from export parameters in the shared data
 * dictionary, and the trace sub-panel type is swapped for a subclass that disables its trace key.
 */
using System;
using System.Collections.Generic;

using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;

using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Types;

// aliases to resolve ambiguous references
using IFSApplication  = Agilent.SA.Application.IApplication;

using System.Windows.Forms;
using Agilent.SA.FrameworkPresentation;
using Keysight.SA.Data;

using TraceWAll = Agilent.SA.Measurements.FrequencyScan.TraceWAll;
using AmptdCorr = Agilent.SA.Measurements.FrequencyScan.AmptdCorr;
using Agilent.SA.Measurements;



namespace Agilent.SA.EMIReceiver
{
    //=========================================================================
    // EmiSavePanelInfo
    //
    // Save panel for the EMI receiver measurements. The data save branch
    // opens the export panel of the current measurement.
    //=========================================================================
    public class EmiSavePanelInfo : SavePanelInfo    
    {
        /// <summary>
        /// Static, so every instance shares it: each construction with args overwrites it, and all
        /// instance methods read the current measurement through it.
        /// </summary>
        private static EMIReceiverApp      m_appView;
        /// <summary>
        /// Set only when the panel is built while frequency scan is current, then passed to the
        /// frequency scan export panel; construction under another measurement leaves the earlier
        /// value in place.
        /// </summary>
        private static Measurements.FrequencyScan.FreqScanViewContainer m_vc;
        /// <summary>
        /// Set only when the panel is built while the disturbance analyzer is current, then passed
        /// to that measurement's export panel; like the field above, other constructions leave it
        /// unchanged.
        /// </summary>
        private static Measurements.DisturbanceAnalyzer.DanViewContainer m_vc2;
		// ---------------------------------------------------------------------
        // CONSTRUCTOR
        // ---------------------------------------------------------------------
        public EmiSavePanelInfo(IDataDictionary data, Object[] args)
            : base(data)
        {
            // args[0] must be the EMIReceiverApp, or the cast throws; it is read before args[1]
            // because the measurement it reports decides how args[1] is cast.
            m_appView = (EMIReceiverApp)args[0];
            // Only frequency scan and disturbance analyzer supply a view container in args[1]; for
            // APD, strip chart and monitor, args[1] is not read.
            if (m_appView.CurrentMeasurement.ScpiName == "FSCan")
            {
                // args[1] must be a FreqScanViewContainer when frequency scan is current; any
                // other type makes this cast throw.
                m_vc = (Measurements.FrequencyScan.FreqScanViewContainer)args[1];
            }
            else if (m_appView.CurrentMeasurement.ScpiName == "DANalyzer")
            {
                // Stored in the second static field so that a frequency scan container set earlier
                // is not overwritten.
                m_vc2 = (Measurements.DisturbanceAnalyzer.DanViewContainer)args[1];
            }
            // turn off this panel's back key
            // use the save panel's back key instead
            _sequence.Visible = false;

            // Sets the fixed help context id for this panel.
            this.HelpContext = 32055;

        }
        /// <summary>
        /// Leaves the three static fields as they are, so the other methods depend on an earlier
        /// construction with args having set the application; until then it is null.
        /// </summary>
        public EmiSavePanelInfo(IDataDictionary data)
            : base(data)
        {
            
        }

        // ---------------------------------------------------------------------
        // GetSelectedButtonText
        // ---------------------------------------------------------------------
        protected override string GetSelectedButtonText()
        {
            // Re-Implemented this function and grabbed the traces from the file. The bug here was that when we
            // would select Auto on the save panel the button text would say "Meas Result Auto" rather than "Meas 
            // Result".
            string sWhat = "";
            // Prefix for indexed items such as trace, amplitude correction or limit; stays empty
            // for items that have a single fixed label.
            string sBaseText = "";
            // Index or "All" suffix; a non-empty value tells the end of each branch to join it to
            // the prefix.
            string sWhich = "";   
            // Uses the SCPI name of the measurement stored at construction, not the one the
            // container reports, so the label tracks the application passed in args[0].
            string currentAppName = m_appView.CurrentMeasurement.ScpiName;
            // Each case returns on its own, and an unknown measurement falls to the default empty
            // label.
            switch (currentAppName)
            {
                // Example: export type LimitLines with Two selected gives sBaseText = Limit text
                // and sWhich = "2", so the label is that text, a space, then "2".
                case "FSCan":
                    {
                        // The export data type is read with SafeGet here; the other measurements
                        // read their dictionary entries with the indexer and an as cast.
                        IEnumParameter enumExport = (_dataDictionary.SafeGet<IEnumParameter>(Measurements.FrequencyScan.NameStrings.FreqScanExportDataType));
                    // Picks which selection parameter to read: indexed types read a second enum,
                    // while scan table, signal list, signal results and correction group set sWhat
                    // directly.
                    switch ((Measurements.FrequencyScan.FScanImportExportDataType)enumExport.Value)
                        {
                            // Traces 1 to 3 map to their digit and AllTraces maps to "All"; any
                            // other trace value leaves sWhich empty and the label empty.
                            case Measurements.FrequencyScan.FScanImportExportDataType.MeasResults:
                            {
                                sBaseText = SoftpanelResources.Trace;
                                IEnumParameter enumParameter = _dataDictionary[Measurements.FrequencyScan.NameStrings.FreqScanExportSelectedTrace] as IEnumParameter;
                                TraceWAll       WhichTrace  = (TraceWAll)enumParameter.Value;
                                switch (WhichTrace)
                                {
                                    case TraceWAll.Trace1: { sWhich = "1";    break;}
                                    case TraceWAll.Trace2: { sWhich = "2";    break;}
                                    case TraceWAll.Trace3: { sWhich = "3";    break;}
                                    case TraceWAll.AllTraces: { sWhich = "All";break;}
                                }
                                break;
                            }
                            // The eight correction slots map to "1" through "8".
                            case Measurements.FrequencyScan.FScanImportExportDataType.AmptCorr:
                            {
                                sBaseText = SoftpanelResources.AmptdCorr;
                                IEnumParameter enumParameter = _dataDictionary[Measurements.FrequencyScan.NameStrings.FreqScanExportSelectedAmptdCorr] as IEnumParameter;
                                AmptdCorr WhichAmptCorr = (Measurements.FrequencyScan.AmptdCorr)enumParameter.Value;
                                switch (WhichAmptCorr)
                                {
                                    case AmptdCorr.One: { sWhich = "1"; break; }
                                    case AmptdCorr.Two: { sWhich = "2"; break; }
                                    case AmptdCorr.Three: { sWhich = "3"; break; }
                                    case AmptdCorr.Four: { sWhich = "4"; break; }
                                    case AmptdCorr.Five: { sWhich = "5"; break; }
                                    case AmptdCorr.Six: { sWhich = "6"; break; }
                                    case AmptdCorr.Seven: { sWhich = "7"; break; }
                                    case AmptdCorr.Eight: { sWhich = "8"; break; }
                                }
                                break;
                            }
                            // Six limit lines map to "1" through "6".
                            case Measurements.FrequencyScan.FScanImportExportDataType.LimitLines:
                            {
                                sBaseText = SoftpanelResources.Limit;
                                IEnumParameter enumParameter = _dataDictionary[Measurements.FrequencyScan.NameStrings.FreqScanExportSelectedLimit] as IEnumParameter;
                                LimitLines      WhichLimit  = (LimitLines)enumParameter.Value;
                                switch (WhichLimit)
                                {
                                    case LimitLines.One: { sWhich = "1"; break; }
                                    case LimitLines.Two: { sWhich = "2"; break; }
                                    case LimitLines.Three: { sWhich = "3"; break; }
                                    case LimitLines.Four: { sWhich = "4"; break; }
                                    case LimitLines.Five: { sWhich = "5"; break; }
                                    case LimitLines.Six: { sWhich = "6"; break; }
                                }
                                break;
                            }
                            // Single-label types set sWhat and leave sWhich empty, so the join
                            // below is skipped and sWhat is returned as is.
                            case Measurements.FrequencyScan.FScanImportExportDataType.ScanTable:
                            {
                                sWhat = SoftpanelResources.ScanTable;
                                break;
                            }
                            case Measurements.FrequencyScan.FScanImportExportDataType.SignalList:
                            {
                                sWhat = SoftpanelResources.SignalList;
                                break;
                            }
                            case Measurements.FrequencyScan.FScanImportExportDataType.MeasResults_Signal:
                            {
                                sWhat = SoftpanelResources.MeasResults;
                                break;
                            }
                            case Measurements.FrequencyScan.FScanImportExportDataType.CorrGroup:
                            {
                                sWhat = SoftpanelResources.CorrGroup;
                                break;
                            }
                        }
                        // Joining only when an index was found keeps the fixed labels from being
                        // replaced by an empty prefix plus a space.
                        if (sWhich != "")
                        {
                            // Prefix and suffix are separated by one space, e.g. Trace text + " "
                            // + "All".
                            sWhat = sBaseText + " " + sWhich;
                        }
                        // An export type that matches no case returns the empty string that sWhat
                        // started with.
                        return sWhat;
                    }
                // APD builds sWhat inside each case instead of joining after the switch, and its
                // trace labels are fixed strings rather than prefix plus index.
                case "APD":
                    {
                        IEnumParameter enumExport = (_dataDictionary[Measurements.Apd.NameStrings.ApdExportDataType] as IEnumParameter);
                        switch ((Measurements.Apd.ApdImportExportDataType)enumExport.Value)
                        {
                            case Measurements.Apd.ApdImportExportDataType.MeasResults:
                            {
                                IEnumParameter enumSelected = _dataDictionary[Measurements.Apd.NameStrings.ApdExportSelectedTrace] as IEnumParameter;
                                // Each of the three trace values has its own literal label, and
                                // AllTraces gives "All" alone with no prefix.
                                Measurements.Apd.ApdTraceWAll sWhichTrace = (Measurements.Apd.ApdTraceWAll)enumSelected.Value;
                                switch (sWhichTrace)
                                {
                                    case Measurements.Apd.ApdTraceWAll.Trace1: { sWhat = "Trace- Meas";      break; }
                                    case Measurements.Apd.ApdTraceWAll.Trace2: { sWhat = "Trace- Meas 2";    break; }
                                    case Measurements.Apd.ApdTraceWAll.Trace3: { sWhat = "Trace- Ex Limit";  break; }
                                    case Measurements.Apd.ApdTraceWAll.AllTraces: { sWhat = "All"; break; }
                                }
                                break;
                            }
                            case Measurements.Apd.ApdImportExportDataType.AmptCorr:
                            {
                                sBaseText = SoftpanelResources.AmptdCorr;
                                IEnumParameter enumSelected = _dataDictionary[Measurements.Apd.NameStrings.ApdExportSelectedAmptdCorr] as IEnumParameter;
                                // Reuses the frequency scan AmptdCorr enum to read the APD
                                // correction selection, so the same eight values map to "1"
                                // through "8".
                                AmptdCorr WhichAmptCorr = (Measurements.FrequencyScan.AmptdCorr)enumSelected.Value;
                                switch (WhichAmptCorr)
                                {
                                    case AmptdCorr.One: { sWhich = "1"; break; }
                                    case AmptdCorr.Two: { sWhich = "2"; break; }
                                    case AmptdCorr.Three: { sWhich = "3"; break; }
                                    case AmptdCorr.Four: { sWhich = "4"; break; }
                                    case AmptdCorr.Five: { sWhich = "5"; break; }
                                    case AmptdCorr.Six: { sWhich = "6"; break; }
                                    case AmptdCorr.Seven: { sWhich = "7"; break; }
                                    case AmptdCorr.Eight: { sWhich = "8"; break; }
                                }
                                // Joined unconditionally, unlike the measurements that check
                                // sWhich first.
                                sWhat = sBaseText + " " + sWhich;
                                break;
                            }
                            case Measurements.Apd.ApdImportExportDataType.LimitLines:
                            {
                                sBaseText = SoftpanelResources.Limit;
                                IEnumParameter enumSelected = _dataDictionary[Measurements.Apd.NameStrings.ApdExportSelectedLimit] as IEnumParameter;
                                Measurements.Apd.ApdLimitLines WhichLimit = (Measurements.Apd.ApdLimitLines)enumSelected.Value;
                                // Only limit line One is mapped, to "1".
                                switch (WhichLimit)
                                {
                                    case Measurements.Apd.ApdLimitLines.One: { sWhich = "1"; break; }
                                }
                                sWhat = sBaseText + " " + sWhich;
                                break;
                            }
                            case Measurements.Apd.ApdImportExportDataType.SignalList:
                            {
                                // A literal label, not a resource string like the other
                                // measurements' signal list.
                                sWhat = "Signal List";
                                break;
                            }
                        }
                        return sWhat;
                    }
                // Strip chart reads its export data type by a literal dictionary key, while its
                // selections use NameStrings constants.
                case "SCHart":
                    {
                        IEnumParameter enumExport = (_dataDictionary["StripChartExportDataType"] as IEnumParameter);
                    switch ((Measurements.StripChart.StripChartImportExportDataType)enumExport.Value)
                        {
                            case Measurements.StripChart.StripChartImportExportDataType.AmptCorr:
                            {
                                sBaseText = SoftpanelResources.AmptdCorr;
                                // Eight strip chart correction slots map to "1" through "8", then
                                // the shared join below applies the prefix.
                                IEnumParameter enumSelected = _dataDictionary[Measurements.StripChart.NameStrings.SCHExportSelectedAmptdCorr] as IEnumParameter;
                                Measurements.StripChart.SCHAmptdCorr WhichAmptCorr = (Measurements.StripChart.SCHAmptdCorr)enumSelected.Value;
                                switch (WhichAmptCorr)
                                {
                                    case Measurements.StripChart.SCHAmptdCorr.One: { sWhich = "1"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Two: { sWhich = "2"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Three: { sWhich = "3"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Four: { sWhich = "4"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Five: { sWhich = "5"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Six: { sWhich = "6"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Seven: { sWhich = "7"; break; }
                                    case Measurements.StripChart.SCHAmptdCorr.Eight: { sWhich = "8"; break; }
                                }
                                break;
                            }
                            case Measurements.StripChart.StripChartImportExportDataType.MeasResults:
                            {
                                sBaseText = SoftpanelResources.Trace;
                                IEnumParameter enumSelected = _dataDictionary[Measurements.StripChart.NameStrings.SCHExportSelectedTrace] as IEnumParameter;
                                // Same trace mapping as frequency scan, using the strip chart's
                                // own trace enum.
                                Measurements.StripChart.SCHTraceWAll WhichTrace = (Measurements.StripChart.SCHTraceWAll)enumSelected.Value;
                                switch (WhichTrace)
                                {
                                    case Measurements.StripChart.SCHTraceWAll.Trace1: { sWhich = "1"; break; }
                                    case Measurements.StripChart.SCHTraceWAll.Trace2: { sWhich = "2"; break; }
                                    case Measurements.StripChart.SCHTraceWAll.Trace3: { sWhich = "3"; break; }
                                    case Measurements.StripChart.SCHTraceWAll.AllTraces: { sWhich = "All"; break; }
                                }
                                break;
                            }
                            case Measurements.StripChart.StripChartImportExportDataType.MeasResult:
                            {
                                // MeasResult sets only the suffix and leaves the prefix empty, so
                                // the join below runs with an empty prefix.
                                sWhich = "Meas Result";
                                break;
                            }
                        }
                        // Same rule as the other branches: join only when a suffix was set.
                        if (sWhich != "")
                        {
                            sWhat = sBaseText + " " + sWhich;
                        }
                        return sWhat;
                    }
                // Monitor reads its export parameters by literal keys rather than NameStrings
                // constants.
                case "MONitor":
                    {
                        IEnumParameter enumExport = (_dataDictionary["Emi Export Data Type"] as IEnumParameter);
                    switch ((Measurements.enumEmiDataFileType)enumExport.Value)
                        {
                            case Measurements.enumEmiDataFileType.AmptCorr:
                            {
                                sBaseText = SoftpanelResources.AmptdCorr;
                                {
                                    // The correction slot is an integer parameter, so its number
                                    // is used directly: a value of 3 gives "3" with no enum
                                    // mapping.
                                    int WhichAmptCorr = (_dataDictionary.SafeGet<IIntParameter>("AmpcorSelected")).Value;
                                    sWhich = WhichAmptCorr.ToString();
                                }
                                break;
                            }
                            case Measurements.enumEmiDataFileType.MeasResults:
                            {
                                sBaseText = SoftpanelResources.Trace;
                                IEnumParameter enumSelected = _dataDictionary["Emi Export Selected Trace"] as IEnumParameter;
                                // Traces 1 to 3 and All map as in the other measurements.
                                Measurements.enumEmiTraceWAll WhichTrace = (Measurements.enumEmiTraceWAll)enumSelected.Value;
                                switch (WhichTrace)
                                {
                                    case Measurements.enumEmiTraceWAll.Trace1: { sWhich = "1"; break; }
                                    case Measurements.enumEmiTraceWAll.Trace2: { sWhich = "2"; break; }
                                    case Measurements.enumEmiTraceWAll.Trace3: { sWhich = "3"; break; }
                                    case Measurements.enumEmiTraceWAll.AllTraces: { sWhich = "All"; break; }
                                }
                                break;
                            }
                            case Measurements.enumEmiDataFileType.LimitLines:
                            {
                                sBaseText = SoftpanelResources.Limit;
                                IEnumParameter enumParameter = _dataDictionary["Emi Export Selected Limit"] as IEnumParameter;
                                // Six limit lines map to "1" through "6".
                                Measurements.enumEmiLimitLines WhichLimit = (Measurements.enumEmiLimitLines)enumParameter.Value;
                                switch (WhichLimit)
                                {
                                    case Measurements.enumEmiLimitLines.One: { sWhich = "1"; break; }
                                    case Measurements.enumEmiLimitLines.Two: { sWhich = "2"; break; }
                                    case Measurements.enumEmiLimitLines.Three: { sWhich = "3"; break; }
                                    case Measurements.enumEmiLimitLines.Four: { sWhich = "4"; break; }
                                    case Measurements.enumEmiLimitLines.Five: { sWhich = "5"; break; }
                                    case Measurements.enumEmiLimitLines.Six: { sWhich = "6"; break; }
                                }
                                break;
                            }
                        }
                        // With no AmptCorr, trace or limit match, sWhich stays empty and the empty
                        // sWhat is returned.
                        if (sWhich != "")
                        {
                            sWhat = sBaseText + " " + sWhich;
                        }
                        return sWhat;
                    }
                // For the disturbance analyzer, only amplitude correction is indexed; all traces,
                // disturbance list and results use fixed resource labels.
                case "DANalyzer":

                    {
                        IEnumParameter enumExport = (_dataDictionary[Measurements.DisturbanceAnalyzer.NameStrings.DANExportDataType] as IEnumParameter);
                        switch ((Measurements.DisturbanceAnalyzer.DisturbanceAnalyzerImportExportDataType)enumExport.Value)
                        {
                            case Measurements.DisturbanceAnalyzer.DisturbanceAnalyzerImportExportDataType.AmptCorr:
                            {
                                sBaseText = SoftpanelResources.AmptdCorr;
                                IEnumParameter enumSelected = _dataDictionary[Measurements.DisturbanceAnalyzer.NameStrings.DANExportSelectedAmptdCorr] as IEnumParameter;
                                // Reuses the frequency scan AmptdCorr enum for the disturbance
                                // analyzer's correction selection.
                                AmptdCorr WhichAmptCorr = (Measurements.FrequencyScan.AmptdCorr)enumSelected.Value;
                                switch (WhichAmptCorr)
                                {
                                    case AmptdCorr.One: { sWhich = "1"; break; }
                                    case AmptdCorr.Two: { sWhich = "2"; break; }
                                    case AmptdCorr.Three: { sWhich = "3"; break; }
                                    case AmptdCorr.Four: { sWhich = "4"; break; }
                                    case AmptdCorr.Five: { sWhich = "5"; break; }
                                    case AmptdCorr.Six: { sWhich = "6"; break; }
                                    case AmptdCorr.Seven: { sWhich = "7"; break; }
                                    case AmptdCorr.Eight: { sWhich = "8"; break; }
                                }
                                break;
                            }
                            case Measurements.DisturbanceAnalyzer.DisturbanceAnalyzerImportExportDataType.AllTraces:
                            {
                                // Fixed labels set sWhat and leave sWhich empty, so they pass
                                // through the check below unchanged.
                                sWhat = SoftpanelResources.AllTraces;
                                break;
                            }

                            case Measurements.DisturbanceAnalyzer.DisturbanceAnalyzerImportExportDataType.DisturbanceList:
                            {
                                sWhat = SoftpanelResources.DisturbanceListTitle;
                                break;
                            }
                            case Measurements.DisturbanceAnalyzer.DisturbanceAnalyzerImportExportDataType.MeasResults:
                            {
                                sWhat = SoftpanelResources.MeasResults;
                                break;
                            }
                            
                        }
                        // Only the amplitude correction case reaches the join, e.g. slot Eight
                        // gives the correction text, a space, then "8".
                        if (sWhich != "")
                        {
                            sWhat = sBaseText + " " + sWhich;
                        }
                        return sWhat;
                    }
                default:
                {
                    // Measurements not listed above show no selection text.
                    return "";
                }
            }
        }

        // ---------------------------------------------------------------------
        // OnClickSaveData
        // ---------------------------------------------------------------------
        // Extend the save data function so the the save data dialog takes only
        // the data type selected.
        protected override void OnClickSaveData(object sender, EventArgs e)
        {
            // Sets the branch context of the save-data key to the current measurement's export
            // panel; a measurement not listed leaves the context as it was.
            if (m_appView.CurrentMeasurement.ScpiName == "FSCan")
            {
                // The frequency scan export panel receives the view container stored at
                // construction, so that container must have been set while frequency scan was
                // current.
                _saveData.BranchContext = new SoftPanelActivationInfo(typeof(Measurements.FrequencyScan.FreqScanExportDataPanelInfo), new Object[] { m_vc});
            }
            else if (m_appView.CurrentMeasurement.ScpiName == "APD")
            {
                // APD and strip chart export panels are activated with no arguments.
                _saveData.BranchContext = new SoftPanelActivationInfo(typeof(Measurements.Apd.ApdExportDataPanelInfo));
            }
            else if (m_appView.CurrentMeasurement.ScpiName == "SCHart")
            {
                _saveData.BranchContext = new SoftPanelActivationInfo(typeof(Measurements.StripChart.StripChartExportDataPanelInfo));
            }
            else if (m_appView.CurrentMeasurement.ScpiName == "DANalyzer")
            {
                // Passes the disturbance analyzer container from the static field; it stays null
                // if no panel was built with args while that measurement was current.
                _saveData.BranchContext = new SoftPanelActivationInfo(typeof(Measurements.DisturbanceAnalyzer.DanExportDataPanelInfo), new Object[] { m_vc2 });
            }
            else if (m_appView.CurrentMeasurement.ScpiName == "MONitor")
            {
                // The monitor export panel receives the application itself instead of a view
                // container.
                _saveData.BranchContext = new SoftPanelActivationInfo(typeof(Measurements.EmiExportDataPanelInfo), new Object[] { m_appView });
            }
        }

        // ---------------------------------------------------------------------
        // OnActivated
        // ---------------------------------------------------------------------
        protected override void OnActivated(object sender, EventArgs ea)
        {
            // Runs the base activation first so that the trace key settings below override any
            // state it sets.
            base.OnActivated(sender, ea);
            // The application is looked up through the service provider here, not through the
            // static field, so this works without a prior construction with args.
            IApplicationContainer container = InstrumentServiceProvider.GetService<IApplicationContainer>();
            // When the container or the application is not found, the trace key is left as the
            // base activation set it.
            if (container != null)
            {
                IFSApplication currentApplication = container.CurrentApplication as IFSApplication;
                if (currentApplication != null)
                {
                    // The trace key is always shown once an application is found, but it is
                    // clickable only for the disturbance analyzer.
                    _trace.Visible = true;

                    // Compares the measurement's Name, not ScpiName as the other methods do,
                    // against "DANalyzer".
                    if (currentApplication.CurrentMeasurement.Name == "DANalyzer")
                    {
                        _trace.Enabled = true;
                    }
                    else
                    {
                        _trace.Enabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Supplies the trace sub-panel type to the base save panel as the subclass below, whose
        /// own trace key is disabled.
        /// </summary>
        protected override Type TracePanelType 
        {
            get
            {
                return typeof(EmiSaveTracePanelInfo);
            }
            
        }

        
    } // EmiSavePanelInfo

    // =========================================================================
    // EmiSaveTracePanel
    //   Save trace panel used by EmiSavePanelInfo.
    // =========================================================================
    internal class EmiSaveTracePanelInfo : SaveTracePanelInfo
    {
        // ---------------------------------------------------------------------
        // CONSTRUCTOR
        // ---------------------------------------------------------------------
        public EmiSaveTracePanelInfo(IDataDictionary data)
            :  base(data)
        {
        }

        /// <summary>
        /// Builds the base save trace panel's keys, then disables its trace key.
        /// </summary>
        protected override void ConstructAdditionalKeys()
        {
            // Runs first, so that disabling m_trace below is the last setting applied to it.
            base.ConstructAdditionalKeys();            
            m_trace.Enabled = false;
        }


    }
}
