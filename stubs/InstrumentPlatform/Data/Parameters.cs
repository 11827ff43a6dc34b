// Stand-in for the host platform's parameter library (Keysight.SA.Data): typed parameters and
// parameter arrays that keep a value, a default, enable state, per-member enable state with
// disabled messages, min/max clipping and a ValueChanged event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.Ccl.Api.UI;

namespace Keysight.SA.Data
{
    /// <summary>Bit 0: power-on persistent; bit 1: preset by a mode preset and kept in state files;
    /// bit 2: restored by Restore Mode Defaults.</summary>
    [Serializable]
    public struct SaveRecallType
    {
        private readonly int _bits;
        private SaveRecallType(int bits) { _bits = bits; }
        public static readonly SaveRecallType None = 0;
        public static readonly SaveRecallType PowerOn = 1;
        public static readonly SaveRecallType Mode = 2;
        public static readonly SaveRecallType DEF = 4;
        public static readonly SaveRecallType Application = 6;
        public static implicit operator int(SaveRecallType t) { return t._bits; }
        public static implicit operator SaveRecallType(int bits) { return new SaveRecallType(bits); }
        public static implicit operator SaveRecallType(RegistrySaveRecallEnum e) { return new SaveRecallType((int)e); }
    }

    public enum RegistrySaveRecallEnum { Never = 0, AlwaysSaveAndRecall = 6 }

    public interface IDataObject
    {
        string Key { get; set; }
        object Value { get; set; }
        object DefaultValue { get; set; }
        bool Enabled { get; set; }
        event EventHandler ValueChanged;
    }

    public interface ISetting
    {
        SaveRecallType SaveRecallType { get; set; }
    }

    public interface IParameter : IDataObject, ISetting
    {
        string DisplayName { get; set; }
        string DisabledErrorMessage { get; set; }
        bool CustomerVisible { get; set; }
        IFormatProvider FormatProvider { get; set; }
        string FormatString { get; set; }
        event EventHandler EnabledChanged;
        /// <summary>Sets the value from a user entry: enable checks and clipping apply.</summary>
        bool TrySet(object value);
        /// <summary>Sets the value without the enable checks (preset, recall).</summary>
        void Restore(object value);
        void Preset();
        string Format();
    }

    public interface IBooleanParameter : IParameter
    {
        new bool Value { get; set; }
        new bool DefaultValue { get; set; }
        string FormattedValue { get; set; }
        bool WrapAround { get; set; }
    }

    public interface INumericParameter : IParameter
    {
        double NumericValue { get; set; }
        Keysight.Ccl.Api.UI.INumericStepProvider<double> RpgProvider { get; set; }
        Keysight.Ccl.Api.UI.INumericStepProvider<double> StepProvider { get; set; }
        int RpgTicksPerRevolution { get; set; }
    }

    public interface IIntParameter : IParameter
    {
        new int Value { get; set; }
        new int DefaultValue { get; set; }
        int MinValue { get; set; }
        int MaxValue { get; set; }
    }

    public interface IDoubleParameter : INumericParameter
    {
        new double Value { get; set; }
        new double DefaultValue { get; set; }
        double MinValue { get; set; }
        double MaxValue { get; set; }
        bool NanAllowed { get; set; }
        IAccuracy Accuracy { get; set; }
        Keysight.Ccl.Api.UI.INumericStepProvider<double> EntryQuantizer { get; set; }
    }

    public interface ITimeParameter : IDoubleParameter { }
    public interface IFrequencyParameter : IDoubleParameter { }
    public interface IRelativeAmplitudeParameter : IDoubleParameter { }
    public interface IImpedanceParameter : IDoubleParameter { }

    public interface IAmplitudeParameter : IDoubleParameter
    {
        IAmplitudeUnitParameter AmplitudeUnit { get; set; }
        IImpedanceParameter Impedance { get; set; }
        double GetValue(AntennaAmplitudeUnit unit);
        void SetValue(AntennaAmplitudeUnit unit, double value);
    }

    public interface IEnumParameterBase : IParameter
    {
        Type EnumType { get; }
        EnumMemberInfoHashtable Members { get; }
        EnumMemberInfo GetEnumMemberInfo(Enum value);
    }

    public interface IEnumParameter : IEnumParameterBase
    {
        new Enum Value { get; set; }
        new Enum DefaultValue { get; set; }
    }

