// Stand-in for System.Management (WMI): the few types WmiHardwareInfo calls. Mono does not implement
// WMI, so each Win32 class queried is answered from what /proc and /sys tell; a property Linux has no
// value for is null, and a name or label the caller needs as text is empty.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored, and so is the scope given to the searcher: every query is answered
        /// from this machine's files, whatever namespace is named.
        /// </summary>
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        /// <summary>
        /// An unknown property gives null here, whereas System.Management throws a
        /// ManagementException.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            return _properties.TryGetValue(propertyName, out value) ? value : null;
        }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher()
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Query = query;
        }

        public ObjectQuery Query { get; set; }

        /// <summary>Runs "select * from Class [where Property is not NULL]".</summary>
        public IEnumerable<ManagementObject> Get()
        {
            // Only the class name and one optional "is not null" condition are read, so any other
            // where clause is ignored and every instance comes back, where WMI would filter them.
            var match = Regex.Match(Query.QueryString, @"from\s+(\w+)(?:\s+where\s+(\w+)\s+is\s+not\s+null)?", RegexOptions.IgnoreCase);
            var notNull = match.Groups[2].Value;
            return Instances(match.Groups[1].Value)
                .Where(p => notNull == "" || p.ContainsKey(notNull) && p[notNull] != null)
                .Select(p => new ManagementObject(p)).ToList();
        }

        private static string Read(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim('\0', ' ', '\n') : null;
        }

        private static IEnumerable<Dictionary<string, object>> Instances(string wmiClass)
        {
            // An unsupported class yields no instances here, whereas WMI reports an invalid class
            // with a ManagementException when the results are enumerated.
            switch (wmiClass)
            {
                case "Win32_ComputerSystem":
                    yield return new Dictionary<string, object>
                    {
                        { "Manufacturer", Read("/sys/class/dmi/id/sys_vendor") ?? "" },
                        { "Model", Read("/sys/class/dmi/id/product_name") ?? Read("/proc/device-tree/model") ?? "" }
                    };
                    break;
                case "Win32_Processor":
                    var models = File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).ToList();
                    if (models.Count == 0)
                        models.Add(":" + Environment.ProcessorCount + " x " + Runtime.InteropServices.RuntimeInformation.OSArchitecture);
                    foreach (var line in models.Distinct())
                        yield return new Dictionary<string, object> { { "Name", line.Substring(line.IndexOf(':') + 1).Trim() } };
                    break;
                // A single instance carries the whole MemTotal in bytes, rather than one instance
                // per memory module as WMI gives.
                case "Win32_PhysicalMemory":
                    var total = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
                    yield return new Dictionary<string, object>
                    {
                        { "Capacity", ulong.Parse(Regex.Match(total, @"\d+").Value) * 1024 },
                        { "BankLabel", "" }
                    };
                    break;
                case "Win32_VideoController":
                    var drm = "/sys/class/drm";
                    foreach (var card in Directory.Exists(drm) ? Directory.GetDirectories(drm, "card?") : new string[0])
                        yield return new Dictionary<string, object> { { "Name", Path.GetFileName(card) }, { "DriverVersion", Read("/proc/sys/kernel/osrelease") } };
                    break;
                case "Win32_SoundDevice":
                    var cards = Read("/proc/asound/cards") ?? "";
                    foreach (Match card in Regex.Matches(cards, @"^\s*\d+ \[[^\]]*\]: (\S+) - (.*)$", RegexOptions.Multiline))
                        yield return new Dictionary<string, object> { { "Manufacturer", card.Groups[1].Value }, { "Name", card.Groups[2].Value.Trim() } };
                    break;
                case "Win32_DiskDrive":
                    foreach (var disk in Directory.GetDirectories("/sys/block").Where(d => !Regex.IsMatch(Path.GetFileName(d), "^(loop|ram|zram)")))
                    {
                        var sectors = Read(disk + "/size");
                        yield return new Dictionary<string, object>
                        {
                            { "Caption", Read(disk + "/device/model") ?? Path.GetFileName(disk) },
                            { "Size", sectors == null ? null : (object)(ulong.Parse(sectors) * 512) }
                        };
                    }
                    break;
                case "Win32_NetworkAdapter":
                    foreach (var adapter in Directory.GetDirectories("/sys/class/net"))
                    {
                        var name = Path.GetFileName(adapter);
                        var alias = Read(adapter + "/device/modalias");
                        yield return new Dictionary<string, object>
                        {
                            { "Name", name },
                            { "MACAddress", Read(adapter + "/address")?.ToUpperInvariant() },
                            { "PNPDeviceID", alias ?? @"ROOT\NET\" + name }
                        };
                    }
                    break;
                case "Win32_OperatingSystem":
                    var release = Read("/etc/os-release") ?? "";
                    yield return new Dictionary<string, object>
                    {
                        { "Caption", Regex.Match(release, "^PRETTY_NAME=\"?([^\"\n]*)", RegexOptions.Multiline).Groups[1].Value },
                        { "CSDVersion", null },
                        { "Version", Read("/proc/sys/kernel/osrelease") ?? "" }
                    };
                    break;
            }
        }
    }
}
