// Stand-in for WMI's System.Management (a Windows host service; Mono's copy throws
// NotImplementedException from almost every member). Only the members the programs call are here.
// Rows come from the JSON file named by WMI_DATA: {"Win32_USBHub": [{"DeviceID": "...", ...}], ...}
// (no variable or no file: no rows). A query returns the rows of its FROM class that meet its WHERE
// (=, LIKE with % and _, AND, OR, parentheses). Event watchers start and stop but raise nothing.
// Load it in place of Mono's copy by putting its folder on MONO_PATH; keep it out of program folders.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementBaseObject : Component
    {
        internal readonly Dictionary<string, object> Row;

        internal ManagementBaseObject(Dictionary<string, object> row)
        {
            Row = row;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public PropertyDataCollection Properties => new PropertyDataCollection(this);

        /// <summary>A property the row does not hold reads as null, as an unset WMI property does.</summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            return Row.TryGetValue(propertyName, out value) ? value : null;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> row) : base(row) { }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string m_className;

        public ManagementClass(string path) : base(new Dictionary<string, object>())
        {
            m_className = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Wmi.Rows(m_className));
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
    }

    public class PropertyDataCollection : ICollection
    {
        private readonly ManagementBaseObject m_owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            m_owner = owner;
        }

        public virtual PropertyData this[string propertyName] => new PropertyData(propertyName, m_owner.GetPropertyValue(propertyName));

        public int Count => m_owner.Row.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public void CopyTo(Array array, int index)
        {
            foreach (PropertyData p in this) array.SetValue(p, index++);
        }

        public PropertyDataEnumerator GetEnumerator() => new PropertyDataEnumerator(m_owner.Row.Select(kv => new PropertyData(kv.Key, kv.Value)).ToList());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public class PropertyDataEnumerator : IEnumerator
        {
            private readonly List<PropertyData> m_items;
            private int m_index = -1;

            internal PropertyDataEnumerator(List<PropertyData> items)
            {
                m_items = items;
            }

            public PropertyData Current => m_items[m_index];
            object IEnumerator.Current => Current;
            public bool MoveNext() => ++m_index < m_items.Count;
            public void Reset() => m_index = -1;
        }
    }

    public class ManagementObjectCollection : ICollection, IDisposable
    {
        private readonly List<ManagementBaseObject> m_items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            m_items = items;
        }

        public int Count => m_items.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public void CopyTo(Array array, int index)
        {
            foreach (ManagementBaseObject o in m_items) array.SetValue(o, index++);
        }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(m_items);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementBaseObject> m_items;
            private int m_index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> items)
            {
                m_items = items;
            }

            public ManagementBaseObject Current => m_items[m_index];
            object IEnumerator.Current => Current;
            public bool MoveNext() => ++m_index < m_items.Count;
            public void Reset() => m_index = -1;
            public void Dispose() { }
        }
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public ConnectionOptions Options { get; } = new ConnectionOptions();
    }

    public abstract class ManagementQuery
    {
        protected ManagementQuery(string queryString)
        {
            QueryString = queryString;
        }

        public virtual string QueryString { get; set; }
    }

    public class ObjectQuery : ManagementQuery
    {
        public ObjectQuery(string query) : base(query) { }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryOrClassName) : base(queryOrClassName) { }
    }

    public class EventQuery : ManagementQuery
    {
        public EventQuery(string query) : base(query) { }
    }

    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery() : base(null) { }
        public WqlEventQuery(string queryOrEventClassName) : base(queryOrEventClassName) { }

        public string EventClassName { get; set; }
        public string Condition { get; set; }
        public TimeSpan WithinInterval { get; set; }
    }

    public class ManagementObjectSearcher : Component
    {
        private readonly string m_query;

        public ManagementObjectSearcher(string queryString)
        {
            m_query = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(queryString) { }

        public ManagementObjectSearcher(ObjectQuery query) : this(query.QueryString) { }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(m_query, @"^\s*select\s+.+?\s+from\s+(\w+)(?:\s+where\s+(.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw new ManagementException("Invalid query: " + m_query);
            List<ManagementBaseObject> rows = Wmi.Rows(m.Groups[1].Value);
            if (m.Groups[2].Success)
            {
                WqlCondition where = new WqlCondition(m.Groups[2].Value);
                rows = rows.Where(where.Matches).ToList();
            }
            return new ManagementObjectCollection(rows);
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>No event source exists off Windows: the watcher starts and stops and raises nothing.</summary>
    public class ManagementEventWatcher : Component
    {
        public ManagementEventWatcher() { }

        public ManagementEventWatcher(EventQuery query)
        {
            Query = query;
        }

        public ManagementEventWatcher(ManagementScope scope, EventQuery query) : this(query) { }

        public EventQuery Query { get; set; }

        public event EventArrivedEventHandler EventArrived;

        public void Start() { }

        public void Stop() { }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>A DMTF date, yyyymmddHHMMSS.mmmmmmsUUU (UUU: minutes from UTC), as local time.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime at = DateTime.ParseExact(dmtfDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            at = at.AddTicks(long.Parse(dmtfDate.Substring(15, 6), CultureInfo.InvariantCulture) * 10);
            int offset = int.Parse(dmtfDate.Substring(22), CultureInfo.InvariantCulture);
            if (dmtfDate[21] == '-') offset = -offset;
            return DateTime.SpecifyKind(at.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
        }
    }

    internal static class Wmi
    {
        /// <summary>The rows of one class, read afresh from the WMI_DATA file on every query.</summary>
        public static List<ManagementBaseObject> Rows(string className)
        {
            var rows = new List<ManagementBaseObject>();
            string file = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return rows;
            var all = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
            var classes = new Dictionary<string, object>(all, StringComparer.OrdinalIgnoreCase);
            object list;
            if (!classes.TryGetValue(className, out list) || !(list is IEnumerable))
                return rows;
            foreach (object row in (IEnumerable)list)
            {
                var props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in (Dictionary<string, object>)row)
                    props[kv.Key] = Value(kv.Value);
                rows.Add(new ManagementObject(props));
            }
            return rows;
        }

        /// <summary>JSON arrays of strings become string[], as WMI's string-array properties are.</summary>
        private static object Value(object json)
        {
            ArrayList array = json as ArrayList;
            if (array == null)
                return json;
            return array.Cast<object>().All(v => v is string) ? (object)array.Cast<string>().ToArray() : array.ToArray();
        }
    }

    /// <summary>A WQL WHERE clause: comparisons joined by AND and OR, with parentheses.</summary>
    internal sealed class WqlCondition
    {
        private readonly List<string> m_tokens = new List<string>();
        private int m_pos;
        private ManagementBaseObject m_row;

        public WqlCondition(string text)
        {
            foreach (Match t in Regex.Matches(text, @"\s*('(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|<>|!=|[()=]|[^\s()=<>!]+)"))
                m_tokens.Add(t.Groups[1].Value);
        }

        public bool Matches(ManagementBaseObject row)
        {
            m_row = row;
            m_pos = 0;
            return Or();
        }

        private string Peek => m_pos < m_tokens.Count ? m_tokens[m_pos] : null;

        private bool Or()
        {
            bool result = And();
            while (string.Equals(Peek, "OR", StringComparison.OrdinalIgnoreCase))
            {
                m_pos++;
                result |= And();
            }
            return result;
        }

        private bool And()
        {
            bool result = Term();
            while (string.Equals(Peek, "AND", StringComparison.OrdinalIgnoreCase))
            {
                m_pos++;
                result &= Term();
            }
            return result;
        }

        private bool Term()
        {
            if (Peek == "(")
            {
                m_pos++;
                bool inner = Or();
                m_pos++;
                return inner;
            }
            object value = m_row.GetPropertyValue(m_tokens[m_pos++]);
            string op = m_tokens[m_pos++];
            string literal = Literal(m_tokens[m_pos++]);
            if (value == null)
                return false;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.Equals(op, "LIKE", StringComparison.OrdinalIgnoreCase))
            {
                string pattern = "^" + Regex.Escape(literal).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            bool equal = string.Equals(text, literal, StringComparison.OrdinalIgnoreCase);
            return op == "=" ? equal : !equal;
        }

        /// <summary>A quoted string loses its quotes and backslash escapes; a number stays as written.</summary>
        private static string Literal(string token)
        {
            if (token.Length < 2 || (token[0] != '\'' && token[0] != '"'))
                return token;
            var sb = new StringBuilder();
            for (int i = 1; i < token.Length - 1; i++)
            {
                if (token[i] == '\\' && i + 1 < token.Length - 1)
                    i++;
                sb.Append(token[i]);
            }
            return sb.ToString();
        }
    }
}
