/*
 * Stand-in for WMI (System.Management) on machines without Windows, where Mono's own copy throws
 * NotImplementedException. It holds only the members that 001_DradaVio calls and answers the WMI
 * classes that 001 queries from this machine: /sys/class/dmi/id, /proc/meminfo, /sys/class/drm and
 * the network interfaces. What the machine does not expose gives no instance or a null value.
 * A query is "select <properties> from <class> [where <a> = <value> and <b> is [not] null ...]";
 * every property of a matching instance is returned.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!values.TryGetValue(propertyName, out var value))
                {
                    throw new ManagementException("Not found");
                }
                return new PropertyData { Value = value };
            }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName].Value;

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(IEnumerable<Dictionary<string, object>> instances)
        {
            objects = instances.Select(v => (ManagementBaseObject)new ManagementObject(v)).ToList();
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        readonly string className;

        /// <summary>
        /// The path is used as the class name exactly as given, so a namespace-qualified path such
        /// as root\cimv2:Win32_Processor throws Invalid class here, unlike System.Management, which
        /// accepts a full path.
        /// </summary>
        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection(Machine.Instances(className));

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only select, from and a where clause of = or is [not] null terms joined by and are
        /// parsed, and any other form throws Invalid query. WQL also takes or, like and the other
        /// comparison operators. The select list is not applied, whereas real WMI throws when code
        /// reads a property that was left out of the list.
        /// </summary>
        static readonly Regex Query = new Regex(@"^\s*select\s+.+?\s+from\s+(\w+)(?:\s+where\s+(.+))?$", RegexOptions.IgnoreCase);
        static readonly Regex Term = new Regex(@"^\s*(\w+)\s*(?:=\s*'?([^']*?)'?|is\s+(not\s+)?null)\s*$", RegexOptions.IgnoreCase);
        readonly string queryString;

        /// <summary>
        /// The scope is ignored and every query is answered from this machine, unlike
        /// System.Management, which connects to the namespace and machine that the scope names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectSearcher(SelectQuery query) : this(null, query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            var query = Query.Match(queryString);
            if (!query.Success)
            {
                throw new ManagementException("Invalid query");
            }
            var instances = Machine.Instances(query.Groups[1].Value);
            if (query.Groups[2].Success)
            {
                foreach (var text in Regex.Split(query.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    var term = Term.Match(text);
                    if (!term.Success)
                    {
                        throw new ManagementException("Invalid query");
                    }
                    var name = term.Groups[1].Value;
                    instances = instances.Where(v => v.TryGetValue(name, out var value) && (term.Groups[2].Success
                        ? string.Equals(Convert.ToString(value), term.Groups[2].Value, StringComparison.OrdinalIgnoreCase)
                        : (value == null) != term.Groups[3].Success)).ToList();
                }
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The instances of each answered WMI class, read from this machine, with the boxed types that
    /// WMI gives: string, ulong (bytes), uint (pixels), bool and string[].
    /// </summary>
    static class Machine
    {
        internal static List<Dictionary<string, object>> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_computersystem":
                    var memTotal = File.ReadLines("/proc/meminfo").First(v => v.StartsWith("MemTotal:"));
                    return One(("Manufacturer", Dmi("sys_vendor")), ("Model", Dmi("product_name")),
                        ("TotalPhysicalMemory", ulong.Parse(Regex.Match(memTotal, @"\d+").Value) * 1024UL));
                case "win32_operatingsystem":
                    return One(("Version", Environment.OSVersion.Version.ToString()),
                        ("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"));
                case "win32_computersystemproduct":
                    return One(("UUID", Dmi("product_uuid")));
                case "win32_processor":
                    // Linux does not expose the CPUID words that make up ProcessorId.
                    return One(("ProcessorId", null));
                case "win32_desktopmonitor":
                    return Monitors();
                case "win32_networkadapterconfiguration":
                    return NetworkInterface.GetAllNetworkInterfaces().Select(Adapter).ToList();
                default:
                    throw new ManagementException("Invalid class");
            }
        }

        static List<Dictionary<string, object>> One(params (string Name, object Value)[] properties)
        {
            return new List<Dictionary<string, object>> { properties.ToDictionary(v => v.Name, v => v.Value, StringComparer.OrdinalIgnoreCase) };
        }

        static string Dmi(string name)
        {
            var path = "/sys/class/dmi/id/" + name;
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// One instance per connected display, sized by its first (preferred) mode, e.g. "1920x1080".
        /// </summary>
        static List<Dictionary<string, object>> Monitors()
        {
            var monitors = new List<Dictionary<string, object>>();
            if (!Directory.Exists("/sys/class/drm"))
            {
                return monitors;
            }
            foreach (var connector in Directory.GetDirectories("/sys/class/drm"))
            {
                var status = Path.Combine(connector, "status");
                var modes = Path.Combine(connector, "modes");
                var mode = File.Exists(status) && File.ReadAllText(status).Trim() == "connected" && File.Exists(modes)
                    ? Regex.Match(File.ReadAllText(modes), @"^(\d+)x(\d+)") : Match.Empty;
                if (mode.Success)
                {
                    monitors.AddRange(One(("ScreenWidth", uint.Parse(mode.Groups[1].Value)), ("ScreenHeight", uint.Parse(mode.Groups[2].Value))));
                }
            }
            return monitors;
        }

        static Dictionary<string, object> Adapter(NetworkInterface adapter)
        {
            var mac = adapter.GetPhysicalAddress().GetAddressBytes();
            var addresses = adapter.GetIPProperties().UnicastAddresses.Select(v => v.Address)
                .OrderBy(v => v.AddressFamily).Select(v => v.ToString()).ToArray();
            return One(("MACAddress", mac.Length == 0 ? null : BitConverter.ToString(mac).Replace("-", ":")),
                ("IPEnabled", addresses.Length > 0),
                ("IPAddress", addresses.Length == 0 ? null : addresses))[0];
        }
    }
}
