// Stand-in for the host framework's dependency resolver (Common.DR): a change of a superior (a
// parameter key, or another dependency by name) runs Adjust on its dependents in the order they
// were added; Init runs every FirstChange, then every Adjust once.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Common.DR
{
    public class DependencyInfo
    {
        [ThreadStatic] private static int _resolving;
        private bool _adjusting;

        /// <summary>While the resolver runs a dependency, settings are written without the enable
        /// checks that apply to everyone else.</summary>
        public static bool Resolving { get { return _resolving > 0; } }

        internal static void Resolve(Action action)
        {
            _resolving++;
            try { action(); }
            finally { _resolving--; }
        }

        public DependencyInfo() { Name = GetType().Name; }
        protected DependencyInfo(string name, IEnumerable<string> superiors) { Name = name ?? GetType().Name; Superiors = superiors?.ToArray() ?? new string[0]; }

        public string Name { get; protected set; }
        public string[] Superiors { get; protected set; } = new string[0];
        /// <summary>The superior whose change runs this Adjust; null for a full re-evaluation.</summary>
        public object Instigator { get; private set; }
        /// <summary>Raised when what this dependency stands for has changed.</summary>
        public event EventHandler Changed;

        public virtual void FirstChange() { }
        public virtual void Adjust() { }

        /// <summary>Tells the dependents that this one has changed.</summary>
        public void OnChanged(object sender, EventArgs e) { Changed?.Invoke(this, EventArgs.Empty); }

        internal void Run(object instigator)
        {
            if (_adjusting) return;
            _adjusting = true;
            try { Instigator = instigator; Resolve(Adjust); }
            finally { _adjusting = false; Instigator = null; }
        }
    }

    /// <summary>A dependency that controls one data object; it changes when that object does.</summary>
    public class DataObjDepInfo : DependencyInfo
    {
        protected object _externalObj;
        protected IDataDictionary _data;

        public DataObjDepInfo(object externalObj) : this(externalObj, null, null, null) { }

        public DataObjDepInfo(object externalObj, IDataDictionary data, string[] superiors, string name)
            : base(name, superiors)
        {
            _externalObj = externalObj;
            _data = data;
            if (externalObj is IDataObject d) d.ValueChanged += OnChanged;
            else if (externalObj is IParameterArray a) a.ValueChanged += OnChanged;
        }
    }

    /// <summary>Stands for one parameter (or parameter array) that others depend on.</summary>
    public class PureSuperiorDepInfo : DataObjDepInfo
    {
        public PureSuperiorDepInfo(IDataDictionary data, string key, bool unused) : base(data[key], data, null, key) { }
    }

    public class PureSuperiorArrayDepInfo : DataObjDepInfo
    {
        public PureSuperiorArrayDepInfo(IDataDictionary data, string key) : base(data[key], data, null, key) { }
    }

    public class DependencyResolver
    {
        private readonly IDataDictionary _dictionary;
        private readonly List<DependencyInfo> _infos = new List<DependencyInfo>();

        public DependencyResolver(IDataDictionary dictionary) { _dictionary = dictionary; }

        public void Add(DependencyInfo info) { _infos.Add(info); }

        /// <summary>Wires every dependency to its superiors, then runs FirstChange and Adjust.</summary>
        public void Init()
        {
            foreach (DependencyInfo info in _infos)
                foreach (string superior in info.Superiors)
                {
                    DependencyInfo source = _infos.FirstOrDefault(d => d.Name == superior);
                    DependencyInfo dependent = info;
                    if (source != null) source.Changed += (s, e) => dependent.Run(source);
                    else if (_dictionary[superior] is IDataObject p) p.ValueChanged += (s, e) => dependent.Run(p);
                    else if (_dictionary[superior] is IParameterArray a) a.ValueChanged += (s, e) => dependent.Run(a);
                }
            foreach (DependencyInfo info in _infos) DependencyInfo.Resolve(info.FirstChange);
            AdjustAll();
        }

        public void AdjustAll()
        {
            foreach (DependencyInfo info in _infos) info.Run(null);
        }
    }
}
