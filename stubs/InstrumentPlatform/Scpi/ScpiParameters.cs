// Stand-in for the host platform's SCPI parameter parsers and answer formatters
// (Keysight.Ccl.Api.UI.Scpi): enums by their ScpiName, booleans, numbers with MIN/MAX/DEF and unit
// suffixes, quoted strings, and number lists as ASCII or definite-length blocks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Agilent.SA.Utils;

namespace Keysight.Ccl.Api.UI.Scpi
{
    /// <summary>Thrown when an argument cannot be read; the executor posts it as a SCPI error.</summary>
    public class ScpiException : Exception
    {
        public ScpiException(int number, string message) : base(message) { Number = number; }
        public int Number { get; }
    }

    /// <summary>The arguments of one command line, read in order.</summary>
    public class ScpiArguments
    {
        private readonly List<string> _tokens;
        private int _next;
        public ScpiArguments(IEnumerable<string> tokens) { _tokens = tokens.ToList(); }
        public bool HasMore { get { return _next < _tokens.Count; } }
        public string Next()
        {
            if (!HasMore) throw new ScpiException(-109, "Missing parameter");
            return _tokens[_next++];
        }
        public List<string> Rest() { var rest = _tokens.Skip(_next).ToList(); _next = _tokens.Count; return rest; }
    }

    public abstract class ScpiParameter
    {
        protected ScpiParameter(DataElement element) { DataElement = element; }
        public DataElement DataElement { get; protected set; }
        public bool IsOptional { get; set; }
        public abstract void Parse(ScpiArguments args);
        public abstract string Format();

        internal void ParseOrDefault(ScpiArguments args)
        {
            if (!args.HasMore && IsOptional) DataElement.Value = DataElement.Default;
            else Parse(args);
        }

        /// <summary>SCPI long/short matching: "POSitive" takes POS or POSITIVE in any case.</summary>
        public static bool Matches(string scpiName, string token)
        {
            string name = scpiName.Replace("[", "").Replace("]", "");
            return string.Equals(token, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(token, ShortForm(name), StringComparison.OrdinalIgnoreCase);
        }

        public static string ShortForm(string scpiName)
        {
            int i = 0;
            while (i < scpiName.Length && !char.IsLower(scpiName[i])) i++;
            return i == 0 ? scpiName : scpiName.Substring(0, i);
        }

        private static readonly Dictionary<string, double> Units = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "HZ", 1 }, { "KHZ", 1e3 }, { "MHZ", 1e6 }, { "GHZ", 1e9 },
            { "S", 1 }, { "MS", 1e-3 }, { "US", 1e-6 }, { "NS", 1e-9 },
            { "DB", 1 }, { "DBM", 1 }, { "DBUV", 1 }, { "V", 1 }, { "MV", 1e-3 }, { "OHM", 1 },
        };

        public static double ParseNumber(string token)
        {
            string t = token.Trim();
            int end = t.Length;
            while (end > 0 && char.IsLetter(t[end - 1])) end--;
            string number = t.Substring(0, end), unit = t.Substring(end);
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new ScpiException(-104, "Data type error");
            if (unit.Length > 0)
            {
                if (!Units.TryGetValue(unit, out double scale)) throw new ScpiException(-131, "Invalid suffix");
                value *= scale;
            }
            return value;
        }

