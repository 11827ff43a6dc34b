// Stand-in for the host framework's soft key descriptions (Agilent.SA.Application,
// Agilent.SA.AppCommon): each key keeps its label, position, enable and visible state, key state,
// bound parameter, click handlers and branch; Press does what the key says.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Agilent.SA.AppCommon;
using Agilent.SA.Utils;
using InstrumentPlatform;
using Keysight.SA.Data;

namespace Agilent.SA.AppCommon
{
    /// <summary>
    /// Keys are built by SoftKeyInfoFactory, which picks a concrete class from the interface type
    /// asked for and falls back to a branch key for any other type. Each kind's Act does the
    /// kind-specific part of a press before the host runs Click and the branch. An active-function
    /// key makes itself the panel's active function and flips its boolean parameter on a second
    /// press. A rotary key steps its parameter to the next listed element, wrapping to the first; a
    /// value not in the list also gives the first. A one-of-N selection key sets its group's bound
    /// parameter to its ButtonData, and a one-of-N menu key opens a list panel of its entries. Enum
    /// values are matched through their Int64 form.
    /// </summary>
    public enum BranchStyle { Normal, WideTitle, SingleButton, WideText, CombinColorBranch, AutorangePreamp, Sticky, EnumParam, PushButton }
    public enum RotaryStyle { AcceptApply, ElementList, ListSelection, Binary, Momentary }
    public enum ImmediateActionStyle { Default, WideText, MultilineText, Off, OneShot }
    public enum ActiveFunctionStyle { Normal, TimeList }
    public enum OneOfNBranchStyle { Default, ChangingBranchButton, OneOfNSelection, HalfHeightWideRight }
    public enum GreenButtonStyle { Command }

    /// <summary>The live key a key description stands for; it is the sender of Click.</summary>
    public class SoftKey
    {
        public SoftKey(Agilent.SA.Application.ISoftKeyInfo info) { Info = info; }
        public Agilent.SA.Application.ISoftKeyInfo Info { get; }
        public event EventHandler EnabledChanged;
        internal void RaiseEnabledChanged() { EnabledChanged?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Agilent.SA.Application
{
    public enum SoftKeyStates { Normal, Enabled, Disabled, SelectedEnabled, AlwaysNormal, DynamicSelected }

    public interface ISoftKeyInfo
    {
        string Name { get; set; }
        string Label { get; set; }
        int Position { get; set; }
        int HelpContext { get; set; }
        bool Enabled { get; set; }
        bool UserEnabled { get; set; }
        bool Visible { get; set; }
        SoftKeyStates KeyState { get; set; }
        bool SelectedKeyState { get; set; }
        string SupplementalText { get; set; }
        string SupplementalText2 { get; set; }
        string IndirectText { get; set; }
        string Readback1 { get; set; }
        EventHandler Click { get; set; }
        EventHandler DisabledClick { get; set; }
        SoftKey SoftKey { get; }
        void CreateSoftKey();
        void SetMultilineLabels(string label);
        void SetMultilineSupplemental(string text);
    }

    public interface IBranchInfo { SoftPanelActivationInfo BranchContext { get; set; } }
    public interface IOneOfNSelectionInfo { object ButtonData { get; set; } }

    public interface IBranchSoftKeyInfo : ISoftKeyInfo, IBranchInfo { }
    public interface IImmediateActionSoftKeyInfo : ISoftKeyInfo { }

    public interface IRotarySoftKeyInfo : ISoftKeyInfo
    {
        IBooleanParameter SelectedBooleanParameter { get; set; }
        IEnumParameter SelectedEnumParameter { get; set; }
        void AddElement(string label, object value);
        void AddElement(IEnumParameter parameter);
    }

    public interface IActiveFunctionSoftKeyInfo : ISoftKeyInfo
    {
        IParameter SelectedDataParameter { get; set; }
        IBooleanParameter SelectedBooleanParameter { get; set; }
        string BinaryLeftText { get; set; }
        string BinaryRightText { get; set; }
    }

    public interface IOneOfNSelectionSoftKeyInfo : ISoftKeyInfo, IOneOfNSelectionInfo, IBranchInfo
    {
        ImmediateActionStyle ButtonStyle { get; set; }
    }

    public interface IActiveOneOfNSelectionSoftKeyInfo : IOneOfNSelectionSoftKeyInfo
    {
        IParameter SelectedDataParameter { get; set; }
    }

    public interface IOneOfNSelectionBranchSoftKeyInfo : ISoftKeyInfo, IOneOfNSelectionInfo, IBranchInfo { }

    public interface IOneOfNBranchSoftKeyInfo : ISoftKeyInfo, IBranchInfo
    {
        IParameter SelectedDataParameter { get; set; }
    }

    /// <summary>A key that opens a list of choices for one parameter, or branches when it has none.</summary>
    public interface IOneOfNMenuSoftKeyInfo : ISoftKeyInfo, IBranchInfo
    {
        OneOfNBranchStyle ButtonStyle { get; set; }
        string MenuTitle { get; set; }
        IParameter Param { get; set; }
        void Add(Enum value, string label, string supplemental, string scpi, int helpContext, object unused);
        void Add(Enum value, string label, int helpContext);
    }

    public interface IAlertGreenSoftKeyInfo : ISoftKeyInfo
    {
        GreenButtonStyle ButtonStyle { get; set; }
        MessageBoxButtons MsgBoxButtons { get; set; }
        string MsgBoxCaption { get; set; }
        MessageBoxIcon MsgBoxIcon { get; set; }
        string MsgBoxMessage { get; set; }
    }

    /// <summary>What a key does when pressed, as the menu host sees it.</summary>
    public abstract class SoftKeyInfo : ISoftKeyInfo, IBranchInfo
    {
        private bool _enabled = true;
        private SoftKey _softKey;

        public string Name { get; set; }
        public string Label { get; set; } = "";
        public int Position { get; set; } = -1;
        public int HelpContext { get; set; }
        public bool UserEnabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public SoftKeyStates KeyState { get; set; }
        public bool SelectedKeyState { get; set; }
        public string SupplementalText { get; set; }
        public string SupplementalText2 { get; set; }
        public string IndirectText { get; set; }
        public string Readback1 { get; set; }
        public EventHandler Click { get; set; }
        public EventHandler DisabledClick { get; set; }
        public SoftPanelActivationInfo BranchContext { get; set; }
        public object ButtonData { get; set; }
        public IParameter SelectedDataParameter { get; set; }
        public IBooleanParameter SelectedBooleanParameter { get; set; }
        public IEnumParameter SelectedEnumParameter { get; set; }
        internal SoftPanelInfo Panel { get; set; }
        /// <summary>Where the key's shown value comes from, when the panel computes it.</summary>
        public Func<string> ValueSource { get; set; }

        public bool Enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; _softKey?.RaiseEnabledChanged(); } }
        }

