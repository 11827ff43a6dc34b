/*
 * Registers the EMI receiver's INITiate and marker commands in the SCPI tree. Each command or
 * query is built from parameters bound to data elements and a UI action whose settings array
 * lists, in the handler's parameter order, the header's numeric suffix and the parsed data
 * elements; for example, INIT2:CONT ON calls SetContinuousMode(2, true). A command and its query
 * share one data element: the command parses into it, and the query fills it from the handler's
 * result for formatting. The marker helpers take their suffix from the node they are given, so the
 * same helpers build both the MARKer and DELTamarker trees.
 */
using System;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;

namespace Agilent.SA.EMIReceiver
{
    public partial class EMIReceiverApp
    {
        #region scpi tree helpers (initiate and markers)

        /// <summary>
        /// INITiate takes a suffix of 1 or 2, which the continuous-mode and initiate handlers
        /// receive. INITiate:FSCan makes the frequency scan current first, and its CLEar node starts
        /// the scan with a cleared signal list.
        /// </summary>
        private void AddInitScpi(ScpiTree theTree)
        {
            ScpiNode initNode = FindOrCreateScpiNode(theTree.Root, "INITiate");
            // One suffix element serves both CONTinuous and [IMMediate], so both handlers get the
            // number written on the INITiate header.
            NumericSuffixDataElement initSuffix = new NumericSuffixDataElement(2);
            initNode.NumericSuffix = initSuffix;

            // Defaults to true. This element is both what INIT:CONT parses ON or OFF into and what
            // INIT:CONT? formats.
            BooleanDataElement contData = new BooleanDataElement(true);
            BoolParameter contParam = new BoolParameter(contData);
            CommandUIAction contSet =
                new CommandUIAction(
                    new Action<int, bool>(SetContinuousMode),
                    null,
                    new IScpiSetting[] { initSuffix, contData });
            // The query takes only the suffix, and GetContinuousMode's result is what it prints;
            // for example, INIT2:CONT? asks GetContinuousMode(2).
            QueryUIAction contQuery =
                new QueryUIAction(
                    new Func<int, bool>(GetContinuousMode),
                    contData,
                    new IScpiSetting[] { initSuffix });
            initNode.AddChild("CONTinuous",
                new ScpiCommand(new ScpiParameter[] { contParam }, contSet),
                new ScpiQuery(null, contQuery, new ScpiParameter[] { contParam }));

            // The overlapped-operation event comes first and the suffix second, matching
            // Action<OverlappedOperationEvent, int>.
            OverlappedOperationUIAction immediateAction =
                new OverlappedOperationUIAction(
                    new Action<OverlappedOperationEvent, int>(DoInitRestartInt),
                    null,
                    new IScpiSetting[] { OverlappedOperationEventDataElement.Instance, initSuffix });
            // The brackets make IMMediate optional, so INIT and INIT:IMM both run it; it takes no
            // parameters and has no query.
            initNode.AddChild("[IMMediate]", new ScpiCommand(new ScpiParameter[0], immediateAction), null);

            AddEMIConfInitNode();

            // Unlike [IMMediate], this action passes only the event, so DoClearAndStart gets no
            // suffix.
            OverlappedOperationUIAction clearAction =
                new OverlappedOperationUIAction(
                    new DoInitRestartDelegate(DoClearAndStart),
                    null,
                    new IScpiSetting[] { OverlappedOperationEventDataElement.Instance });
            // Added by its full path from the root rather than under initNode; it takes no
            // parameters and has no query.
            theTree.AddNodeToRoot("INITiate:FSCan:CLEar", new ScpiCommand(new ScpiParameter[0], clearAction), null);
        }

        /// <summary>
        /// CALCulate:MARKer&lt;n&gt; [:STATe], X and Y; the marker number is the MARKer suffix.
        /// </summary>
        private void AddMarkerNormalScpi(ScpiTree theTree)
        {
            // The helper takes plain Delegates, so nothing checks these types at compile time.
            // Each handler must take the marker number first, then the bool or double that its
            // setting carries.
            AddMarkerNodes(_calcMarkerNode,
                new Action<int, bool>(MarkerNormalStateUIAction), new Func<int, bool>(MarkerNormalStateQueryUIAction),
                new Action<int, double>(markerNormalXNodeUIAction), new Func<int, double>(markerNormalXQueryUIAction),
                new Func<int, double>(markerNormalYQueryUIAction));
        }

        /// <summary>
        /// CALCulate:DELTamarker&lt;n&gt; [:STATe], X and Y, sharing the marker number with MARKer.
        /// </summary>
        private void AddDeltamarkerScpi(ScpiTree theTree)
        {
            // Same helper with the delta handlers; here the suffix comes from
            // _calcDeltamarkerNode.
            AddMarkerNodes(_calcDeltamarkerNode,
                new Action<int, bool>(MarkerDeltaStateUIAction), new Func<int, bool>(MarkerDeltaStateQueryUIAction),
                new Action<int, double>(markerDeltaXNodeUIAction), new Func<int, double>(markerDeltaXQueryUIAction),
                new Func<int, double>(markerDeltaYQueryUIAction));
        }

