// Stand-in for the Windows Media Center shell: does what Media Center does with a registered add-in,
// Initialize then Launch on its entry class, on a PC console (Capabilities "Console" = true).
// Usage: mono MediaCenterHost.exe <add-in assembly> <entry class>, e.g. CyteVio.dll CyteVio.MyAddIn
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;

namespace MediaCenterHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: MediaCenterHost.exe <add-in assembly> <entry class>");
                return 1;
            }
            Assembly addInAssembly = Assembly.LoadFrom(args[0]);
            object addIn = Activator.CreateInstance(addInAssembly.GetType(args[1], true));

            Dictionary<string, object> appInfo = new Dictionary<string, object>();
            appInfo.Add("title", addInAssembly.GetName().Name);
            Dictionary<string, object> entryPointInfo = new Dictionary<string, object>();
            entryPointInfo.Add("addin", string.Format("{0}, {1}", args[1], addInAssembly.GetName().Name));
            entryPointInfo.Add("context", "");

            MediaCenterEnvironment environment = new MediaCenterEnvironment();
            environment.Capabilities.Add("Console", true);

            Console.WriteLine("Media Center host: Initialize {0}", args[1]);
            ((IAddInModule)addIn).Initialize(appInfo, entryPointInfo);
            Console.WriteLine("Media Center host: Launch {0}", args[1]);
            ((IAddInEntryPoint)addIn).Launch(new AddInHost(environment));
            ((IAddInModule)addIn).Uninitialize();
            return 0;
        }
    }
}
