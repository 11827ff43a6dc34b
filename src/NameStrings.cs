using Agilent.SA.ModeWindow;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Shared name strings for EMI trace save and recall.
    /// </summary>
    public class NameStrings
    {
        public static readonly string EmiTraceSave = "Emi Trace Save";
        public static readonly string EmiTraceRecall = "Emi Trace Recall";
    }
}
