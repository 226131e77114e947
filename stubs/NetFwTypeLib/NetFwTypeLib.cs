// Compile-level stand-in for NetFwTypeLib, the COM interop of the Windows Firewall (HNetCfg.FwMgr,
// HNetCfg.FWOpenPort, HNetCfg.FwAuthorizedApplication). Only the members ALREBEX's Launcher names;
// no code that runs reaches them, and COM activation of those ProgIDs does not exist off Windows.
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_ANY
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_ANY
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
        INetFwOpenPorts GloballyOpenPorts { get; }
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    public interface INetFwOpenPorts : IEnumerable
    {
        void Add(INetFwOpenPort Port);
    }

    public interface INetFwOpenPort
    {
        string Name { get; set; }
        int Port { get; set; }
        bool Enabled { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
    }

    public interface INetFwAuthorizedApplications : IEnumerable
    {
        void Add(INetFwAuthorizedApplication app);
    }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
        bool Enabled { get; set; }
    }
}