    public interface IOnOffParameter : IEnumParameter
    {
        new OnOffValue Value { get; set; }
    }

    public interface IAmplitudeUnitParameter : IEnumParameterBase
    {
        new AntennaAmplitudeUnit Value { get; set; }
        new AntennaAmplitudeUnit DefaultValue { get; set; }
    }

    public enum OnOffValue
    {
        [ScpiName("OFF")] Off = 0,
        [ScpiName("ON")] On = 1,
    }

    /// <summary>One member of an enum parameter: labels, enable state and disabled message.</summary>
    public class EnumMemberInfo
    {
        public EnumMemberInfo(Enum value, string guiName, string scpiName, int index, bool enabled, bool visible)
        {
            Value = value; GuiName = guiName; ScpiName = scpiName; Index = index; Enabled = enabled; Visible = visible;
        }
        public Enum Value { get; }
        public string GuiName { get; set; }
        public string ScpiName { get; set; }
        public int Index { get; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public string DisabledErrorMessage { get; set; } = "";
    }

    public class EnumMemberInfoHashtable : IEnumerable<EnumMemberInfo>
    {
        private readonly List<EnumMemberInfo> _members = new List<EnumMemberInfo>();
        public void Add(EnumMemberInfo info) { _members.RemoveAll(m => m.Value.Equals(info.Value)); _members.Add(info); }
        public int Count { get { return _members.Count; } }
        public EnumMemberInfo this[Enum value] { get { return _members.FirstOrDefault(m => m.Value.Equals(value)); } }
        public IEnumerator<EnumMemberInfo> GetEnumerator() { return _members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>One member for every distinct value of the enum, labelled from its attributes.</summary>
        public static EnumMemberInfoHashtable FromEnum(Type enumType)
        {
            var table = new EnumMemberInfoHashtable();
            int i = 0;
            foreach (string name in Enum.GetNames(enumType))
            {
                Enum v = (Enum)Enum.Parse(enumType, name);
                if (table[v] != null || name.StartsWith("__")) continue;
                table.Add(new EnumMemberInfo(v, EnumUtils.GetGuiName(v, null), EnumUtils.GetScpiName(v, null), i++, true, true));
            }
            return table;
        }
    }

    /// <summary>Common state of every parameter.</summary>
    public abstract class Parameter : IParameter
    {
        private bool _enabled = true;
        public string Key { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string DisabledErrorMessage { get; set; } = "";
        public bool CustomerVisible { get; set; } = true;
        public IFormatProvider FormatProvider { get; set; }
        public string FormatString { get; set; }
        public SaveRecallType SaveRecallType { get; set; } = SaveRecallType.Application;
        public event EventHandler ValueChanged;
        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; EnabledChanged?.Invoke(this, EventArgs.Empty); } }
        }

        object IDataObject.Value { get { return BoxedValue; } set { TrySet(value); } }
        object IDataObject.DefaultValue { get { return BoxedDefault; } set { BoxedDefault = value; } }
        protected abstract object BoxedValue { get; }
        protected abstract object BoxedDefault { get; set; }
        protected abstract bool Store(object value);

        /// <summary>Posts the disabled message of the parameter (or of the member) and refuses.</summary>
        private bool Refuse(string message)
        {
            PlatformMessages.PostDisabled(message);
            return false;
        }

        /// <summary>Setting the value it has changes nothing; otherwise a disabled parameter (or
        /// member) refuses, unless the dependency resolver is the one setting it.</summary>
        public bool TrySet(object value)
        {
            if (!Common.DR.DependencyInfo.Resolving && !Equals(value, BoxedValue))
            {
                string refusal = Refusal(value);
                if (refusal != null) return Refuse(refusal);
            }
            if (Store(value)) OnValueChanged();
            return true;
        }

        protected virtual string Refusal(object value) { return Enabled ? null : DisabledErrorMessage; }

        public void Restore(object value) { if (Store(value)) OnValueChanged(); }
        public void Preset() { Restore(BoxedDefault); }
        protected void OnValueChanged() { ValueChanged?.Invoke(this, EventArgs.Empty); }
        public virtual string Format() { return Convert.ToString(BoxedValue, CultureInfo.InvariantCulture); }
        public override string ToString() { return Format(); }
    }

