// Stand-in for WMI (System.Management), which Mono does not implement: only the searcher, the objects and the classes Utility.SystemSettings reads. Answers from this machine's own facts (operating system, boot time, processors, memory, disks, processes, installed Debian packages, /sys/class/dmi where present) and with empty values or no instances elsewhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>Throws for a property the class does not have, as WMI does.</summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!properties.TryGetValue(propertyName, out value))
                throw new ArgumentException("Not found: " + propertyName);
            return value;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public static class ManagementDateTimeConverter
    {
        public static string ToDmtfDateTime(DateTime date)
        {
            return ManagementObjectSearcher.CimDate(date);
        }
    }

    public class ManagementObjectSearcher
    {
        readonly string className;

        /// <summary>Takes WQL of the form "SELECT * FROM Class [WHERE ...]"; the condition is not applied.</summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            Match m = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            className = m.Success ? m.Groups[1].Value : "";
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> list = new List<ManagementObject>();
            switch (className.ToUpperInvariant())
            {
                case "WIN32_OPERATINGSYSTEM":
                    list.Add(Instance(
                        "Caption", OsRelease("PRETTY_NAME") ?? Environment.OSVersion.ToString(),
                        "ServicePackMajorVersion", (ushort)0,
                        "OSLanguage", (uint)CultureInfo.InstalledUICulture.LCID,
                        "Locale", CultureInfo.CurrentCulture.LCID.ToString("x4"),
                        "SerialNumber", "",
                        "Version", (ReadFile("/proc/sys/kernel/osrelease") ?? Environment.OSVersion.Version.ToString()).Trim(),
                        "InstallDate", File.Exists("/etc/machine-id") ? CimDate(File.GetLastWriteTime("/etc/machine-id")) : "",
                        "LastBootUpTime", CimDate(BootTime())));
                    break;
                case "WIN32_BIOS":
                    list.Add(Instance("Manufacturer", Dmi("bios_vendor"), "SMBIOSBIOSVersion", Dmi("bios_version"), "SerialNumber", Dmi("product_serial")));
                    break;
                case "WIN32_BASEBOARD":
                    list.Add(Instance("Manufacturer", Dmi("board_vendor")));
                    break;
                case "MS_SYSTEMINFORMATION":
                    list.Add(Instance("SystemProductName", Dmi("product_name"), "SystemVersion", Dmi("product_version"),
                        "SystemManufacturer", Dmi("sys_vendor"), "SystemFamily", Dmi("product_family"),
                        "BaseBoardProduct", Dmi("board_name"), "BaseBoardVersion", Dmi("board_version"),
                        "BaseBoardManufacturer", Dmi("board_vendor"), "BIOSVersion", Dmi("bios_version"),
                        "BIOSReleaseDate", Dmi("bios_date"), "BIOSVendor", Dmi("bios_vendor")));
                    break;
                case "WIN32_COMPUTERSYSTEM":
                    list.Add(Instance("NumberOfProcessors", (uint)Packages().Count));
                    break;
                case "WIN32_PROCESSOR":
                    foreach (string cpu in Packages().Values)
                    {
                        string khz = ReadFile(Path.Combine(cpu, "cpufreq", "cpuinfo_max_freq"));
                        list.Add(Instance("MaxClockSpeed", khz == null ? "" : (object)(uint)(long.Parse(khz.Trim()) / 1000)));
                    }
                    break;
                case "WIN32_PHYSICALMEMORY":
                    Match mem = Regex.Match(ReadFile("/proc/meminfo") ?? "", @"MemTotal:\s+(\d+) kB");
                    if (mem.Success)
                        list.Add(Instance("BankLabel", "", "Capacity", (ulong)long.Parse(mem.Groups[1].Value) * 1024));
                    break;
                case "WIN32_LOGICALDISK":
                    foreach (DriveInfo d in DriveInfo.GetDrives())
                    {
                        bool ready = d.IsReady;
                        list.Add(Instance("DriveType", (uint)DriveTypeCode(d.DriveType), "Name", d.Name,
                            "Size", ready ? (object)(ulong)d.TotalSize : null, "FreeSpace", ready ? (object)(ulong)d.TotalFreeSpace : null));
                    }
                    break;
                case "WIN32_PROCESS":
                    foreach (Process p in Process.GetProcesses())
                    {
                        try
                        {
                            list.Add(Instance("Name", p.ProcessName, "ProcessID", (uint)p.Id,
                                "KernelModeTime", (ulong)p.PrivilegedProcessorTime.Ticks, "UserModeTime", (ulong)p.UserProcessorTime.Ticks,
                                "WorkingSetSize", (ulong)p.WorkingSet64, "PageFileUsage", (uint)(p.PagedMemorySize64 / 1024),
                                "PageFaults", "", "ExecutablePath", ExecutablePath(p)));
                        }
                        catch (Exception)
                        {
                            // The process ended while it was read.
                        }
                    }
                    break;
                case "WIN32_PRODUCT":
                    // One product for each Debian package, installed when its file list was written.
                    if (Directory.Exists("/var/lib/dpkg/info"))
                        foreach (string file in Directory.GetFiles("/var/lib/dpkg/info", "*.list"))
                            list.Add(Instance("Name", Path.GetFileNameWithoutExtension(file), "Version", "",
                                "InstallDate", File.GetLastWriteTime(file).ToString("yyyyMMdd", CultureInfo.InvariantCulture), "InstallDate2", CimDate(File.GetLastWriteTime(file))));
                    break;
                // Win32_NTLogEvent, Win32_PnPEntity, Win32_PnPSignedDriver,
                // Win32_PhysicalMemoryArray, BatteryCycleCount: nothing here answers them.
            }
            return new ManagementObjectCollection(list);
        }

        static ManagementObject Instance(params object[] nameValues)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            for (int i = 0; i < nameValues.Length; i += 2)
                properties[(string)nameValues[i]] = nameValues[i + 1];
            return new ManagementObject(properties);
        }

        static string ReadFile(string path)
        {
            try { return File.ReadAllText(path); }
            catch (Exception) { return null; }
        }

        static string Dmi(string name)
        {
            return (ReadFile(Path.Combine("/sys/class/dmi/id", name)) ?? "").Trim();
        }

        static string OsRelease(string key)
        {
            Match m = Regex.Match(ReadFile("/etc/os-release") ?? "", "^" + key + "=\"?([^\"\\n]*)\"?", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : null;
        }

        static DateTime BootTime()
        {
            string uptime = ReadFile("/proc/uptime");
            if (uptime == null)
                return DateTime.Now.AddMilliseconds(-Environment.TickCount);
            return DateTime.Now.AddSeconds(-double.Parse(uptime.Split(' ')[0], CultureInfo.InvariantCulture));
        }

        /// <summary>CIM_DATETIME: yyyymmddHHMMSS.mmmmmm followed by the UTC offset in minutes.</summary>
        internal static string CimDate(DateTime local)
        {
            int offset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(local).TotalMinutes;
            return local.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
        }

        /// <summary>One cpu folder per physical package, keyed by package id.</summary>
        static SortedDictionary<string, string> Packages()
        {
            SortedDictionary<string, string> packages = new SortedDictionary<string, string>();
            string root = "/sys/devices/system/cpu";
            if (Directory.Exists(root))
                foreach (string cpu in Directory.GetDirectories(root, "cpu*").Where(d => Regex.IsMatch(Path.GetFileName(d), @"^cpu\d+$")))
                {
                    string id = ReadFile(Path.Combine(cpu, "topology", "physical_package_id"));
                    if (id != null && !packages.ContainsKey(id.Trim()))
                        packages.Add(id.Trim(), cpu);
                }
            return packages;
        }

        static int DriveTypeCode(DriveType type)
        {
            switch (type)
            {
                case DriveType.NoRootDirectory: return 1;
                case DriveType.Removable: return 2;
                case DriveType.Fixed: return 3;
                case DriveType.Network: return 4;
                case DriveType.CDRom: return 5;
                case DriveType.Ram: return 6;
                default: return 0;
            }
        }

        static string ExecutablePath(Process p)
        {
            try { return p.MainModule.FileName; }
            catch (Exception) { return ""; }
        }
    }
}
