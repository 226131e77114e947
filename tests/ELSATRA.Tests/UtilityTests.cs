extern alias utility;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Common = utility::Utility.Common;
using Log = utility::Utility.Logging.Log;
using SystemSettings = utility::Utility.SystemSettings.SystemSettings;

namespace ELSATRA.Tests
{
    /// <summary>The Utility library's public calls.</summary>
    public class UtilityTests
    {
        [Fact]
        public void Base36AndRandomIDs()
        {
            Assert.Equal("B", Common.ConvertToBase36("47"));
            Assert.Equal("7", Common.ConvertToBase36("7"));
            Assert.Null(Common.ConvertToBase36("x"));
            Assert.Equal(35, Common.ConvertFromBase36('Z'));
            Assert.Equal(7, Common.ConvertFromBase36('7'));
            Assert.Matches("^[0-9A-Z]{8}$", Common.RandomAlphaNumeric(8));
        }

        [Fact]
        public void JulianDate()
        {
            Assert.Equal(2451545.0, utility::Utility.DateTools.Common.ConvertDateToJulian(new DateTime(2000, 1, 1, 12, 0, 0)));
            Assert.Equal(2299160.75, utility::Utility.DateTools.Common.ConvertDateToJulian(new DateTime(1582, 10, 15, 6, 0, 0)));
        }

        [Fact]
        public void LogFileWritten()
        {
            string dir = Path.Combine(Path.GetTempPath(), "utility-log-" + Guid.NewGuid().ToString("N"), "Logs");
            Log log = new Log { EnableLog = true, Path = dir, Filename = "Test" };
            log.Initialize();
            log.Write("hello log");
            string text = File.ReadAllText(Path.Combine(dir, "Test.txt"));
            Assert.StartsWith("God is.", text);
            Assert.Contains(": hello log", text);
            Directory.Delete(Path.GetDirectoryName(dir), true);
        }

        /// <summary>The identity and the boot date, also where dates are written day first.</summary>
        [Fact]
        public void MachineIdentity()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                SystemSettings settings = new SystemSettings();
                settings.Initialize();
                Assert.EndsWith("::" + Environment.ProcessorCount, settings.SystemHWID);
                Assert.Equal(4, Regex.Split(settings.SystemHWID, "::").Length);
                Assert.Equal(7, Regex.Split(settings.SystemSWID, "::").Length);
                Assert.StartsWith(settings.OSName + "::", settings.SystemSWID);
                DateTime boot = DateTime.Parse(settings.OSLastBoot, CultureInfo.InvariantCulture);
                Assert.InRange(boot, DateTime.Now.AddMilliseconds(-Environment.TickCount).AddMinutes(-5), DateTime.Now);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void InventoryReports()
        {
            SystemSettings settings = new SystemSettings();
            Assert.StartsWith("Operating System: ", settings.GetOSInfo());
            Assert.StartsWith("Processors: ", settings.GetProcessorInfo());
            Assert.Contains("Drive letter: ", settings.GetDiskInfo());
            Assert.Matches(@": \d+\r\n", settings.GetMemoryInfo());
            Assert.StartsWith("Product: ", settings.GetBIOSInfo());
            Assert.StartsWith("SystemProductName: ", settings.GetProductInfo());

            // This process's record: name, then kernel plus user time in seconds, then its ID.
            Process me = Process.GetCurrentProcess();
            Match record = Regex.Match(settings.GetProcessInfo(), @"(?m)^([^\r\n]+)\r\n([^\r\n]+)\r\n" + me.Id + "\r\n");
            Assert.True(record.Success);
            Assert.InRange(float.Parse(record.Groups[2].Value), 0f, (float)me.TotalProcessorTime.TotalSeconds + 1f);
        }

        /// <summary>A software entry marked &lt;date&gt; gives that WMI datetime property as a date.</summary>
        [Fact]
        public void SoftwareInstallDate()
        {
            SystemSettings settings = new SystemSettings { SWTypes = new[] { "Name", "<date>InstallDate2" } };
            Assert.Matches(@"^[^\r\n]+\r\n\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\r\n\r\n", settings.GetSoftwareInfo());
        }

        [Fact]
        public void VirtualDirectoryCreatedAndDeleted()
        {
            const string root = "IIS://localhost/W3SVC/1/Root";
            string folder = Path.GetTempPath();
            Assert.Equal("", Common.CreateVDir(root, "ELSATRA", folder));
            Assert.Equal("", Common.DeleteVDir(root, "ELSATRA", folder));
            Assert.NotEqual("", Common.DeleteVDir(root, "ELSATRA", folder));
            Assert.NotEqual("", Common.CreateVDir(root, "ELSATRA", Path.Combine(folder, Guid.NewGuid().ToString("N"))));
        }
    }
}