    public class BooleanParameter : Parameter, IBooleanParameter
    {
        private bool _value;
        public bool DefaultValue { get; set; }
        public string FormattedValue { get; set; }
        public bool WrapAround { get; set; }
        public bool Value { get { return _value; } set { TrySet(value); } }
        protected override object BoxedValue { get { return _value; } }
        protected override object BoxedDefault { get { return DefaultValue; } set { DefaultValue = Convert.ToBoolean(value); } }
        protected override bool Store(object value)
        {
            bool v = Convert.ToBoolean(value);
            if (v == _value) return false;
            _value = v;
            return true;
        }
        public override string Format() { return _value ? "On" : "Off"; }
    }

    public class IntParameter : Parameter, IIntParameter
    {
        private int _value;
        public int DefaultValue { get; set; }
        public int MinValue { get; set; } = int.MinValue;
        public int MaxValue { get; set; } = int.MaxValue;
        public int Value { get { return _value; } set { TrySet(value); } }
        protected override object BoxedValue { get { return _value; } }
        protected override object BoxedDefault { get { return DefaultValue; } set { DefaultValue = Convert.ToInt32(value); } }
        protected override bool Store(object value)
        {
            int v = Math.Max(MinValue, Math.Min(MaxValue, Convert.ToInt32(value)));
            if (v == _value) return false;
            _value = v;
            return true;
        }
    }

    /// <summary>A double-valued parameter with clipping, NaN rule, entry quantizing and knob steps.</summary>
    public class DoubleParameter : Parameter, IDoubleParameter
    {
        private double _value;
        public double DefaultValue { get; set; }
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public bool NanAllowed { get; set; }
        public IAccuracy Accuracy { get; set; }
        public Keysight.Ccl.Api.UI.INumericStepProvider<double> EntryQuantizer { get; set; }
        public Keysight.Ccl.Api.UI.INumericStepProvider<double> StepProvider { get; set; }
        public Keysight.Ccl.Api.UI.INumericStepProvider<double> RpgProvider { get; set; }
        public int RpgTicksPerRevolution { get; set; }
        public double Value { get { return _value; } set { TrySet(value); } }
        public double NumericValue { get { return _value; } set { TrySet(value); } }
        protected virtual string Unit { get { return ""; } }
        protected override object BoxedValue { get { return _value; } }
        protected override object BoxedDefault { get { return DefaultValue; } set { DefaultValue = Convert.ToDouble(value, CultureInfo.InvariantCulture); } }

        protected override bool Store(object value)
        {
            double v = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(v) && !NanAllowed) return false;
            if (!double.IsNaN(v))
            {
                if (EntryQuantizer is LinearSequenceProvider q) v = q.Quantize(v);
                v = Math.Max(MinValue, Math.Min(MaxValue, v));
            }
            if (v.Equals(_value)) return false;
            _value = v;
            return true;
        }

