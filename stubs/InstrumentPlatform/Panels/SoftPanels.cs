// Stand-in for the host framework's soft panels (Agilent.SA.Application): a panel holds its keys
// on pages, its one-of-N groups and the data events it listens to while shown; the menu host opens
// panels the way the host does, presses keys, takes entries and knob turns, and prints the menu.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using InstrumentPlatform;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public static class DictionaryEventTypes
    {
        public const string AfterValueChanged = "AfterValueChanged";
    }

    /// <summary>Which panel to open, and the arguments for its constructor.</summary>
    public class SoftPanelActivationInfo
    {
        public SoftPanelActivationInfo(Type panelType, params object[] args) { PanelType = panelType; Args = args; }
        public Type PanelType { get; }
        public object[] Args { get; }
    }

    public class SoftPanelInfo
    {
        private readonly List<List<SoftKeyInfo>> _pages = new List<List<SoftKeyInfo>> { new List<SoftKeyInfo>() };
        private readonly List<Tuple<object, EventHandler, bool>> _events = new List<Tuple<object, EventHandler, bool>>();
        protected IDataDictionary _dataDictionary;

        /// <summary>The branch of a key that goes back to the panel it came from.</summary>
        public static readonly SoftPanelActivationInfo ReturnToPrevious = new SoftPanelActivationInfo(null);

        public SoftPanelInfo(IDataDictionary data) { _dataDictionary = data; }
        public SoftPanelInfo(IDataDictionary data, object[] args) : this(data) { }

        public string Name { get; set; }
        public string Title { get; set; }
        public int HelpContext { get; set; }
        public ISoftKeyInfo ActiveFunction { get; set; }
        public EventHandler ActiveContext { get; set; }
        public List<OneOfNInfoList> OneOfNInfoListCollection { get; } = new List<OneOfNInfoList>();
        public int PageCount { get { return _pages.Count; } }
        public IList<SoftKeyInfo> Page(int index) { return _pages[index]; }
        public IEnumerable<SoftKeyInfo> Keys { get { return _pages.SelectMany(p => p); } }

        protected IBranchSoftKeyInfo AddBranchKey(BranchStyle style, string label, object a, object b) { return Put(new BranchSoftKeyInfo(), label); }
        protected IRotarySoftKeyInfo AddRotaryKey(RotaryStyle style, string label) { return Put(new RotarySoftKeyInfo(), label); }
        protected IActiveFunctionSoftKeyInfo AddActiveFunctionKey(ActiveFunctionStyle style, string label) { return Put(new ActiveFunctionSoftKeyInfo(), label); }
        protected IImmediateActionSoftKeyInfo AddImmediateActionKey(ImmediateActionStyle style, string label) { return Put(new ImmediateActionSoftKeyInfo(), label); }
        protected IOneOfNSelectionSoftKeyInfo AddOneOfnSelectionKey(ImmediateActionStyle style, string label) { return Put(new OneOfNSelectionSoftKeyInfo { ButtonStyle = style }, label); }
        protected IOneOfNBranchSoftKeyInfo AddOneOfNBranchKey(OneOfNBranchStyle style, string label, object a, object b, object c) { return Put(new OneOfNMenuSoftKeyInfo { ButtonStyle = style }, label); }
        protected IOneOfNSelectionBranchSoftKeyInfo AddOneOfNSelBranchKey(BranchStyle style, string label, object a, object b) { return Put(new OneOfNSelectionSoftKeyInfo(), label); }

        private T Put<T>(T key, string label) where T : SoftKeyInfo
        {
            key.Label = label;
            Add(key);
            return key;
        }

        public void Add(ISoftKeyInfo key)
        {
            var k = (SoftKeyInfo)key;
            k.Panel = this;
            k.CreateSoftKey();
            _pages[_pages.Count - 1].Add(k);
        }

        protected void AddPageBreak() { _pages.Add(new List<SoftKeyInfo>()); }

        /// <summary>Listens to the data object's changes while the panel is shown; with
        /// fireOnActivate the handler also runs each time the panel is shown.</summary>
        protected void AddEventInfo(object dataObject, EventHandler handler, string eventType, bool fireOnActivate)
        {
            if (dataObject != null) _events.Add(Tuple.Create(dataObject, handler, fireOnActivate));
        }

        public void Previous() { MenuHost.Current?.Back(); }

        protected virtual void OnActivated(object sender, EventArgs e) { ActiveContext?.Invoke(this, e); }

        internal void Activate()
        {
            foreach (var e in _events) Subscribe(e.Item1, e.Item2, true);
            OnActivated(this, EventArgs.Empty);
            foreach (var e in _events.Where(e => e.Item3)) e.Item2(e.Item1, EventArgs.Empty);
        }

        internal void Deactivate()
        {
            foreach (var e in _events) Subscribe(e.Item1, e.Item2, false);
        }

        private static void Subscribe(object dataObject, EventHandler handler, bool on)
        {
            if (dataObject is IDataObject d) { if (on) d.ValueChanged += handler; else d.ValueChanged -= handler; }
            else if (dataObject is IParameterArray a) { if (on) a.ValueChanged += handler; else a.ValueChanged -= handler; }
        }

        private OneOfNInfoList GroupOf(SoftKeyInfo key) { return OneOfNInfoListCollection.FirstOrDefault(g => g.Contains(key as IOneOfNSelectionInfo)); }

        internal void SelectInGroup(SoftKeyInfo key)
        {
            GroupOf(key)?.BindParameter?.TrySet(key.ButtonData);
        }

        internal bool IsSelectedInGroup(SoftKeyInfo key)
        {
            IParameter bound = GroupOf(key)?.BindParameter;
            return bound != null && key.ButtonData != null && Convert.ToInt64(bound.Value) == Convert.ToInt64(key.ButtonData);
        }
    }

    /// <summary>The list a one-of-N menu key opens: one key per choice, each setting the
    /// parameter and going back.</summary>
    public class OneOfNListPanelInfo : SoftPanelInfo
    {
        public OneOfNListPanelInfo(OneOfNMenuSoftKeyInfo menu) : base(null)
        {
            Title = menu.MenuTitle ?? menu.Label;
            var group = new OneOfNInfoList { BindParameter = menu.Param };
            foreach (var entry in menu.Entries)
            {
                var key = (OneOfNSelectionSoftKeyInfo)AddOneOfnSelectionKey(ImmediateActionStyle.Default, entry.Key);
                key.ButtonData = entry.Value;
                key.BranchContext = ReturnToPrevious;
                group.Add(key);
            }
            OneOfNInfoListCollection.Add(group);
        }
    }

    /// <summary>Chooses a number 1..N for an integer parameter; args: dictionary, N, title,
    /// key label, help topic, parameter.</summary>
    public class OneOfNSelectPanelInfo : SoftPanelInfo
    {
        public OneOfNSelectPanelInfo(IDataDictionary data, object[] args) : base(data, args)
        {
            int count = (int)args[1];
            Title = (string)args[2];
            HelpContext = (int)args[4];
            var group = new OneOfNInfoList { BindParameter = (IParameter)args[5] };
            for (int i = 1; i <= count; i++)
            {
                var key = (OneOfNSelectionSoftKeyInfo)AddOneOfnSelectionKey(ImmediateActionStyle.Default, args[3] + " " + i);
                key.ButtonData = i;
                key.BranchContext = ReturnToPrevious;
                group.Add(key);
            }
            OneOfNInfoListCollection.Add(group);
        }
    }

    public static class PanelBase
    {
        /// <summary>Shows the panel as the host does when a front-panel key opens a menu.</summary>
        public static void SetContext(SoftPanelActivationInfo info) { MenuHost.Current?.Show(info); }
    }
}
