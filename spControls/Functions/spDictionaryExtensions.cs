using System.Collections.Generic;

namespace spControls.Functions
{
    public static class spDictionaryExtensions
    {
        /// <summary>
        /// Adds every pair of source; a null source adds nothing. With replace, an existing key
        /// takes the new value; without it, an existing key throws as Add does.
        /// </summary>
        public static void AddRange(this Dictionary<string, string> dictionary, Dictionary<string, string> source, bool replace = false)
        {
            if (source == null)
                return;
            foreach (KeyValuePair<string, string> pair in source)
            {
                if (replace)
                    dictionary[pair.Key] = pair.Value;
                else
                    dictionary.Add(pair.Key, pair.Value);
            }
        }
    }
}
