// Stand-in for the host's front panel: the stack of menus shown, key presses (with the question an
// alert key asks), value entry into the active function, knob turns, and the menu as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace InstrumentPlatform
{
    public class MenuHost
    {
        private readonly List<SoftPanelInfo> _stack = new List<SoftPanelInfo>();
        private int _page;
        private AlertGreenSoftKeyInfo _question;
        private Action _frontPanelKey;

        /// <summary>After a measurement switch the menu shown is built again, for the new
        /// measurement, by the front-panel key that opened it.</summary>
        public MenuHost()
        {
            Current = this;
            Platform.Current.Application.MeasurementSwappedEvent += (s, e) => { if (Panel != null) _frontPanelKey?.Invoke(); };
        }

        public static MenuHost Current { get; private set; }
        public SoftPanelInfo Panel { get { return _stack.LastOrDefault(); } }
        public string Question { get { return _question?.MsgBoxMessage; } }

        /// <summary>A front-panel key that opens a menu (Mode Setup, Save, Recall).</summary>
        public void PressFrontPanel(Action key)
        {
            _frontPanelKey = key;
            key();
        }

        /// <summary>Opens the panel from a front-panel key: the menus shown before are closed.</summary>
        public void Show(SoftPanelActivationInfo info)
        {
            Panel?.Deactivate();
            _stack.Clear();
            Push(Create(info));
        }

        public void Open(SoftPanelInfo panel)
        {
            Panel?.Deactivate();
            Push(panel);
        }

        private void Push(SoftPanelInfo panel)
        {
            _stack.Add(panel);
            _page = 0;
            panel.Activate();
        }

        public void Back()
        {
            if (_stack.Count < 2) return;
            Panel.Deactivate();
            _stack.RemoveAt(_stack.Count - 1);
            _page = 0;
            Panel.Activate();
        }

        private void Branch(SoftPanelActivationInfo info)
        {
            if (info == SoftPanelInfo.ReturnToPrevious) Back();
            else if (info?.PanelType != null) Open(Create(info));
        }

        /// <summary>Builds the panel with the current measurement's dictionary:
        /// (IDataDictionary, object[]) when there are arguments, else (IDataDictionary).</summary>
        private static SoftPanelInfo Create(SoftPanelActivationInfo info)
        {
            IDataDictionary data = Platform.Current.Application.CurrentMeasurement.DataDictionary;
            bool hasArgs = info.Args != null && info.Args.Length > 0;
            ConstructorInfo withArgs = info.PanelType.GetConstructor(new[] { typeof(IDataDictionary), typeof(object[]) });
            ConstructorInfo plain = info.PanelType.GetConstructor(new[] { typeof(IDataDictionary) });
            try
            {
                if ((hasArgs || plain == null) && withArgs != null) return (SoftPanelInfo)withArgs.Invoke(new object[] { data, info.Args ?? new object[0] });
                return (SoftPanelInfo)plain.Invoke(new object[] { data });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private IEnumerable<SoftKeyInfo> ShownKeys
        {
            get
            {
                if (Panel == null) return Enumerable.Empty<SoftKeyInfo>();
                return Panel.Page(_page).Select((k, i) => new { k, i }).OrderBy(x => x.k.Position >= 0 ? x.k.Position : x.i).Select(x => x.k).Where(k => k.Visible);
            }
        }

        /// <summary>Presses the key of that label on the menu shown ("More" turns the page).</summary>
        public bool Press(string label)
        {
            if (Panel != null && Panel.PageCount > 1 && string.Equals(label, "More", StringComparison.OrdinalIgnoreCase))
            {
                _page = (_page + 1) % Panel.PageCount;
                return true;
            }
            SoftKeyInfo key = ShownKeys.FirstOrDefault(k => string.Equals(k.Label, label, StringComparison.OrdinalIgnoreCase));
            if (key == null) return false;
            if (!key.IsEnabled)
            {
                if (key.DisabledClick != null) key.DisabledClick(key.SoftKey, EventArgs.Empty);
                else if (key.DisabledParameter != null) PlatformMessages.PostDisabled(key.DisabledParameter.DisabledErrorMessage);
                return true;
            }
            if (key is AlertGreenSoftKeyInfo alert)
            {
                _question = alert;
                return true;
            }
            Run(key);
            return true;
        }

        private void Run(SoftKeyInfo key)
        {
            SoftPanelInfo before = Panel;
            int depth = _stack.Count;
            key.Act(this);
            key.Click?.Invoke(key.SoftKey, EventArgs.Empty);
            if (Panel == before && _stack.Count == depth && key.BranchContext != null) Branch(key.BranchContext);
        }

        /// <summary>Answers the question an alert key asked: OK runs the key, Cancel drops it.</summary>
        public bool Answer(bool ok)
        {
            AlertGreenSoftKeyInfo key = _question;
            _question = null;
            if (key == null) return false;
            if (ok) Run(key);
            return true;
        }

        private IParameter ActiveParameter
        {
            get { return (Panel?.ActiveFunction as SoftKeyInfo)?.SelectedDataParameter; }
        }

        /// <summary>Enters a value into the active function.</summary>
        public bool Enter(string text)
        {
            IParameter p = ActiveParameter;
            if (p == null) return false;
            p.TrySet(ParameterText.Parse(p, text));
            return true;
        }

        /// <summary>Turns the knob on the active function: its RPG step provider gives the next value.</summary>
        public bool Turn(int ticks)
        {
            IParameter p = ActiveParameter;
            if (p is INumericParameter n)
            {
                var provider = n.RpgProvider ?? n.StepProvider;
                double next = provider != null ? provider.GetNextValue(n.NumericValue, ticks) : n.NumericValue + ticks;
                p.TrySet(next);
                return true;
            }
            if (p is IIntParameter i) { p.TrySet(i.Value + ticks); return true; }
            return false;
        }

        /// <summary>Title, then one line per key: position, label, value, state.</summary>
        public List<string> Render()
        {
            var lines = new List<string>();
            if (Panel == null) return lines;
            string page = Panel.PageCount > 1 ? " (page " + (_page + 1) + " of " + Panel.PageCount + ")" : "";
            lines.Add("== " + Panel.Title + page + " ==");
            int next = 0;
            foreach (SoftKeyInfo k in ShownKeys)
            {
                int position = k.Position >= 0 ? k.Position : next;
                next = position + 1;
                var states = new List<string>();
                if (!k.IsEnabled) states.Add("disabled");
                if (k.IsSelected) states.Add("selected");
                if (Panel.ActiveFunction == k) states.Add("active");
                string value = k.ValueText;
                lines.Add("  " + position + " " + k.Label + (string.IsNullOrEmpty(value) ? "" : " | " + value) + (states.Count > 0 ? " [" + string.Join(",", states) + "]" : ""));
            }
            if (Panel.PageCount > 1) lines.Add("  More");
            if (_question != null) lines.Add("? " + _question.MsgBoxMessage + " (!OK / !Cancel)");
            return lines;
        }
    }
}