        /// <summary>
        /// markerNode must already carry a NumericSuffix. That element is the first setting of
        /// every action below, so, for example, CALC:MARK3:X 1e9 calls setX(3, 1e9).
        /// </summary>
        private void AddMarkerNodes(ScpiNode markerNode, Delegate setState, Delegate queryState, Delegate setX, Delegate queryX, Delegate queryY)
        {
            NumericSuffixDataElement markerSuffix = markerNode.NumericSuffix;

            // State, X and Y each get their own data element, shared only by the command and the
            // query of that node.
            BooleanDataElement stateData = new BooleanDataElement(false);
            BoolParameter stateParam = new BoolParameter(stateData);
            markerNode.AddChild("[STATe]",
                new ScpiCommand(new ScpiParameter[] { stateParam },
                    new CommandUIAction(setState, null, new IScpiSetting[] { markerSuffix, stateData })),
                new ScpiQuery(null, new QueryUIAction(queryState, stateData, new IScpiSetting[] { markerSuffix }),
                    new ScpiParameter[] { stateParam }));

            // The accuracy passed to each element governs how it holds and formats its value:
            // relative for X, fixed for Y below.
            DoubleDataElement xData = new DoubleDataElement(0.0, AccuracyFactory.Relative(12));
            ScpiNumericParameter xParam = new ScpiNumericParameter(xData);
            markerNode.AddChild("X",
                new ScpiCommand(new ScpiParameter[] { xParam },
                    new CommandUIAction(setX, null, new IScpiSetting[] { markerSuffix, xData })),
                new ScpiQuery(null, new QueryUIAction(queryX, xData, new IScpiSetting[] { markerSuffix }),
                    new ScpiParameter[] { xParam }));

            DoubleDataElement yData = new DoubleDataElement(0.0, AccuracyFactory.Fixed(2));
            ScpiNumericParameter yParam = new ScpiNumericParameter(yData);
            // Y has no command, so it is query-only: CALC:MARK1:Y? calls queryY(1), and setting it
            // finds no command.
            markerNode.AddChild("Y", null,
                new ScpiQuery(null, new QueryUIAction(queryY, yData, new IScpiSetting[] { markerSuffix }),
                    new ScpiParameter[] { yParam }));
        }

        /// <summary>
        /// MAXimum[:PEAK], MAXimum:NEXT, MAXimum:LEFT, MAXimum:RIGHt and MINimum[:PEAK] under
        /// MARKer and DELTamarker.
        /// </summary>
        private void AddPeakSearchMarkerScpi(ScpiTree theTree)
        {
            // The handlers are listed in the parameter order max, next, left, right, min. Because
            // all five share Action<int>, swapping two would wire the wrong search without any
            // error.
            AddPeakSearchNodes(_calcMarkerNode, PeakSearchMax, PeakSearchNext, PeakSearchNextLeft, PeakSearchNextRight, PeakSearchMin);
            AddPeakSearchNodes(_calcDeltamarkerNode, PeakSearchDeltaMax, PeakSearchDeltaNext, PeakSearchDeltaNextLeft, PeakSearchDeltaNextRight, PeakSearchDeltaMin);
        }

        private void AddPeakSearchNodes(ScpiNode markerNode, Action<int> max, Action<int> next, Action<int> left, Action<int> right, Action<int> min)
        {
            NumericSuffixDataElement markerSuffix = markerNode.NumericSuffix;
            // Each marker node gets one MAXimum node with four children, while MINimum gets only
            // [PEAK]. Because [PEAK] is optional, CALC:MARK2:MAX runs max(2) and CALC:MARK2:MIN
            // runs min(2).
            ScpiNode maxNode = markerNode.AddChild("MAXimum");
            maxNode.AddChild("[PEAK]", PeakSearchCommand(max, markerSuffix), null);
            maxNode.AddChild("NEXT", PeakSearchCommand(next, markerSuffix), null);
            maxNode.AddChild("LEFT", PeakSearchCommand(left, markerSuffix), null);
            maxNode.AddChild("RIGHt", PeakSearchCommand(right, markerSuffix), null);
            markerNode.AddChild("MINimum").AddChild("[PEAK]", PeakSearchCommand(min, markerSuffix), null);
        }

        /// <summary>
        /// No parameters and no query; the marker suffix is the only setting, so the search
        /// receives just the marker number.
        /// </summary>
        private static ScpiCommand PeakSearchCommand(Action<int> search, NumericSuffixDataElement markerSuffix)
        {
            return new ScpiCommand(new ScpiParameter[0],
                new CommandUIAction(search, null, new IScpiSetting[] { markerSuffix }));
        }

        #endregion
    }
}
