/*
 * Creates the two enum parameters that select which trace to save and which to recall, keyed
 * NameStrings.EmiTraceSave and NameStrings.EmiTraceRecall. Save uses the TraceWAll enum and recall
 * uses TraceWOAll. Both start, as value and as default, at the __TO_BE_SET_AT_RUN_TIME__ member.
 * No SCPI command is bound here.
 */
namespace Agilent.SA.EMIReceiver
{
	using Keysight.SA.Data;

	using Keysight.Ccl.Api;
	using Keysight.Ccl.Api.UI;
	using Keysight.Ccl.Api.UI.Scpi;

	using Agilent.SA.Application;
	using Agilent.SA.GPSA;
	using Agilent.SA.GpsaTypes;
	using Agilent.SA.Utils;

	using Agilent.SA.Measurements;
	using Agilent.SA.Measurements.FrequencyScan;
	using Agilent.SA.Types;

	using Agilent.SA.InstInterfaces;

	#region StateFactory

    public class SaveRecallStateFactory : StateFactoryBase
    {
        private IEnumParameter m_TraceSave;
        private IEnumParameter m_TraceRecall;

        public SaveRecallStateFactory(IDataDictionary data) : base("SaveRecallStateFactory")
        {
            m_TraceSave = new EnumParameter<Agilent.SA.Measurements.FrequencyScan.TraceWAll>(true);
            m_TraceSave.Value = Agilent.SA.Measurements.FrequencyScan.TraceWAll.__TO_BE_SET_AT_RUN_TIME__;
            m_TraceSave.DefaultValue = Agilent.SA.Measurements.FrequencyScan.TraceWAll.__TO_BE_SET_AT_RUN_TIME__;
            m_TraceSave.Key = NameStrings.EmiTraceSave;

            m_TraceRecall = new EnumParameter<Agilent.SA.Measurements.FrequencyScan.TraceWOAll>(true);
            m_TraceRecall.Value = Agilent.SA.Measurements.FrequencyScan.TraceWOAll.__TO_BE_SET_AT_RUN_TIME__;
            m_TraceRecall.DefaultValue = Agilent.SA.Measurements.FrequencyScan.TraceWOAll.__TO_BE_SET_AT_RUN_TIME__;
            m_TraceRecall.Key = NameStrings.EmiTraceRecall;
            // Only the recall parameter sets SaveRecallType; the save parameter keeps whatever its
            // constructor gave it.
            m_TraceRecall.SaveRecallType = 0; 
        }

	}

	#endregion StateFactory
}
