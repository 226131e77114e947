using System;
using System.Diagnostics;
using System.IO;

namespace Utility.Common.Processes
{
    /// <summary>
    /// Finds the parent of a process. On Linux the parent PID is field 4 of /proc/{pid}/stat.
    /// </summary>
    public static class ParentProcessUtilities
    {
        public static int GetParentProcessId(int pid)
        {
            string stat = File.ReadAllText(string.Format("/proc/{0}/stat", pid));
            // The command name (field 2) is in parentheses and may contain spaces
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            return Convert.ToInt32(fields[1]);
        }

        public static Process GetParentProcess(int pid)
        {
            return Process.GetProcessById(GetParentProcessId(pid));
        }
    }
}
