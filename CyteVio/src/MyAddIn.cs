using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.MediaCenter.Hosting;

namespace CyteVio
{
    /// <summary>
    /// Entry class that Media Center loads ("CyteVio.MyAddIn, CyteVio"): it calls Initialize, then
    /// Launch, which runs the client for the add-in's whole lifetime.
    /// </summary>
    public class MyAddIn : IAddInModule, IAddInEntryPoint
    {
        public static Dictionary<string, object> _entryPointInfo;
        public static IntPtr _wmcAppPtr = IntPtr.Zero;
        public static IntPtr _ehProcessPtr = IntPtr.Zero;

        public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
        {
            _entryPointInfo = entryPointInfo;

            // Application copies both handles when it is first used, so they are taken here, before
            // Launch. They stay zero when no Media Center shell (ehshell) runs.
            foreach (Process ehProcess in Process.GetProcessesByName("ehshell"))
            {
                _wmcAppPtr = ehProcess.MainWindowHandle;
                _ehProcessPtr = ehProcess.Handle;
            }
        }

        public void Uninitialize()
        {
        }

        public void Launch(AddInHost host)
        {
            new Application(host).Start();
        }
    }
}