        public static string FormatNumber(double value, IAccuracy accuracy)
        {
            return (accuracy ?? AccuracyFactory.Relative(10)).Format(value);
        }
    }

    public class EnumParameter : ScpiParameter
    {
        public EnumParameter(EnumDataElement element) : base(element) { }
        public override void Parse(ScpiArguments args)
        {
            Type type = ((EnumDataElement)DataElement).EnumType;
            DataElement.Value = EnumUtils.ParseScpi(type, args.Next()) ?? throw new ScpiException(-224, "Illegal parameter value");
        }
        public override string Format() { return ScpiParameter.ShortForm(EnumUtils.GetScpiName((Enum)DataElement.Value, null)); }
    }

    public class BoolParameter : ScpiParameter
    {
        public BoolParameter(BooleanDataElement element) : base(element) { }
        public override void Parse(ScpiArguments args) { DataElement.Value = ParseBool(args.Next()); }
        public override string Format() { return Convert.ToBoolean(DataElement.Value) ? "1" : "0"; }

        public static bool ParseBool(string token)
        {
            // Only ON, OFF, 1 and 0 are taken here. The SCPI standard also reads any other number
            // as a boolean, rounded, with nonzero meaning ON, so "2" or "0.7" fail with -224 in
            // this stub.
            switch (token.Trim().ToUpperInvariant())
            {
                case "ON": case "1": return true;
                case "OFF": case "0": return false;
                default: throw new ScpiException(-224, "Illegal parameter value");
            }
        }
    }

    /// <summary>A number; with DefaultEnabled it also takes MIN, MAX and DEF.</summary>
    public class DecimalNumericParameter : ScpiParameter
    {
        public DecimalNumericParameter(DataElement element) : base(element) { }
        public bool DefaultEnabled { get; set; }

        public override void Parse(ScpiArguments args) { DataElement.Value = ParseValue(args.Next()); }

        internal object ParseValue(string token)
        {
            var d = DataElement as DoubleDataElement;
            double value;
            if (d != null && ScpiParameter.Matches("MINimum", token)) value = d.Min;
            else if (d != null && ScpiParameter.Matches("MAXimum", token)) value = d.Max;
            else if (ScpiParameter.Matches("DEFault", token)) value = Convert.ToDouble(DataElement.Default, CultureInfo.InvariantCulture);
            else value = ParseNumber(token);
            if (d != null) value = Math.Max(d.Min, Math.Min(d.Max, value));
            if (DataElement.Value is int || DataElement.Default is int) return (int)Math.Round(value);
            return value;
        }

        public override string Format()
        {
            object v = DataElement.Value;
            if (v is int i) return i.ToString(CultureInfo.InvariantCulture);
            return FormatNumber(Convert.ToDouble(v, CultureInfo.InvariantCulture), (DataElement as DoubleDataElement)?.Accuracy);
        }
    }

    public class DecimalNumericParameter<T> : DecimalNumericParameter
    {
        public DecimalNumericParameter(DataElement element) : base(element) { }
    }

    public class ScpiNumericParameter : DecimalNumericParameter
    {
        public ScpiNumericParameter(DoubleDataElement element) : base(element) { }
    }

    public class StringParameter : ScpiParameter
    {
        public StringParameter(StringDataElement element, int maxLength) : base(element) { MaxLength = maxLength; }
        public int MaxLength { get; }
        public override void Parse(ScpiArguments args)
        {
            string token = args.Next().Trim();
            if (token.Length < 2 || (token[0] != '"' && token[0] != '\'') || token[token.Length - 1] != token[0])
                throw new ScpiException(-151, "Invalid string data");
            // The outer quotes are only stripped. A doubled quote inside, which SCPI reads as one
            // quote character, stays doubled in the text, and Format writes the text back without
            // doubling its quotes.
            string text = token.Substring(1, token.Length - 2);
            if (text.Length > MaxLength) throw new ScpiException(-150, "String data error");
            DataElement.Value = text;
        }
        public override string Format() { return "\"" + DataElement.Value + "\""; }
    }

    /// <summary>A list of numbers: comma-separated ASCII, or a definite-length block whose bytes
    /// are written in hex after the header (#, digit count, byte count).</summary>
    public class ListParameter : ScpiParameter
    {
        public ListParameter(ListDataElement element) : base(element) { }
        public ListParameter(ListDataElement element, ScpiParameter elementParameter) : base(element)
        {
            InputParameter = OutputParameter = elementParameter;
        }

        public bool EnableAsciiListInput { get; set; } = true;
        public bool EnableBlockInput { get; set; }
        public bool DoLittleEndian { get; set; }
        public ListResponseFormat OutputFormat { get; set; } = ListResponseFormat.AsciiFormat;
        public Type BlockElementType { get; set; } = typeof(byte);
        public ScpiParameter InputParameter { get; set; }
        public ScpiParameter OutputParameter { get; set; }

        public override void Parse(ScpiArguments args)
        {
            List<string> rest = args.Rest();
            if (rest.Count == 1 && rest[0].StartsWith("#"))
            {
                if (!EnableBlockInput) throw new ScpiException(-168, "Block data not allowed");
                DataElement.Value = new ListValue(ParseBlock(rest[0]));
                return;
            }
            if (!EnableAsciiListInput) throw new ScpiException(-104, "Data type error");
            DataElement.Value = new ListValue(rest.Select(ParseNumber).ToArray());
        }

        public override string Format()
        {
            var list = DataElement.Value as ListValue;
            if (list == null) return "";
            if (list.Text != null) return list.Text;
            if (OutputFormat == ListResponseFormat.BlockFormat && BlockElementType != typeof(byte)) return FormatBlock(list.Values);
            IAccuracy accuracy = ((OutputParameter ?? InputParameter)?.DataElement as DoubleDataElement)?.Accuracy;
            return string.Join(",", list.Values.Select(v => FormatNumber(v, accuracy)));
        }

        private int ElementSize { get { return BlockElementType == typeof(double) ? 8 : 4; } }

        private string FormatBlock(double[] values)
        {
            var bytes = new List<byte>();
            foreach (double v in values)
            {
                byte[] b = BlockElementType == typeof(double) ? BitConverter.GetBytes(v)
                    : BlockElementType == typeof(int) ? BitConverter.GetBytes((int)Math.Round(v)) : BitConverter.GetBytes((float)v);
                if (BitConverter.IsLittleEndian != DoLittleEndian) Array.Reverse(b);
                bytes.AddRange(b);
            }
            string count = bytes.Count.ToString(CultureInfo.InvariantCulture);
            // IEEE 488.2 definite-length blocks carry raw bytes after the header, but here each
            // byte is two hex digits. For example, two floats give "#18" followed by 16 hex
            // characters, because the header counts bytes, not characters.
            return "#" + count.Length + count + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private double[] ParseBlock(string token)
        {
            int digits = token[1] - '0';
            int count = int.Parse(token.Substring(2, digits), CultureInfo.InvariantCulture);
            string hex = token.Substring(2 + digits);
            if (digits < 1 || hex.Length != count * 2 || count % ElementSize != 0) throw new ScpiException(-161, "Invalid block data");
            var values = new List<double>();
            for (int i = 0; i < count; i += ElementSize)
            {
                byte[] b = Enumerable.Range(i, ElementSize).Select(k => Convert.ToByte(hex.Substring(k * 2, 2), 16)).ToArray();
                if (BitConverter.IsLittleEndian != DoLittleEndian) Array.Reverse(b);
                values.Add(BlockElementType == typeof(double) ? BitConverter.ToDouble(b, 0)
                    : BlockElementType == typeof(int) ? BitConverter.ToInt32(b, 0) : BitConverter.ToSingle(b, 0));
            }
            return values.ToArray();
        }
    }
}
