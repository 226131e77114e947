// Stand-in for the IIS metabase behind System.EnterpriseServices.Internal.IISVirtualRoot (IIS is not here, and Mono's class throws NotImplementedException): virtual directories are kept in this process's own table.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.EnterpriseServices.Internal
{
    public class IISVirtualRoot
    {
        static readonly Dictionary<string, string> metabase = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Create(string RootWeb, string inPhysicalDirectory, string VirtualDirectory, out string Error)
        {
            Error = "";
            if (String.IsNullOrEmpty(VirtualDirectory) || !Directory.Exists(inPhysicalDirectory))
                Error = String.Format("Cannot create virtual directory '{0}': physical path '{1}' not found", VirtualDirectory, inPhysicalDirectory);
            else
                lock (metabase)
                    metabase[Key(RootWeb, VirtualDirectory)] = inPhysicalDirectory;
        }

        public void Delete(string RootWeb, string PhysicalPath, string VirtualDirectory, out string Error)
        {
            Error = "";
            lock (metabase)
                if (!metabase.Remove(Key(RootWeb, VirtualDirectory)))
                    Error = String.Format("Virtual directory '{0}' not found under '{1}'", VirtualDirectory, RootWeb);
        }

        static string Key(string RootWeb, string VirtualDirectory)
        {
            return (RootWeb ?? "").TrimEnd('/') + "/" + VirtualDirectory;
        }
    }
}
