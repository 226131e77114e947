// Compile-level stand-in for Microsoft.Web.Administration, the IIS 7+ administration API (Windows only: it
// drives IIS's native configuration system, applicationHost.config). Only the members ALREBEX's Launcher
// names; no code that runs reaches them, and a ServerManager cannot be made here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Started,
        Stopped
    }

    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    public sealed class ServerManager : IDisposable
    {
        public ServerManager()
        {
            throw new PlatformNotSupportedException("IIS is not installed on this system.");
        }

        public SiteCollection Sites { get; private set; }
        public IEnumerable<ApplicationPool> ApplicationPools { get; private set; }
        public Configuration GetApplicationHostConfiguration() { return null; }
        public void CommitChanges() { }
        public void Dispose() { }
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        internal SiteCollection() { }

        public Site this[string name] { get { return null; } }
        public Site Add(string name, string physicalPath, int port) { return null; }
        public void Remove(Site element) { }
        public IEnumerator<Site> GetEnumerator() { yield break; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Site
    {
        internal Site() { }

        public long Id { get; private set; }
        public string Name { get; private set; }
        public ObjectState State { get; private set; }
        public ApplicationDefaults ApplicationDefaults { get; private set; }
        public IEnumerable<Binding> Bindings { get; private set; }
        public ApplicationCollection Applications { get; private set; }
        public ObjectState Start() { return State; }
        public ObjectState Stop() { return State; }
    }

    public sealed class ApplicationDefaults
    {
        internal ApplicationDefaults() { }
        public string ApplicationPoolName { get; private set; }
    }

    public sealed class Binding
    {
        internal Binding() { }
    }

    public sealed class ApplicationCollection
    {
        internal ApplicationCollection() { }
        public void Add(string path, string physicalPath) { }
    }

    public sealed class ApplicationPool
    {
        internal ApplicationPool() { }

        public string Name { get; private set; }
        public ManagedPipelineMode ManagedPipelineMode { get; private set; }
        public string ManagedRuntimeVersion { get; private set; }
        public bool AutoStart { get; private set; }
        public ObjectState State { get; private set; }
    }

    public sealed class Configuration
    {
        internal Configuration() { }
        public ConfigurationSection GetSection(string sectionPath) { return null; }
    }

    public class ConfigurationElement
    {
        internal ConfigurationElement() { }

        public object this[string attributeName] { get { return null; } set { } }
        public ConfigurationElementSchema Schema { get; private set; }
        public IEnumerable<ConfigurationAttribute> Attributes { get; private set; }
        public IEnumerable<ConfigurationElement> ChildElements { get; private set; }
        public ConfigurationElement GetChildElement(string elementName) { return null; }
    }

    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection() { }
    }

    public sealed class ConfigurationElementSchema
    {
        internal ConfigurationElementSchema() { }
        public string Name { get; private set; }
    }

    public sealed class ConfigurationAttribute
    {
        internal ConfigurationAttribute() { }
        public string Name { get; private set; }
    }
}
