// Stand-in for WMI (System.Management), compiled into Grunt.exe off Windows only (see README):
// Mono's System.Management throws NotImplementedException. Answers the two queries Grunt makes
// from Linux: Win32_BIOS SerialNumber and Win32_OperatingSystem LastBootUpTime.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;
        public ManagementObject(Dictionary<string, object> properties) { _properties = properties; }
        public object this[string name] => _properties[name];
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;
        public ManagementObjectSearcher(string query) { _query = query; }

        public List<ManagementObject> Get()
        {
            string wmiClass = _query.Substring(_query.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim();
            var result = new List<ManagementObject>();
            if (wmiClass.Equals("Win32_BIOS", StringComparison.OrdinalIgnoreCase))
                result.Add(new ManagementObject(new Dictionary<string, object> { ["SerialNumber"] = SerialNumber() }));
            else if (wmiClass.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
                result.Add(new ManagementObject(new Dictionary<string, object> { ["LastBootUpTime"] = LastBootUpTime() }));
            return result;
        }

        private static string SerialNumber()
        {
            foreach (var path in new[] { "/sys/class/dmi/id/product_serial", "/etc/machine-id" })
            {
                try
                {
                    string serial = File.ReadAllText(path).Trim();
                    if (serial.Length > 0) return serial;
                }
                catch (Exception) { }
            }
            return string.Empty;
        }

        private static string LastBootUpTime()
        {
            string btime = File.ReadAllLines("/proc/stat").First(l => l.StartsWith("btime ")).Substring(6);
            var boot = DateTimeOffset.FromUnixTimeSeconds(long.Parse(btime, CultureInfo.InvariantCulture));
            return boot.UtcDateTime.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000";
        }

        public void Dispose() { }
    }

    public static class ManagementDateTimeConverter
    {
        // DMTF datetime: yyyyMMddHHmmss.ffffff followed by the UTC offset in minutes (+UUU / -UUU)
        public static DateTime ToDateTime(string dmtfDate)
        {
            var local = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offsetMinutes = int.Parse(dmtfDate.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return new DateTimeOffset(local, TimeSpan.FromMinutes(offsetMinutes)).LocalDateTime;
        }
    }
}
