// Stand-in for the host platform's SCPI command tree and its executor (Keysight.Ccl.Api.UI.Scpi):
// nodes with long/short names, optional [..] nodes and numeric suffixes; commands and queries that
// read their arguments into data elements and call their actions; one line in, one answer out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Keysight.Ccl.Api.UI.Scpi
{
    public abstract class UIAction
    {
        protected UIAction(Delegate action, IScpiSetting[] settings)
        {
            Action = action;
            Settings = settings ?? new IScpiSetting[0];
        }
        public Delegate Action { get; }
        public IScpiSetting[] Settings { get; }

        /// <summary>Calls the action with the settings' values, converted to its parameter types.</summary>
        protected object Invoke()
        {
            var types = Action.Method.GetParameters().Select(p => p.ParameterType).ToArray();
            var args = new object[types.Length];
            for (int i = 0; i < types.Length; i++) args[i] = Convert(Settings[i].Value, types[i]);
            try { return Action.DynamicInvoke(args); }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class CommandUIAction : UIAction
    {
        public CommandUIAction(Delegate action) : base(action, null) { }
        public CommandUIAction(Delegate action, object guard, params IScpiSetting[] settings) : base(action, settings) { }
        public virtual void Execute() { Invoke(); }
    }

    /// <summary>Hands the action a fresh completion event through the overlapped data element.</summary>
    public class OverlappedOperationUIAction : CommandUIAction
    {
        public OverlappedOperationUIAction(Delegate action, object guard, IScpiSetting[] settings) : base(action, guard, settings) { }
        public override void Execute()
        {
            OverlappedOperationEventDataElement.Instance.Value = new OverlappedOperationEvent();
            Invoke();
        }
    }

    public class QueryUIAction : UIAction
    {
        public QueryUIAction(Delegate action, IScpiSetting response, params IScpiSetting[] settings) : base(action, settings) { Response = response; }
        public IScpiSetting Response { get; }
        public void Execute() { Response.Value = Invoke(); }
    }

    public class ScpiCommand
    {
        public ScpiCommand(ScpiParameter[] parameters, CommandUIAction action)
        {
            Parameters = parameters ?? new ScpiParameter[0];
            Action = action;
        }
        public ScpiParameter[] Parameters { get; }
        public CommandUIAction Action { get; }

        public virtual void Execute(ScpiArguments args)
        {
            foreach (ScpiParameter p in Parameters) p.ParseOrDefault(args);
            if (args.HasMore) throw new ScpiException(-108, "Parameter not allowed");
            Action?.Execute();
        }
    }

    public class ScpiQuery
    {
        public ScpiQuery(ScpiParameter[] parameters, QueryUIAction action, params ScpiParameter[] responses)
        {
            Parameters = parameters ?? new ScpiParameter[0];
            Action = action;
            Responses = responses ?? new ScpiParameter[0];
        }
        public ScpiParameter[] Parameters { get; }
        public QueryUIAction Action { get; }
        public ScpiParameter[] Responses { get; }

        public virtual string Execute(ScpiArguments args)
        {
            foreach (ScpiParameter p in Parameters) p.ParseOrDefault(args);
            if (args.HasMore) throw new ScpiException(-108, "Parameter not allowed");
            Action.Execute();
            return string.Join(",", Responses.Select(r => r.Format()));
        }
    }

    public class ScpiNode
    {
        private readonly List<ScpiNode> _children = new List<ScpiNode>();

        public ScpiNode(string name, ScpiCommand command = null, ScpiQuery query = null)
        {
            string n = name.Trim();
            Optional = n.StartsWith("[") && n.EndsWith("]");
            n = n.Trim('[', ']', ':');
            Name = n;
            Command = command;
            Query = query;
        }

        public string Name { get; }
        public bool Optional { get; }
        public ScpiCommand Command { get; set; }
        public ScpiQuery Query { get; set; }
        public NumericSuffixDataElement NumericSuffix { get; set; }
        public ScpiNode Parent { get; private set; }
        public IEnumerable<ScpiNode> Children { get { return _children; } }

        public bool IsNamed(string name)
        {
            return ScpiParameter.Matches(Name, name.Trim('[', ']', ':'));
        }

        public ScpiNode FindChild(string name) { return _children.FirstOrDefault(c => c.IsNamed(name)); }

        public ScpiNode AddChild(string name) { return AddChild(name, null, null); }

        /// <summary>Adds the node, or gives an existing one of that name the new command and query.</summary>
        public ScpiNode AddChild(string name, ScpiCommand command, ScpiQuery query)
        {
            ScpiNode node = CreatePath(ScpiPath.Split(name));
            if (command != null) node.Command = command;
            if (query != null) node.Query = query;
            return node;
        }

        public ScpiNode AddChild(ScpiNode node)
        {
            ScpiNode existing = FindChild(node.Name);
            if (existing == null)
            {
                node.Parent = this;
                _children.Add(node);
                return node;
            }
            existing.Command = node.Command ?? existing.Command;
            existing.Query = node.Query ?? existing.Query;
            existing.NumericSuffix = existing.NumericSuffix ?? node.NumericSuffix;
            foreach (ScpiNode child in node._children.ToList()) existing.AddChild(child);
            return existing;
        }

        public ScpiNode CreateOrUpdateNode(string path, ScpiCommand command, ScpiQuery query)
        {
            ScpiNode node = CreatePath(ScpiPath.Split(path));
            node.Command = command;
            node.Query = query;
            return node;
        }

        /// <summary>Removes the node wherever it stands below this one.</summary>
        public void DeleteGrandchild(ScpiNode node)
        {
            if (_children.Remove(node)) { node.Parent = null; return; }
            foreach (ScpiNode child in _children) child.DeleteGrandchild(node);
        }

        public ScpiNode DeepCopy()
        {
            var copy = new ScpiNode(Optional ? "[" + Name + "]" : Name, Command, Query) { NumericSuffix = NumericSuffix };
            foreach (ScpiNode child in _children) copy.AddChild(child.DeepCopy());
            return copy;
        }

        internal ScpiNode CreatePath(IList<ScpiPath.Segment> segments)
        {
            ScpiNode node = this;
            foreach (ScpiPath.Segment s in segments)
            {
                ScpiNode child = node.FindChild(s.Name) ?? node.AddChild(new ScpiNode(s.Optional ? "[" + s.Name + "]" : s.Name));
                // "<>" takes the range that the node's numbered paths give it.
                if (s.SuffixMax.HasValue)
                {
                    int max = s.SuffixMax.Value;
                    if (child.NumericSuffix == null) child.NumericSuffix = new NumericSuffixDataElement(Math.Max(1, max));
                    else if (max != 999) child.NumericSuffix.Max = child.NumericSuffix.Max == 999 ? max : Math.Max(child.NumericSuffix.Max, max);
                }
                node = child;
            }
            return node;
        }
    }

    /// <summary>Splits ":CALCulate:LLINe&lt;6&gt;[:DATA]" into its named segments; "&lt;n&gt;" gives
    /// the suffix range, "&lt;&gt;" a suffix that is accepted but not used.</summary>
    public static class ScpiPath
    {
        public class Segment
        {
            public string Name;
            public bool Optional;
            public int? SuffixMax;
        }

        public static List<Segment> Split(string path)
        {
            var result = new List<Segment>();
            int i = 0;
            while (i < path.Length)
            {
                char c = path[i];
                if (c == ':' || c == ' ') { i++; continue; }
                bool optional = c == '[';
                int start = optional ? i + 1 : i;
                int end = optional ? path.IndexOf(']', start) : path.IndexOfAny(new[] { ':', '[' }, start);
                if (end < 0) end = path.Length;
                string part = path.Substring(start, end - start).Trim(':');
                i = optional ? end + 1 : end;
                var segment = new Segment { Optional = optional };
                int lt = part.IndexOf('<');
                if (lt >= 0)
                {
                    string range = part.Substring(lt + 1, part.IndexOf('>') - lt - 1);
                    segment.SuffixMax = range.Length == 0 ? 999 : int.Parse(range, CultureInfo.InvariantCulture);
                    part = part.Substring(0, lt);
                }
                if (part.Length == 0) continue;
                segment.Name = part;
                result.Add(segment);
            }
            return result;
        }
    }

    public class ScpiTree
    {
        public ScpiTree() { Root = new ScpiNode("ROOT"); }
        public ScpiNode Root { get; }

        public ScpiNode FindNode(string path)
        {
            ScpiNode node = Root;
            foreach (ScpiPath.Segment s in ScpiPath.Split(path))
            {
                node = node.FindChild(s.Name);
                if (node == null) return null;
            }
            return node;
        }

        public ScpiNode AddNodeToRoot(string path, ScpiCommand command, ScpiQuery query)
        {
            return Root.AddChild(path, command, query);
        }

        public ScpiNode CreateOrUpdateNode(string path, ScpiCommand command, ScpiQuery query)
        {
            return Root.CreateOrUpdateNode(path, command, query);
        }

        /// <summary>Runs one command line. A query's answer is returned; a command returns null.</summary>
        public string Execute(string line)
        {
            // The whole line is taken as one message unit. Unlike the SCPI standard, a ';' between
            // commands is not split off, so in "FREQ 1;SPAN 2" the text "1;SPAN 2" reaches the
            // command as a single argument.
            string text = line.Trim();
            int space = text.IndexOfAny(new[] { ' ', '\t' });
            string header = space < 0 ? text : text.Substring(0, space);
            string rest = space < 0 ? "" : text.Substring(space + 1);
            bool isQuery = header.EndsWith("?");
            header = header.TrimEnd('?');
            string[] tokens = header.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            var suffixes = new List<KeyValuePair<NumericSuffixDataElement, int>>();
            ScpiNode node = Resolve(Root, tokens, 0, isQuery, suffixes);
            if (node == null) throw new ScpiException(-113, "Undefined header");
            foreach (var s in suffixes) s.Key.Value = s.Value;
            var args = new ScpiArguments(SplitArguments(rest));
            if (isQuery) return node.Query.Execute(args);
            node.Command.Execute(args);
            return null;
        }

        private static ScpiNode Resolve(ScpiNode node, string[] tokens, int index, bool isQuery, List<KeyValuePair<NumericSuffixDataElement, int>> suffixes)
        {
            if (index == tokens.Length && (isQuery ? node.Query != null : node.Command != null)) return node;
            foreach (ScpiNode child in node.Children)
            {
                int mark = suffixes.Count;
                if (index < tokens.Length && TryMatch(child, tokens[index], suffixes))
                {
                    ScpiNode found = Resolve(child, tokens, index + 1, isQuery, suffixes);
                    if (found != null) return found;
                    suffixes.RemoveRange(mark, suffixes.Count - mark);
                }
                if (child.Optional)
                {
                    if (child.NumericSuffix != null) suffixes.Add(new KeyValuePair<NumericSuffixDataElement, int>(child.NumericSuffix, 1));
                    ScpiNode found = Resolve(child, tokens, index, isQuery, suffixes);
                    if (found != null) return found;
                    suffixes.RemoveRange(mark, suffixes.Count - mark);
                }
            }
            return null;
        }

        private static bool TryMatch(ScpiNode node, string token, List<KeyValuePair<NumericSuffixDataElement, int>> suffixes)
        {
            int end = token.Length;
            while (end > 0 && char.IsDigit(token[end - 1])) end--;
            string name = token.Substring(0, end);
            if (end < token.Length && node.NumericSuffix != null && node.IsNamed(name))
            {
                int suffix = int.Parse(token.Substring(end), CultureInfo.InvariantCulture);
                if (suffix < 1 || suffix > node.NumericSuffix.Max) throw new ScpiException(-114, "Header suffix out of range");
                suffixes.Add(new KeyValuePair<NumericSuffixDataElement, int>(node.NumericSuffix, suffix));
                return true;
            }
            if (!node.IsNamed(token)) return false;
            if (node.NumericSuffix != null) suffixes.Add(new KeyValuePair<NumericSuffixDataElement, int>(node.NumericSuffix, 1));
            return true;
        }

        /// <summary>Splits at commas outside quotes; a block (#...) is one token.</summary>
        private static IEnumerable<string> SplitArguments(string rest)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (char c in rest)
            {
                if (quote != '\0') { current.Append(c); if (c == quote) quote = '\0'; continue; }
                if (c == '"' || c == '\'') { quote = c; current.Append(c); continue; }
                if (c == ',') { tokens.Add(current.ToString().Trim()); current.Clear(); continue; }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0 || tokens.Count > 0) tokens.Add(current.ToString().Trim());
            return tokens;
        }
    }
}