        public SoftKey SoftKey { get { return _softKey; } }
        public void CreateSoftKey() { if (_softKey == null) _softKey = new SoftKey(this); }
        public void SetMultilineLabels(string label) { Label = label; }
        public void SetMultilineSupplemental(string text) { SupplementalText = text; }

        /// <summary>The parameter the key sets, whose enable state the key follows.</summary>
        protected virtual IParameter Bound { get { return (IParameter)SelectedBooleanParameter ?? SelectedEnumParameter ?? SelectedDataParameter; } }

        public bool IsEnabled { get { return Enabled && (Bound == null || Bound.Enabled); } }

        /// <summary>The parameter the key sets, when it is the one that keeps the key disabled.</summary>
        internal IParameter DisabledParameter { get { return Bound != null && !Bound.Enabled ? Bound : null; } }

        public virtual bool IsSelected
        {
            get { return KeyState == SoftKeyStates.SelectedEnabled || KeyState == SoftKeyStates.DynamicSelected || (Panel != null && Panel.IsSelectedInGroup(this)); }
        }

        /// <summary>The value the key shows: its parameter, readback or indirect text.</summary>
        public virtual string ValueText
        {
            get
            {
                var parts = new List<string>();
                if (ValueSource != null) parts.Add(ValueSource());
                if (SelectedDataParameter != null) parts.Add(SelectedDataParameter.Format());
                if (SelectedBooleanParameter != null) parts.Add(SelectedBooleanParameter.Format());
                else if (SelectedEnumParameter != null) parts.Add(SelectedEnumParameter.Format());
                foreach (string s in new[] { Readback1, IndirectText, SupplementalText, SupplementalText2 })
                    if (!string.IsNullOrEmpty(s)) parts.Add(s);
                return string.Join(" ", parts);
            }
        }

        /// <summary>Sets the key's parameter or element; the host then runs Click and the branch.</summary>
        public virtual void Act(MenuHost host) { }
    }

    public class BranchSoftKeyInfo : SoftKeyInfo, IBranchSoftKeyInfo { }
    public class ImmediateActionSoftKeyInfo : SoftKeyInfo, IImmediateActionSoftKeyInfo { }

    public class ActiveFunctionSoftKeyInfo : SoftKeyInfo, IActiveFunctionSoftKeyInfo
    {
        public string BinaryLeftText { get; set; }
        public string BinaryRightText { get; set; }

        /// <summary>The first press makes the key the active function; a press on the active
        /// key toggles its on/off parameter.</summary>
        public override void Act(MenuHost host)
        {
            if (Panel.ActiveFunction == this && SelectedBooleanParameter != null)
                SelectedBooleanParameter.Value = !SelectedBooleanParameter.Value;
            Panel.ActiveFunction = this;
        }

        protected override IParameter Bound { get { return SelectedDataParameter; } }
    }

    /// <summary>Steps its parameter to the next element of its list.</summary>
    public class RotarySoftKeyInfo : SoftKeyInfo, IRotarySoftKeyInfo
    {
        private readonly List<KeyValuePair<string, object>> _elements = new List<KeyValuePair<string, object>>();

        public void AddElement(string label, object value) { _elements.Add(new KeyValuePair<string, object>(label, value)); }

