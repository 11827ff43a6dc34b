/*
 * Holds string keys for the EMI receiver mode. It has two trace save and recall names of its own
 * and a set of scan-state and grid-level keys copied from the frequency scan measurement's
 * NameStrings, so code in this namespace reaches all of them through one class.
 */
using Agilent.SA.ModeWindow;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Static readonly fields are set when the class is first used, so the copied keys take the
    /// frequency scan's values at that time.
    /// </summary>
    public class NameStrings
    {
        public static readonly string EmiTraceSave = "Emi Trace Save";
        public static readonly string EmiTraceRecall = "Emi Trace Recall";

        // Inside this namespace this class hides the frequency scan's NameStrings, so the scan
        // keys the mode reads are taken from there.
        public static readonly string IsScanStopped = Measurements.FrequencyScan.NameStrings.IsScanStopped;
        public static readonly string IsFMStopped = Measurements.FrequencyScan.NameStrings.IsFMStopped;
        public static readonly string IsRemeasStopped = Measurements.FrequencyScan.NameStrings.IsRemeasStopped;
        public static readonly string MeasRestartTriggeredByAlign = Measurements.FrequencyScan.NameStrings.MeasRestartTriggeredByAlign;
        public static readonly string SeqTriggerByClearListStart = Measurements.FrequencyScan.NameStrings.SeqTriggerByClearListStart;
        public static readonly string ESUGridBottomLevel = Measurements.FrequencyScan.NameStrings.ESUGridBottomLevel;
        public static readonly string ESUGridTopLevel = Measurements.FrequencyScan.NameStrings.ESUGridTopLevel;
    }
}
