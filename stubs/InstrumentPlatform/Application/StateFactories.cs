// Stand-in for the host framework's state factories and SCPI extender (Agilent.SA.Application): a
// factory's parameter fields go into the data dictionary under their Key, and SetScpiCommand makes a
// parameter set- and queryable at a path ("<3>": suffix 1..3 indexing an array; "<>": suffix taken).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public class ScpiExtender
    {
        private readonly ScpiTree _tree;
        private readonly Func<IDataDictionary> _currentDictionary;

        /// <summary>The extender of the application being built; factories made during its
        /// initialization register through it.</summary>
        public static ScpiExtender Current { get; set; }

        public ScpiExtender(ScpiTree tree, Func<IDataDictionary> currentDictionary)
        {
            _tree = tree;
            _currentDictionary = currentDictionary;
        }

        public ScpiTree Tree { get { return _tree; } }

        public void SetScpiCommand(object setting, string path)
        {
            List<ScpiPath.Segment> segments = ScpiPath.Split(path);
            ScpiNode node = _tree.Root.CreatePath(segments);
            ScpiNode indexNode = null;
            ScpiNode walk = node;
            for (int i = segments.Count - 1; i >= 0; i--, walk = walk.Parent)
                if (indexNode == null && segments[i].SuffixMax.HasValue && segments[i].SuffixMax != 999) indexNode = walk;
            var binding = new Binding(setting, indexNode?.NumericSuffix, _currentDictionary);
            node.Command = new BoundCommand(binding);
            if (!(setting is ImmediateAction)) node.Query = new BoundQuery(binding);
        }

        public void SetScpiAlias(object setting, string path, bool command, bool query) { SetScpiCommand(setting, path); }
        public void SetImmediateActionCommand(ImmediateAction action, string path) { SetScpiCommand(action, path); }

        /// <summary>A registered setting, looked up by its key in the current measurement's
        /// dictionary when it runs, so that each measurement's own copy is the one used.</summary>
        private class Binding
        {
            private readonly object _setting;
            private readonly NumericSuffixDataElement _index;
            private readonly Func<IDataDictionary> _dictionary;

            public Binding(object setting, NumericSuffixDataElement index, Func<IDataDictionary> dictionary)
            {
                _setting = setting; _index = index; _dictionary = dictionary;
            }

            private object Setting
            {
                get
                {
                    string key = (_setting as IDataObject)?.Key ?? (_setting as IParameterArray)?.Key;
                    object own = string.IsNullOrEmpty(key) ? null : _dictionary()[key];
                    return own != null && own.GetType() == _setting.GetType() ? own : _setting;
                }
            }

            private int Suffix { get { return _index != null ? Convert.ToInt32(_index.Value) : 1; } }

            public IParameter Target
            {
                get
                {
                    object s = Setting;
                    if (!(s is IParameterArray a)) return (IParameter)s;
                    if (Suffix > a.Size) throw new ScpiException(-114, "Header suffix out of range");
                    return a.Element(Suffix - 1);
                }
            }

            public void Set(ScpiArguments args)
            {
                if (Setting is ImmediateAction action)
                {
                    if (args.HasMore) throw new ScpiException(-108, "Parameter not allowed");
                    action.Invoke(action.CallbackDelegate != null && action.CallbackDelegate.Method.GetParameters().Length == 1 ? new object[] { Suffix } : new object[0]);
                    return;
                }
                IParameter p = Target;
                string token = args.Next();
                if (args.HasMore) throw new ScpiException(-108, "Parameter not allowed");
                p.TrySet(ParameterText.Parse(p, token));
            }

            public string Query() { return ParameterText.Format(Target); }
        }

        private class BoundCommand : ScpiCommand
        {
            private readonly Binding _binding;
            public BoundCommand(Binding binding) : base(null, null) { _binding = binding; }
            public override void Execute(ScpiArguments args) { _binding.Set(args); }
        }

        private class BoundQuery : ScpiQuery
        {
            private readonly Binding _binding;
            public BoundQuery(Binding binding) : base(null, null) { _binding = binding; }
            public override string Execute(ScpiArguments args) { return _binding.Query(); }
        }
    }

    public abstract class StateFactoryBase
    {
        protected ScpiExtender _scpiExtender = ScpiExtender.Current;

        protected StateFactoryBase() { }
        protected StateFactoryBase(string name) { Name = name; }
        public string Name { get; }

        protected virtual void InitializeFactory() { }
        internal void RunInitializeFactory() { InitializeFactory(); }

        protected void SetScpiCommand(object setting, string path) { _scpiExtender.SetScpiCommand(setting, path); }
        protected void SetScpiCommand(object setting, string path, bool unused) { _scpiExtender.SetScpiCommand(setting, path); }
        protected void SetScpiCommandAlias(object setting, string path) { _scpiExtender.SetScpiCommand(setting, path); }
    }

    public class StateFactoryManager : IDisposable
    {
        private readonly IDataDictionary _dictionary;
        public StateFactoryManager(IDataDictionary dictionary, ScpiExtender scpiExtender) { _dictionary = dictionary; }

        public void Add(StateFactoryBase factory, bool unused)
        {
            factory.RunInitializeFactory();
            DataCollector.Collect(factory, _dictionary);
        }

        public void Dispose() { }
    }

    public static class DataCollector
    {
        public static void Collect(object source, IDataContainer container, bool unused, ScpiExtender scpiExtender)
        {
            Collect(source, container.DataDictionary);
        }

        /// <summary>Adds the source's parameter and action fields that have a key and are not in
        /// the dictionary yet.</summary>
        public static void Collect(object source, IDataDictionary dictionary)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(source);
                    string key = (value as IDataObject)?.Key ?? (value as IParameterArray)?.Key;
                    if (!string.IsNullOrEmpty(key) && !((DataDictionary)dictionary).ContainsOwn(key)) dictionary.Add(key, value);
                }
        }
    }
}

