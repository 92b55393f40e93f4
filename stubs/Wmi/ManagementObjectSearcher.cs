// Stand-in for WMI (System.Management), a Windows service that is not here: it answers the
// Win32_Processor query from Linux's processor list.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Answers "select * from Win32_Processor" with one object per physical processor of
    /// /proc/cpuinfo, or of the file in cpuinfo form that WMI_CPUINFO names; other queries find
    /// nothing.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var processors = new List<ManagementObject>();
            if (query.IndexOf("Win32_Processor", StringComparison.OrdinalIgnoreCase) < 0)
                return new ManagementObjectCollection(processors);

            // Each blank-line separated block is one logical processor; its "physical id" says
            // which physical processor it belongs to.
            var names = new Dictionary<string, string>();
            string path = Environment.GetEnvironmentVariable("WMI_CPUINFO") ?? "/proc/cpuinfo";
            var blocks = File.ReadAllText(path).Replace("\r", "").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var block in blocks)
            {
                var fields = block.Split('\n').Select(line => line.Split(new[] { ':' }, 2))
                    .Where(pair => pair.Length == 2)
                    .GroupBy(pair => pair[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
                if (fields.Count == 0) continue;
                string id, name;
                fields.TryGetValue("physical id", out id);
                fields.TryGetValue("model name", out name);
                if (!names.ContainsKey(id ?? "")) names[id ?? ""] = name ?? string.Empty;
            }
            foreach (var name in names.Values)
                processors.Add(new ManagementObject(new Dictionary<string, object> { { "Name", name } }));
            return new ManagementObjectCollection(processors);
        }

        /// <summary>
        /// Holds no WMI handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
