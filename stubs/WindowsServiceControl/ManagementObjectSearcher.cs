// Stand-in for System.Management (WMI; Mono throws NotImplementedException on Linux), written for
// IXREMEX from its callers: "select * from Win32_Processor" answers one object per processor model
// of this machine, its "Name" read from /proc/cpuinfo (or lscpu).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly IDictionary<string, object> _properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            // An unknown property gives null in this stub, unlike System.Management, which throws
            // a ManagementException.
            get { return _properties.TryGetValue(propertyName, out var value) ? value : null; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Processors whose /proc/cpuinfo names no model (ARM) are named by lscpu.
        /// </summary>
        private static string LscpuModelName()
        {
            var lscpu = Diagnostics.Process.Start(new Diagnostics.ProcessStartInfo("lscpu") { UseShellExecute = false, RedirectStandardOutput = true });
            var line = lscpu.StandardOutput.ReadToEnd().Split('\n').FirstOrDefault(x => x.StartsWith("Model name:"));
            lscpu.WaitForExit();
            return line == null ? "unknown" : line.Substring(line.IndexOf(':') + 1);
        }

        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Any query that does not name Win32_Processor throws here, and only a Name property
            // is filled. WMI answers other classes and all of their properties.
            if (_query.IndexOf("Win32_Processor", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new NotSupportedException(_query);
            }
            var names = File.ReadLines("/proc/cpuinfo")
                .Where(line => line.StartsWith("model name"))
                .Select(line => line.Substring(line.IndexOf(':') + 1))
                .Distinct()
                .DefaultIfEmpty(LscpuModelName());
            return new ManagementObjectCollection(names
                .Select(name => new ManagementObject(new Dictionary<string, object> { { "Name", name } }))
                .ToList());
        }

        public void Dispose()
        {
        }
    }
}
