using System;
using System.IO;
using Utility.Logging;
using Utility.SystemSettings;

namespace UtilityExample
{
    /// <summary>
    /// Prints this machine's identity and one inventory report, and writes a log file.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            SystemSettings settings = new SystemSettings();
            settings.Initialize();
            Console.WriteLine("HWID: " + settings.SystemHWID);
            Console.WriteLine("SWID: " + settings.SystemSWID);
            Console.Write(settings.GetOSInfo());

            Log log = new Log();
            log.Path = args.Length > 0 ? args[0] : Path.GetTempPath();
            log.Filename = "UtilityExample";
            log.Initialize();
            log.Write("Machine ID " + Utility.Common.RandomAlphaNumeric(8));
            Console.WriteLine("Log written: " + Path.Combine(log.Path, log.Filename + ".txt"));
        }
    }
}
