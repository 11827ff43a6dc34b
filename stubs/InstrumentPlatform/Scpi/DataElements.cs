// Stand-in for the host platform's SCPI data types (Keysight.Ccl.Api.UI.Scpi): the data elements
// that carry a command's values to its handler and a query's answer back, and the number accuracy.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Keysight.Ccl.Api.UI
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ScpiNameAttribute : Attribute
    {
        public ScpiNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class GuiNameAttribute : Attribute
    {
        public GuiNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public interface INumericStepProvider { }

    public interface INumericStepProvider<T> : INumericStepProvider
    {
        T GetNextValue(T current, int ticks);
    }

    public interface IAccuracy
    {
        string Format(double value);
    }

    /// <summary>Fixed(n): n decimals; Relative(n) and Complex(n): n significant digits.</summary>
    public static class AccuracyFactory
    {
        private class Accuracy : IAccuracy
        {
            private readonly int _digits;
            private readonly bool _fixed;
            public Accuracy(int digits, bool isFixed) { _digits = digits; _fixed = isFixed; }
            public string Format(double value)
            {
                if (double.IsNaN(value)) return "NaN";
                if (double.IsInfinity(value)) return value > 0 ? "9.9E+37" : "-9.9E+37";
                // A value whose 53 bits hold fewer than n decimals is taken as it is: rounding it
                // could only move it off its own value.
                int decimals = Math.Min(_digits, 15);
                bool coarse = Math.Abs(value) * Math.Pow(10, decimals) >= 9007199254740992;
                double rounded = _fixed ? (coarse ? value : Math.Round(value, decimals)) : double.Parse(value.ToString("E" + Math.Max(0, _digits - 1), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                return rounded.ToString("R", CultureInfo.InvariantCulture);
            }
        }
        public static IAccuracy Fixed(int decimals) { return new Accuracy(decimals, true); }
        public static IAccuracy Relative(int digits) { return new Accuracy(digits, false); }
        public static IAccuracy Complex(int digits) { return new Accuracy(digits, false); }
    }
}

namespace Keysight.Ccl.Api.UI.Scpi
{
    /// <summary>A value a SCPI action reads (an argument) or writes (an answer).</summary>
    public interface IScpiSetting
    {
        object Value { get; set; }
    }

    public abstract class DataElement : IScpiSetting
    {
        protected DataElement(object initial) { Value = Default = initial; }
        public object Default { get; }
        public virtual object Value { get; set; }
    }

    public class EnumDataElement : DataElement
    {
        public EnumDataElement(Enum initial) : base(initial) { EnumType = initial.GetType(); }
        public Type EnumType { get; }
    }

    public class BooleanDataElement : DataElement { public BooleanDataElement(bool initial) : base(initial) { } }
    public class IntDataElement : DataElement { public IntDataElement(int initial) : base(initial) { } }
    public class StringDataElement : DataElement { public StringDataElement(string initial) : base(initial) { } }

    public class DoubleDataElement : DataElement
    {
        public DoubleDataElement(double initial, IAccuracy accuracy, double min = double.MinValue, double max = double.MaxValue) : base(initial)
        {
            Accuracy = accuracy; Min = min; Max = max;
        }
        public IAccuracy Accuracy { get; }
        public double Min { get; }
        public double Max { get; }
    }

    public class FrequencyDataElement : DoubleDataElement
    {
        public FrequencyDataElement(double initial, IAccuracy accuracy, double min, double max) : base(initial, accuracy, min, max) { }
    }

    public class ListDataElement : DataElement
    {
        public ListDataElement(ListValue initial) : base(initial) { }
        public ListDataElement(double[] initial) : base(new ListValue(initial)) { }
    }

    /// <summary>The numeric suffix of a node: 1 to Max, 1 when the command gives none.</summary>
    public class NumericSuffixDataElement : DataElement
    {
        public NumericSuffixDataElement(int max) : base(1) { Max = max; }
        public int Max { get; set; }
    }

    /// <summary>Hands an overlapped command its completion event.</summary>
    public class OverlappedOperationEventDataElement : DataElement
    {
        public static readonly OverlappedOperationEventDataElement Instance = new OverlappedOperationEventDataElement();
        private OverlappedOperationEventDataElement() : base(null) { }
    }

    /// <summary>Set by an overlapped command once the operation it started is under way.</summary>
    public class OverlappedOperationEvent
    {
        private readonly ManualResetEvent _event = new ManualResetEvent(false);
        public void Set() { _event.Set(); }
    }

    /// <summary>A list of numbers (or characters) carried by list parameters.</summary>
    public class ListValue
    {
        public ListValue(double[] values) { Values = values ?? new double[0]; }
        public ListValue(float[] values) : this(values.Select(v => (double)v).ToArray()) { }
        public ListValue(char[] chars) { Values = new double[0]; Text = new string(chars); }
        public double[] Values { get; }
        /// <summary>Set when the list holds characters rather than numbers.</summary>
        public string Text { get; }
    }

    public class SAListValue : ListValue
    {
        public SAListValue(double[] values) : base(values) { }
        public SAListValue(float[] values) : base(values) { }
    }

    public class SAListValue<T> : SAListValue
    {
        public SAListValue(T[] values) : base(values.Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToArray()) { }
    }

    public enum QueryParameterValue
    {
        [ScpiName("IMMediate")] Immediate,
        [ScpiName("MINimum")] Min,
        [ScpiName("MAXimum")] Max,
        [ScpiName("DEFault")] Default,
    }

    public enum ListResponseFormat { AsciiFormat, Ascii = AsciiFormat, BlockFormat }
}
