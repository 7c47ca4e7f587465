/*
 * Stores the program's string settings in the current user's registry, under a key named after the
 * entry assembly; each index read or write opens that key afresh and closes it at once.
 */
using System.Reflection;
using Microsoft.Win32;

namespace spControls.Functions
{
    public static class spRegistry
    {
        /// <summary>
        /// The program's string values under HKEY_CURRENT_USER\Software\&lt;program name&gt;.
        /// </summary>
        public static readonly ValueCollection Resources = new ValueCollection();

        public class ValueCollection
        {
            private static string KeyPath
            {
                get { return @"Software\" + Assembly.GetEntryAssembly().GetName().Name; }
            }

            /// <summary>
            /// A missing value reads as "".
            /// </summary>
            public string this[string name]
            {
                get
                {
                    // A missing key, a missing value and a value that is not a string all read as
                    // "".
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                        return (key == null ? null : key.GetValue(name) as string) ?? "";
                }
                set
                {
                    // CreateSubKey opens the key for writing, creating it on the first save.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                        key.SetValue(name, value);
                }
            }
        }
    }
}