namespace Agilent.SA.Application
{
    /// <summary>Reads and writes a parameter's value the way remote commands and entries do:
    /// booleans ON/OFF/1/0, enums by their SCPI names, numbers with MIN/MAX/DEF and unit
    /// suffixes, amplitudes in their Y-axis unit.</summary>
    public static class ParameterText
    {
        public static object Parse(IParameter p, string token)
        {
            switch (p)
            {
                case IBooleanParameter _: return BoolParameter.ParseBool(token);
                case IEnumParameterBase e:
                    EnumMemberInfo member = e.Members.FirstOrDefault(m => m.ScpiName != null && ScpiParameter.Matches(m.ScpiName, token));
                    return member?.Value ?? EnumUtils.ParseScpi(e.EnumType, token) ?? throw new ScpiException(-224, "Illegal parameter value");
                case IIntParameter i: return (int)Number(token, i.MinValue, i.MaxValue, i.DefaultValue);
                case IAmplitudeParameter a:
                    double v = Number(token, double.NaN, double.NaN, double.NaN);
                    return a.AmplitudeUnit == null ? v : YAxisConversion.ConvertToDbm(v, a.AmplitudeUnit.Value, a.Impedance?.Value ?? 50);
                case IDoubleParameter d: return Number(token, d.MinValue, d.MaxValue, d.DefaultValue);
                default: throw new ScpiException(-224, "Illegal parameter value");
            }
        }

        private static double Number(string token, double min, double max, double def)
        {
            if (ScpiParameter.Matches("MINimum", token) && !double.IsNaN(min)) return min;
            if (ScpiParameter.Matches("MAXimum", token) && !double.IsNaN(max)) return max;
            if (ScpiParameter.Matches("DEFault", token) && !double.IsNaN(def)) return def;
            return ScpiParameter.ParseNumber(token);
        }

        public static string Format(IParameter p)
        {
            switch (p)
            {
                case IBooleanParameter b: return b.Value ? "1" : "0";
                case IEnumParameterBase e:
                    Enum value = (Enum)p.Value;
                    return ScpiParameter.ShortForm(e.GetEnumMemberInfo(value).ScpiName ?? EnumUtils.GetScpiName(value, null));
                case IIntParameter i: return i.Value.ToString(CultureInfo.InvariantCulture);
                case IAmplitudeParameter a:
                    double shown = a.AmplitudeUnit == null ? a.Value : YAxisConversion.ConvertFromDbm(a.Value, a.AmplitudeUnit.Value, a.Impedance?.Value ?? 50);
                    return ScpiParameter.FormatNumber(shown, a.Accuracy ?? AccuracyFactory.Fixed(2));
                case IDoubleParameter d: return ScpiParameter.FormatNumber(d.Value, d.Accuracy ?? AccuracyFactory.Relative(10));
                default: return Convert.ToString(p.Value, CultureInfo.InvariantCulture);
            }
        }
    }
}
