// Stand-in for WMI, which Mono does not implement: answers the two queries the program makes from
// this machine's /proc and /sys. A value the machine doesn't give is null, as in WMI; a class it
// doesn't know gives no objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// An unknown property name gives null here, while WMI throws a ManagementException for a
        /// property the class does not have.
        /// </summary>
        public object this[string propertyName] =>
            _properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _className;

        /// <summary>
        /// The scope argument is ignored and only the class name after FROM is kept, whereas WMI
        /// runs the whole query in the given namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            _className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// Returns a plain array, whereas the real Get returns a ManagementObjectCollection.
        /// </summary>
        public ManagementObject[] Get()
        {
            switch (_className.ToLowerInvariant())
            {
                case "win32_processor":
                    return Processors();
                case "win32_computersystem":
                    var memory = Fields(File.ReadAllLines("/proc/meminfo"));
                    return new[]
                    {
                        new ManagementObject(new Dictionary<string, object>
                        {
                            ["TotalPhysicalMemory"] = memory["MemTotal"]
                                .Select(kb => (object) (ulong.Parse(kb.Split(' ')[0]) * 1024)).FirstOrDefault(),
                        })
                    };
                default:
                    return new ManagementObject[0];
            }
        }

        /// <summary>
        /// One object per physical processor, as WMI gives; MaxClockSpeed in MHz.
        /// </summary>
        private static ManagementObject[] Processors()
        {
            var maxFrequency = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
            var maxMhz = File.Exists(maxFrequency) ? (object) (uint.Parse(File.ReadAllText(maxFrequency).Trim()) / 1000) : null;
            return File.ReadAllText("/proc/cpuinfo").Split(new[] {"\n\n"}, StringSplitOptions.RemoveEmptyEntries)
                .Select(block => Fields(block.Split('\n')))
                .Where(cpu => cpu.Contains("processor"))
                .GroupBy(cpu => cpu["physical id"].FirstOrDefault())
                .Select(socket => socket.First())
                .Select(cpu => new ManagementObject(new Dictionary<string, object>
                {
                    ["Name"] = cpu["model name"].FirstOrDefault(),
                    ["Manufacturer"] = cpu["vendor_id"].FirstOrDefault(),
                    ["MaxClockSpeed"] = maxMhz ?? cpu["cpu MHz"]
                        .Select(mhz => (object) (uint) Math.Round(double.Parse(mhz, CultureInfo.InvariantCulture))).FirstOrDefault(),
                }))
                .ToArray();
        }

        /// <summary>
        /// "key : value" lines.
        /// </summary>
        private static ILookup<string, string> Fields(IEnumerable<string> lines)
        {
            return lines.Select(line => line.Split(new[] {':'}, 2)).Where(kv => kv.Length == 2)
                .ToLookup(kv => kv[0].Trim(), kv => kv[1].Trim());
        }

        public void Dispose()
        {
        }
    }
}
