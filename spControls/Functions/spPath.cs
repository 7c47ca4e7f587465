using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace spControls.Functions
{
    /// <summary>
    /// Helpers for lists of file paths.
    /// </summary>
    public static class spPath
    {
        /// <summary>
        /// The path without its extension, e.g. "C:\photos\IMG_1" for "C:\photos\IMG_1.jpg".
        /// </summary>
        public static string GetFilePathWithoutExtention(string file)
        {
            return Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file));
        }

        /// <summary>
        /// The paths that exist: as files only, or as files or folders.
        /// </summary>
        public static string[] CheckExists(string[] paths, bool onlyFiles)
        {
            return paths.Where(path => File.Exists(path) || (!onlyFiles && Directory.Exists(path))).ToArray();
        }

        /// <summary>
        /// Each path replaced by its new one where changes holds it; a path with no change is kept,
        /// or dropped when onlyChanged is true.
        /// </summary>
        public static string[] Update(string[] paths, Dictionary<string, string> changes, bool onlyChanged)
        {
            return paths.Where(path => !onlyChanged || changes.ContainsKey(path))
                .Select(path => changes.ContainsKey(path) ? changes[path] : path)
                .ToArray();
        }
    }
}