        public override string Format()
        {
            return double.IsNaN(_value) ? "---" : _value.ToString("G6", CultureInfo.InvariantCulture) + " " + Unit;
        }
    }

    public class TimeParameter : DoubleParameter, ITimeParameter { protected override string Unit { get { return "s"; } } }
    public class FrequencyParameter : DoubleParameter, IFrequencyParameter { protected override string Unit { get { return "Hz"; } } }
    public class RelativeAmplitudeParameter : DoubleParameter, IRelativeAmplitudeParameter { protected override string Unit { get { return "dB"; } } }
    public class ImpedanceParameter : DoubleParameter, IImpedanceParameter { protected override string Unit { get { return "Ohm"; } } }

    /// <summary>An amplitude kept in dBm and shown or entered in its Y-axis unit.</summary>
    public class AmplitudeParameter : DoubleParameter, IAmplitudeParameter
    {
        public IAmplitudeUnitParameter AmplitudeUnit { get; set; }
        public IImpedanceParameter Impedance { get; set; }
        public double GetValue(AntennaAmplitudeUnit unit) { return YAxisConversion.ConvertFromDbm(Value, unit, ImpedanceOhms); }
        public void SetValue(AntennaAmplitudeUnit unit, double value) { Value = YAxisConversion.ConvertToDbm(value, unit, ImpedanceOhms); }
        private double ImpedanceOhms { get { return Impedance != null ? Impedance.Value : 50.0; } }
        public override string Format()
        {
            if (AmplitudeUnit == null || double.IsNaN(Value)) return base.Format();
            return GetValue(AmplitudeUnit.Value).ToString("F2", CultureInfo.InvariantCulture) + " " + EnumUtils.GetGuiName(AmplitudeUnit.Value, null);
        }
    }

    /// <summary>An enum-valued parameter; the generic argument gives the enum type.</summary>
    public class EnumParameterBase<T> : Parameter, IEnumParameterBase where T : struct
    {
        private Enum _value;
        private Enum _default;

        public EnumParameterBase(bool membersFromEnum)
        {
            Members = membersFromEnum ? EnumMemberInfoHashtable.FromEnum(typeof(T)) : new EnumMemberInfoHashtable();
            _value = _default = (Enum)(object)default(T);
        }

        public EnumParameterBase(EnumMemberInfoHashtable members, bool unused) : this(false) { Members = members ?? Members; }

        public Type EnumType { get { return typeof(T); } }
        public EnumMemberInfoHashtable Members { get; private set; }
        public EnumMemberInfo GetEnumMemberInfo(Enum value)
        {
            EnumMemberInfo info = Members[value];
            if (info == null)
            {
                info = new EnumMemberInfo(value, EnumUtils.GetGuiName(value, null), EnumUtils.GetScpiName(value, null), Members.Count, true, true);
                Members.Add(info);
            }
            return info;
        }

        protected Enum EnumValue { get { return _value; } set { TrySet(value); } }
        protected Enum EnumDefault { get { return _default; } set { _default = ToEnum(value); } }
        protected override object BoxedValue { get { return _value; } }
        protected override object BoxedDefault { get { return _default; } set { _default = ToEnum(value); } }
        private static Enum ToEnum(object v) { return (Enum)Enum.ToObject(typeof(T), v); }

        protected override string Refusal(object value)
        {
            EnumMemberInfo info = Members[ToEnum(value)];
            return !Enabled ? DisabledErrorMessage : info != null && !info.Enabled ? info.DisabledErrorMessage : null;
        }

        protected override bool Store(object value)
        {
            Enum v = ToEnum(value);
            if (v.Equals(_value)) return false;
            _value = v;
            return true;
        }

        public override string Format()
        {
            EnumMemberInfo info = Members[_value];
            return info != null ? info.GuiName : EnumUtils.GetGuiName(_value, null);
        }
    }

    public class EnumParameter<T> : EnumParameterBase<T>, IEnumParameter where T : struct
    {
        public EnumParameter(bool membersFromEnum) : base(membersFromEnum) { }
        public EnumParameter(bool membersFromEnum, object unused) : base(membersFromEnum) { }
        public EnumParameter(EnumMemberInfoHashtable members, bool unused) : base(members, unused) { }
        public Enum Value { get { return EnumValue; } set { EnumValue = value; } }
        public Enum DefaultValue { get { return EnumDefault; } set { EnumDefault = value; } }
    }

    public class OnOffParameter : EnumParameter<OnOffValue>, IOnOffParameter
    {
        public OnOffParameter() : base(true) { }
        public new OnOffValue Value { get { return (OnOffValue)base.Value; } set { base.Value = value; } }
    }

    public class AmplitudeUnitParameter : EnumParameterBase<AntennaAmplitudeUnit>, IAmplitudeUnitParameter
    {
        public AmplitudeUnitParameter(object unused) : base(true) { }
        public AntennaAmplitudeUnit Value { get { return (AntennaAmplitudeUnit)EnumValue; } set { EnumValue = value; } }
        public AntennaAmplitudeUnit DefaultValue { get { return (AntennaAmplitudeUnit)EnumDefault; } set { EnumDefault = value; } }
    }

    /// <summary>An action with no value; SCPI and keys run its callback.</summary>
    public class ImmediateAction : Parameter
    {
        public Delegate CallbackDelegate { get; set; }
        protected override object BoxedValue { get { return null; } }
        protected override object BoxedDefault { get { return null; } set { } }
        protected override bool Store(object value) { return false; }
        public void Invoke(params object[] args)
        {
            if (Enabled) CallbackDelegate?.DynamicInvoke(args);
            else PlatformMessages.PostDisabled(DisabledErrorMessage);
        }
    }

    /// <summary>Posts parameter messages through the platform's message service.</summary>
    internal static class PlatformMessages
    {
        public static void PostDisabled(string message)
        {
            IMessageService service = InstrumentServiceProvider.GetService<IMessageService>();
            if (service != null && !string.IsNullOrEmpty(message)) service.PostErrorMsg(ScpiStatusNumber.SettingsConflict, message);
        }
    }
}
