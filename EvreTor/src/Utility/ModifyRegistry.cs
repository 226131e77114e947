using System;
using Microsoft.Win32;

namespace Utility.ModifyRegistry
{
    /// <summary>
    /// Reads and writes values under HKEY_LOCAL_MACHINE\SubKey.
    /// </summary>
    public class ModifyRegistry
    {
        private string subKey = "SOFTWARE\\ELSATRA\\ELSATRA Server";

        public string SubKey
        {
            get { return subKey; }
            set { subKey = value; }
        }

        /// <summary>
        /// Returns the value as text, or null when the key or the value is missing.
        /// </summary>
        public string Read(string KeyName)
        {
            using (RegistryKey sk = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (sk == null)
                    return null;

                object value = sk.GetValue(KeyName);
                return (value == null) ? null : value.ToString();
            }
        }

        public bool Write(string KeyName, object Value)
        {
            using (RegistryKey sk = Registry.LocalMachine.CreateSubKey(subKey))
            {
                sk.SetValue(KeyName, Value);
            }
            return true;
        }
    }
}
