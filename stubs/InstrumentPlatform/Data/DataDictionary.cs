// Stand-in for the host platform's data dictionary: named parameters and child dictionaries, a
// measurement's dictionary falling back to its application's, preset by save/recall type, and the
// values a state file holds.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.InstInterfaces
{
    public interface IDataDictionary : IEnumerable
    {
        object this[string key] { get; }
        void Add(string key, object value);
        bool Contains(string key);
        T SafeGet<T>(string key);
        IDataDictionary Parent { get; }
    }

    public interface ISaveRecallable
    {
        event EventHandler Presetted;
    }
}

namespace Keysight.SA.Data
{
    public class DataDictionary : IDataDictionary, ISaveRecallable
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        private readonly List<string> _order = new List<string>();

        public DataDictionary(IDataDictionary parent = null) { Parent = parent; }

        public IDataDictionary Parent { get; }
        public event EventHandler Presetted;

        /// <summary>The entry under the key, else the parent's, else null.</summary>
        public object this[string key]
        {
            get
            {
                if (key != null && _items.TryGetValue(key, out object value)) return value;
                return Parent != null ? Parent[key] : null;
            }
        }

        public void Add(string key, object value)
        {
            if (!_items.ContainsKey(key)) _order.Add(key);
            _items[key] = value;
        }

        public bool Contains(string key) { return this[key] != null; }
        public bool ContainsOwn(string key) { return _items.ContainsKey(key); }
        public T SafeGet<T>(string key) { return this[key] is T t ? t : default(T); }

        /// <summary>Only the dictionary's own entries, in the order they were added.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (string key in _order.ToArray()) yield return new DictionaryEntry(key, _items[key]);
        }

        /// <summary>Every parameter (and element of every parameter array) whose save/recall type
        /// shares a bit with the given type takes its default; child dictionaries follow.</summary>
        public void PresetParameters(SaveRecallType type)
        {
            foreach (DictionaryEntry e in this)
            {
                if (e.Value is IParameter p && (p.SaveRecallType & type) != 0) p.Preset();
                if (e.Value is IParameterArray a && (a.SaveRecallType & type) != 0)
                    foreach (IParameter element in a) element.Preset();
                if (e.Value is DataDictionary child) child.PresetParameters(type);
            }
        }

        public void RaisePresetted() { Presetted?.Invoke(this, EventArgs.Empty); }

        /// <summary>The values of the parameters whose type shares a bit with the mask; a child
        /// dictionary becomes a nested table under its key.</summary>
        public Hashtable Capture(int mask)
        {
            var table = new Hashtable();
            foreach (DictionaryEntry e in this)
            {
                string key = (string)e.Key;
                if (e.Value is IParameter p && !(p is ImmediateAction) && (p.SaveRecallType & mask) != 0) table[key] = p.Value;
                else if (e.Value is IParameterArray a && (a.SaveRecallType & mask) != 0)
                {
                    var values = new ArrayList();
                    foreach (IParameter element in a) values.Add(element.Value);
                    table[key] = values.ToArray();
                }
                else if (e.Value is DataDictionary child) table[key] = child.Capture(mask);
            }
            return table;
        }

        /// <summary>Puts captured values back, without the enable checks.</summary>
        public void Apply(Hashtable table)
        {
            foreach (DictionaryEntry e in this)
            {
                string key = (string)e.Key;
                if (!table.ContainsKey(key)) continue;
                object saved = table[key];
                if (e.Value is IParameter p && !(p is ImmediateAction)) p.Restore(saved);
                else if (e.Value is IParameterArray a && saved is object[] values)
                    for (int i = 0; i < Math.Min(a.Size, values.Length); i++) a.Element(i).Restore(values[i]);
                else if (e.Value is DataDictionary child && saved is Hashtable t) child.Apply(t);
            }
        }
    }
}
