using Microsoft.Win32;

namespace SyreLix
{
    /// <summary>
    /// Reads and writes values of one key under HKEY_LOCAL_MACHINE.
    /// </summary>
    public class ModifyRegistry
    {
        public string SubKey { get; set; }

        /// <summary>
        /// The names of the key's sub keys, or null when the key is missing.
        /// </summary>
        public string[] SubKeyNames()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey))
            {
                return key?.GetSubKeyNames();
            }
        }

        /// <summary>
        /// The value as text, or null when the key or the value is missing.
        /// </summary>
        public string Read(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        public void Write(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
