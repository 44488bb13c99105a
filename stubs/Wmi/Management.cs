// Stand-in for System.Management (WMI) of the .NET Framework, which Mono does not implement. It declares the
// types and members the code calls and runs their WQL queries (SELECT ... FROM ... WHERE, ASSOCIATORS OF) against
// the classes in Classes.cs, which are answered from this machine's data.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery() { }
        public ObjectQuery(string query) { QueryString = query; }
        public virtual string QueryString { get; set; }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _scope;

        public ManagementObjectSearcher(string queryString) : this(null, queryString) { }
        public ManagementObjectSearcher(ObjectQuery query) : this(null, query) { }
        public ManagementObjectSearcher(string scope, string queryString) : this(scope, new ObjectQuery(queryString)) { }

        public ManagementObjectSearcher(string scope, ObjectQuery query)
        {
            _scope = scope;
            Query = query;
        }

        public ObjectQuery Query { get; set; }
        public ManagementObjectCollection Get() => new ManagementObjectCollection(Wql.Run(_scope, Query?.QueryString));
        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _items;
        internal ManagementObjectCollection(List<ManagementObject> items) { _items = items; }
        public int Count => _items.Count;
        public IEnumerator<ManagementBaseObject> GetEnumerator() => _items.Cast<ManagementBaseObject>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal ManagementBaseObject(string className, string[] names, object[] values)
        {
            ClassName = className;
            Properties = new PropertyDataCollection(names.Select((n, i) => new PropertyData(n, values[i])).ToList());
        }

        internal string ClassName { get; }

        /// <summary>The block device behind a disk, partition or logical disk (for ASSOCIATORS OF).</summary>
        internal string Device { get; set; }

        public PropertyDataCollection Properties { get; }
        public object this[string propertyName] => GetPropertyValue(propertyName);
        public object GetPropertyValue(string propertyName) => Properties[propertyName].Value;
        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, string[] names, object[] values) : base(className, names, values) { }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _items;
        internal PropertyDataCollection(List<PropertyData> items) { _items = items; }
        public int Count => _items.Count;

        public PropertyData this[string propertyName] =>
            _items.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase)) ??
            throw new ManagementException("Not found ");

        public IEnumerator<PropertyData> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Parses and runs the WQL subset the code uses.</summary>
    internal static class Wql
    {
        private static readonly Regex Token =
            new Regex(@"\s*('(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|<>|!=|[={},.*]|-?\d+(?:\.\d+)?|\w+)\s*");

        internal static List<ManagementObject> Run(string scope, string query)
        {
            var ns = Namespace(scope);
            var tokens = Token.Matches(query ?? "").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            if (string.Concat(Token.Matches(query ?? "").Cast<Match>().Select(m => m.Value)) != query) throw Invalid();
            var pos = 0;
            string Next() => pos < tokens.Count ? tokens[pos++] : throw Invalid();
            bool Accept(string word) =>
                pos < tokens.Count && tokens[pos].Equals(word, StringComparison.OrdinalIgnoreCase) && ++pos > 0;

            if (Accept("SELECT"))
            {
                // SELECT * | a, b FROM class [WHERE a = 'x' AND b <> 2]: the code reads all properties anyway
                var selected = new List<string>();
                do selected.Add(Next()); while (Accept(","));
                if (!Accept("FROM")) throw Invalid();
                var wmiClass = Classes.Find(ns, Next()) ?? throw new ManagementException("Invalid class ");
                var conditions = new List<Func<ManagementObject, bool>>();
                if (Accept("WHERE"))
                    do
                    {
                        var (name, op, literal) = (Next(), Next(), Literal(Next()));
                        selected.Add(name);
                        if (op != "=" && op != "<>" && op != "!=") throw Invalid();
                        conditions.Add(o => Equal(o[name], literal) == (op == "="));
                    } while (Accept("AND"));

                // Every returned instance keeps all of its class's properties. WMI returns only
                // the selected ones, so reading a property left out of the SELECT list throws
                // there but succeeds in this stub.
                if (pos != tokens.Count || selected.Any(p => p != "*" && !wmiClass.Has(p))) throw Invalid();
                return wmiClass.Instances().Where(o => conditions.All(c => c(o))).ToList();
            }

            if (Accept("ASSOCIATORS") && Accept("OF") && Accept("{"))
            {
                // {Class.Key='value'} [WHERE AssocClass = x ResultClass = y]; code passes \\.\PHYSICALDRIVE1 unescaped
                var source = Classes.Find(ns, Next()) ?? throw Invalid();
                if (!Accept(".")) throw Invalid();
                var key = Next();
                if (!Accept("=") || !source.Has(key)) throw Invalid();
                var raw = Next();
                if (!Accept("}")) throw Invalid();
                var filter = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (Accept("WHERE"))
                    while (pos < tokens.Count)
                        filter[Next()] = Accept("=") ? Next() : throw Invalid();
                var origin = source.Instances().FirstOrDefault(o =>
                    Equal(o[key], Literal(raw)) || Equal(o[key], raw.Trim('\'', '"'))) ?? throw new ManagementException("Not found ");
                filter.TryGetValue("AssocClass", out var assoc);
                filter.TryGetValue("ResultClass", out var result);
                return Classes.Associators(ns, origin, assoc, result).ToList();
            }

            throw Invalid();
        }

        private static ManagementException Invalid() => new ManagementException("Invalid query ");

        private static string Namespace(string scope)
        {
            // "root\CIMV2", "\\.\root\CIMV2" or "\\<this machine>\root\SecurityCenter2"
            var path = (scope ?? @"root\cimv2").Replace('/', '\\');
            if (path.StartsWith(@"\\"))
            {
                var host = path.Substring(2).Split('\\')[0];
                if (host != "." && !host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) &&
                    !host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                    throw new Runtime.InteropServices.COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
                path = path.Substring(3 + host.Length);
            }

            return path.ToLowerInvariant();
        }

        private static object Literal(string token)
        {
            if (token.StartsWith("'") || token.StartsWith("\""))
                return Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
            if (bool.TryParse(token, out var b)) return b;
            if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            return decimal.TryParse(token, NumberStyles.Number, CultureInfo.InvariantCulture, out var number)
                ? number
                : throw Invalid();
        }

        private static bool Equal(object value, object literal)
        {
            if (value == null || literal == null) return value == literal;
            if (literal is decimal d)
                return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number,
                    CultureInfo.InvariantCulture, out var n) && n == d;
            return literal is bool b ? value is bool v && v == b
                : string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), (string)literal, StringComparison.OrdinalIgnoreCase);
        }
    }
}
