// Stand-in for the host platform's parameter arrays (Keysight.SA.Data): a sized array of element
// parameters sharing defaults and limits, indexed from 0, with a ValueChanged event for any element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.SA.Data
{
    public interface IParameterArray : IEnumerable, ISetting
    {
        string Key { get; set; }
        int Size { get; set; }
        IParameter Element(int index);
        event EventHandler ValueChanged;
    }

    public interface IBooleanParameterArray : IParameterArray
    {
        IBooleanParameter this[int index] { get; }
        bool DefaultValue { get; set; }
        bool CustomerVisible { get; set; }
        string DisabledErrorMessage { get; set; }
    }

    public interface IIntParameterArray : IParameterArray
    {
        IIntParameter this[int index] { get; }
        bool CustomerVisible { get; set; }
        string DisabledErrorMessage { get; set; }
    }

    public interface IEnumParameterArray : IParameterArray
    {
        IEnumParameter this[int index] { get; }
        Enum DefaultValue { get; set; }
    }

    public interface IAmplitudeParameterArray : IParameterArray
    {
        IAmplitudeParameter this[int index] { get; }
        double MinimumValue { get; set; }
        double MaximumValue { get; set; }
    }

    public interface IFrequencyParameterArray : IParameterArray
    {
        IFrequencyParameter this[int index] { get; }
        double MinimumValue { get; set; }
        double MaximumValue { get; set; }
    }

    /// <summary>Elements are made by the factory when Size grows; the array's own defaults and
    /// limits are applied to each element made and to every element when they change.</summary>
    public abstract class ParameterArray<TParam> : IParameterArray, IEnumerable<TParam> where TParam : class, IParameter
    {
        private readonly List<TParam> _items = new List<TParam>();
        public string Key { get; set; } = "";
        public SaveRecallType SaveRecallType { get; set; } = SaveRecallType.Application;
        public bool CustomerVisible { get; set; } = true;
        public string DisabledErrorMessage { get; set; } = "";
        public event EventHandler ValueChanged;

        protected abstract TParam Create();
        protected virtual void Configure(TParam element) { }

        public int Size
        {
            get { return _items.Count; }
            set
            {
                while (_items.Count < value)
                {
                    TParam p = Create();
                    Configure(p);
                    p.ValueChanged += (s, e) => ValueChanged?.Invoke(s, e);
                    _items.Add(p);
                }
                if (_items.Count > value) _items.RemoveRange(value, _items.Count - value);
            }
        }

        public TParam this[int index] { get { return _items[index]; } }
        public IParameter Element(int index) { return _items[index]; }
        protected void ForEach(Action<TParam> action) { _items.ForEach(action); }
        public IEnumerator<TParam> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BooleanParameterArray : ParameterArray<BooleanParameter>, IBooleanParameterArray
    {
        private bool _default;
        public bool DefaultValue { get { return _default; } set { _default = value; ForEach(Configure); } }
        protected override BooleanParameter Create() { return new BooleanParameter(); }
        protected override void Configure(BooleanParameter p) { p.DefaultValue = _default; p.Restore(_default); }
        IBooleanParameter IBooleanParameterArray.this[int index] { get { return this[index]; } }
    }

    public class IntParameterArray : ParameterArray<IntParameter>, IIntParameterArray
    {
        protected override IntParameter Create() { return new IntParameter(); }
        IIntParameter IIntParameterArray.this[int index] { get { return this[index]; } }
    }

    public class EnumParameterArray<T> : ParameterArray<EnumParameter<T>>, IEnumParameterArray where T : struct
    {
        private readonly EnumMemberInfoHashtable _members;
        private Enum _default = (Enum)(object)default(T);

        public EnumParameterArray(EnumMemberInfoHashtable members, bool unused) { _members = members; }
        public Enum DefaultValue { get { return _default; } set { _default = value; ForEach(Configure); } }

        /// <summary>Every element gets its own copy of the member list, so that each can be
        /// enabled on its own.</summary>
        protected override EnumParameter<T> Create()
        {
            var copy = new EnumMemberInfoHashtable();
            foreach (EnumMemberInfo m in _members ?? EnumMemberInfoHashtable.FromEnum(typeof(T)))
                copy.Add(new EnumMemberInfo(m.Value, m.GuiName, m.ScpiName, m.Index, m.Enabled, m.Visible));
            return new EnumParameter<T>(copy, true);
        }

        protected override void Configure(EnumParameter<T> p) { p.DefaultValue = _default; p.Restore(_default); }
        IEnumParameter IEnumParameterArray.this[int index] { get { return this[index]; } }
    }

    public abstract class DoubleParameterArray<TParam> : ParameterArray<TParam> where TParam : DoubleParameter
    {
        private double _min = double.MinValue, _max = double.MaxValue;
        public double MinimumValue { get { return _min; } set { _min = value; ForEach(Configure); } }
        public double MaximumValue { get { return _max; } set { _max = value; ForEach(Configure); } }
        protected override void Configure(TParam p) { p.MinValue = _min; p.MaxValue = _max; }
    }

    public class AmplitudeParameterArray : DoubleParameterArray<AmplitudeParameter>, IAmplitudeParameterArray
    {
        protected override AmplitudeParameter Create() { return new AmplitudeParameter(); }
        IAmplitudeParameter IAmplitudeParameterArray.this[int index] { get { return this[index]; } }
    }

    public class FrequencyParameterArray : DoubleParameterArray<FrequencyParameter>, IFrequencyParameterArray
    {
        protected override FrequencyParameter Create() { return new FrequencyParameter(); }
        IFrequencyParameter IFrequencyParameterArray.this[int index] { get { return this[index]; } }
    }

    /// <summary>A parameter whose value is a list of numbers.</summary>
    public class SAListParameter<T> : Parameter
    {
        private T[] _value = new T[0];
        public T[] Value { get { return _value; } set { TrySet(value); } }
        protected override object BoxedValue { get { return _value; } }
        protected override object BoxedDefault { get { return new T[0]; } set { } }
        protected override bool Store(object value)
        {
            T[] v = value as T[] ?? new T[0];
            if (v.SequenceEqual(_value)) return false;
            _value = (T[])v.Clone();
            return true;
        }
        public override string Format() { return _value.Length + " points"; }
    }

    public class SAListParameterArray<T> : ParameterArray<SAListParameter<T>>
    {
        protected override SAListParameter<T> Create() { return new SAListParameter<T>(); }
    }
}
