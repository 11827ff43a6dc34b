// Stand-in for the host framework's own menus that a mode extends: Save, Recall, their trace menus,
// and Global Settings. Each keeps the keys the mode reaches and does what its key says.
using System;
using System.Linq;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using InstrumentPlatform;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    /// <summary>Save menu: State, Trace, Data (its value is the selected item), Screen Image, and
    /// the sequence key.</summary>
    public class SavePanelInfo : SoftPanelInfo
    {
        protected BranchSoftKeyInfo _trace, _saveData, _sequence;

        public SavePanelInfo(IDataDictionary data) : base(data)
        {
            Title = "Save";
            var state = (ImmediateActionSoftKeyInfo)AddImmediateActionKey(ImmediateActionStyle.Default, "State");
            state.Click = (s, e) => Platform.Current.Application.SaveState(0, Platform.Current.ResolvePath("State.state"), FileType.State);
            _trace = (BranchSoftKeyInfo)AddBranchKey(BranchStyle.Normal, "Trace", null, null);
            _trace.BranchContext = new SoftPanelActivationInfo(TracePanelType);
            _saveData = (BranchSoftKeyInfo)AddBranchKey(BranchStyle.Normal, "Data", null, null);
            _saveData.Click = OnClickSaveData;
            _saveData.ValueSource = GetSelectedButtonText;
            var image = (ImmediateActionSoftKeyInfo)AddImmediateActionKey(ImmediateActionStyle.Default, "Screen Image");
            image.Click = (s, e) => SaveScreenImage();
            _sequence = (BranchSoftKeyInfo)AddBranchKey(BranchStyle.Normal, "Sequence", null, null);
        }

        private static void SaveScreenImage()
        {
            ISaveRecallService service = InstrumentServiceProvider.GetService<ISaveRecallService>();
            string path = Platform.Current.ResolvePath("Screen.png");
            service.DoSaveScreenImageToFile(ref path, true, false);
        }

        protected virtual string GetSelectedButtonText() { return ""; }
        protected virtual void OnClickSaveData(object sender, EventArgs e) { }
        protected virtual Type TracePanelType { get { return typeof(SaveTracePanelInfo); } }
    }

    /// <summary>Recall menu: State, Trace, Data (its value is the selected item).</summary>
    public class RecallPanelInfo : SoftPanelInfo
    {
        protected BranchSoftKeyInfo m_traceBtn, m_recallDataBtn;

        public RecallPanelInfo(IDataDictionary data) : base(data)
        {
            Title = "Recall";
            var state = (ImmediateActionSoftKeyInfo)AddImmediateActionKey(ImmediateActionStyle.Default, "State");
            state.Click = (s, e) => Platform.Current.Application.LoadState(Platform.Current.ResolvePath("State.state"));
            m_traceBtn = (BranchSoftKeyInfo)AddBranchKey(BranchStyle.Normal, "Trace", null, null);
            m_traceBtn.BranchContext = new SoftPanelActivationInfo(TracePanelType);
            m_recallDataBtn = (BranchSoftKeyInfo)AddBranchKey(BranchStyle.Normal, "Data", null, null);
            m_recallDataBtn.Click = OnClickRecallData;
            m_recallDataBtn.ValueSource = GetSelectedButtonText;
            ActiveContext = OnActiveContext;
        }

        protected virtual void OnActiveContext(object sender, EventArgs e) { }
        protected virtual string GetSelectedButtonText() { return ""; }
        protected virtual void OnClickRecallData(object sender, EventArgs e) { }
        protected virtual Type TracePanelType { get { return typeof(RecallTracePanelInfo); } }
    }

    /// <summary>Chooses the trace a trace save or recall works on.</summary>
    public abstract class TraceFilePanelInfo : SoftPanelInfo
    {
        protected RotarySoftKeyInfo m_trace;

        protected TraceFilePanelInfo(IDataDictionary data, string title, string key) : base(data)
        {
            Title = title;
            ConstructAdditionalKeys();
            IEnumParameter trace = data.SafeGet<IEnumParameter>(key);
            if (trace == null) return;
            if (Convert.ToInt32(trace.Value) < 0) trace.Restore(trace.Members.First().Value);
            m_trace.SelectedEnumParameter = trace;
            m_trace.AddElement(trace);
        }

        protected virtual void ConstructAdditionalKeys() { m_trace = (RotarySoftKeyInfo)AddRotaryKey(RotaryStyle.ElementList, "Trace"); }
    }

    public class SaveTracePanelInfo : TraceFilePanelInfo
    {
        public SaveTracePanelInfo(IDataDictionary data) : base(data, "Save Trace", "Emi Trace Save") { }
    }

    public class RecallTracePanelInfo : TraceFilePanelInfo
    {
        public RecallTracePanelInfo(IDataDictionary data) : base(data, "Recall Trace", "Emi Trace Recall") { }
    }

    /// <summary>Global Settings: the global centre frequency and EMC standard switches (offered
    /// where the mode supports them) and a key restoring both.</summary>
    public class GlobalSettingsSoftPanelInfo : SoftPanelInfo
    {
        protected RotarySoftKeyInfo _useGlobalCF, _useGlobalEMCStandard;
        protected ImmediateActionSoftKeyInfo _restoreDefaults;

        public GlobalSettingsSoftPanelInfo(IDataDictionary data, object[] args) : this(data) { }

        public GlobalSettingsSoftPanelInfo(IDataDictionary data) : base(data)
        {
            Title = "Global Settings";
            _useGlobalCF = Switch("Global Center Freq", "Global Center Frequency", "GlobalCenterFrequencySupported");
            _useGlobalEMCStandard = Switch("Global EMC Std", "Global EMC Standard", "GlobalEMCStandardSupported");
            _restoreDefaults = (ImmediateActionSoftKeyInfo)AddImmediateActionKey(ImmediateActionStyle.Default, "Restore Defaults");
            _restoreDefaults.Click = (s, e) =>
            {
                _dataDictionary.SafeGet<IParameter>("Global Center Frequency").Preset();
                _dataDictionary.SafeGet<IParameter>("Global EMC Standard").Preset();
            };
        }

        private RotarySoftKeyInfo Switch(string label, string key, string supported)
        {
            var k = (RotarySoftKeyInfo)AddRotaryKey(RotaryStyle.Binary, label);
            k.AddElement("On", true);
            k.AddElement("Off", false);
            k.SelectedBooleanParameter = _dataDictionary.SafeGet<IBooleanParameter>(key);
            k.Enabled = _dataDictionary.SafeGet<IBooleanParameter>(supported).Value;
            return k;
        }
    }
}