        public void AddElement(IEnumParameter parameter)
        {
            foreach (EnumMemberInfo m in parameter.Members) AddElement(m.GuiName, m.Value);
        }

        public override void Act(MenuHost host)
        {
            IParameter p = Bound;
            if (p == null || _elements.Count == 0) return;
            int index = _elements.FindIndex(e => Equals(e.Value, p.Value) || (e.Value is Enum && p.Value is Enum && Convert.ToInt64(e.Value) == Convert.ToInt64(p.Value)));
            p.TrySet(_elements[(index + 1) % _elements.Count].Value);
        }

        public override string ValueText
        {
            get
            {
                IParameter p = Bound;
                var current = _elements.FirstOrDefault(e => p != null && (Equals(e.Value, p.Value) || (e.Value is Enum && p.Value is Enum && Convert.ToInt64(e.Value) == Convert.ToInt64(p.Value))));
                string text = current.Key ?? (p != null ? p.Format() : "");
                foreach (string s in new[] { IndirectText, SupplementalText }) if (!string.IsNullOrEmpty(s)) text += " " + s;
                return text.Trim();
            }
        }
    }

    /// <summary>Selects its ButtonData in the one-of-N group it belongs to.</summary>
    public class OneOfNSelectionSoftKeyInfo : SoftKeyInfo, IActiveOneOfNSelectionSoftKeyInfo, IOneOfNSelectionBranchSoftKeyInfo
    {
        public ImmediateActionStyle ButtonStyle { get; set; }

        public override void Act(MenuHost host)
        {
            Panel.SelectInGroup(this);
            if (SelectedDataParameter != null) Panel.ActiveFunction = this;
        }

        protected override IParameter Bound { get { return null; } }

        public override string ValueText
        {
            get { return SelectedDataParameter != null ? SelectedDataParameter.Format() : (SupplementalText ?? ""); }
        }
    }

    /// <summary>Opens a list of its parameter's choices, or its branch when it lists none.</summary>
    public class OneOfNMenuSoftKeyInfo : SoftKeyInfo, IOneOfNMenuSoftKeyInfo, IOneOfNBranchSoftKeyInfo
    {
        internal readonly List<KeyValuePair<string, Enum>> Entries = new List<KeyValuePair<string, Enum>>();
        public OneOfNBranchStyle ButtonStyle { get; set; }
        public string MenuTitle { get; set; }
        public IParameter Param { get; set; }

        public void Add(Enum value, string label, string supplemental, string scpi, int helpContext, object unused) { Entries.Add(new KeyValuePair<string, Enum>(label, value)); }
        public void Add(Enum value, string label, int helpContext) { Entries.Add(new KeyValuePair<string, Enum>(label, value)); }

        protected override IParameter Bound { get { return Param; } }

        public override void Act(MenuHost host)
        {
            if (Entries.Count > 0 && Param != null) host.Open(new OneOfNListPanelInfo(this));
        }

        public override string ValueText
        {
            get
            {
                if (Param == null) return Readback1 ?? (SelectedDataParameter?.Format() ?? "");
                var entry = Entries.FirstOrDefault(e => Convert.ToInt64(e.Value) == Convert.ToInt64(Param.Value));
                return entry.Key ?? Param.Format();
            }
        }
    }

    public class AlertGreenSoftKeyInfo : SoftKeyInfo, IAlertGreenSoftKeyInfo
    {
        public GreenButtonStyle ButtonStyle { get; set; }
        public MessageBoxButtons MsgBoxButtons { get; set; }
        public string MsgBoxCaption { get; set; }
        public MessageBoxIcon MsgBoxIcon { get; set; }
        public string MsgBoxMessage { get; set; }
    }

    public static class SoftKeyInfoFactory
    {
        /// <summary>Makes a key of the kind the (still null) field's type names.</summary>
        public static T CreateInstance<T>(T unused) where T : class, ISoftKeyInfo
        {
            Type t = typeof(T);
            SoftKeyInfo key =
                t == typeof(IOneOfNMenuSoftKeyInfo) ? new OneOfNMenuSoftKeyInfo()
                : t == typeof(IAlertGreenSoftKeyInfo) ? new AlertGreenSoftKeyInfo()
                : t == typeof(IActiveOneOfNSelectionSoftKeyInfo) || t == typeof(IOneOfNSelectionSoftKeyInfo) ? new OneOfNSelectionSoftKeyInfo()
                : t == typeof(IRotarySoftKeyInfo) ? new RotarySoftKeyInfo()
                : t == typeof(IActiveFunctionSoftKeyInfo) ? (SoftKeyInfo)new ActiveFunctionSoftKeyInfo()
                : new BranchSoftKeyInfo();
            key.CreateSoftKey();
            return (T)(object)key;
        }
    }

    /// <summary>Keys grouped so that one of them is selected; a bound parameter holds the choice.</summary>
    public class OneOfNInfoList : List<IOneOfNSelectionInfo>
    {
        public OneOfNInfoList(params IOneOfNSelectionInfo[] keys) : base(keys) { }
        public IParameter BindParameter { get; set; }
    }
}
