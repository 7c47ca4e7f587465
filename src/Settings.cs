using System;
using System.IO;
using System.Xml.Serialization;

namespace Zenveren
{
    public class Settings
    {
        /// <summary>
        /// The serializer is built once with all nested types registered, so subclasses declared
        /// inside Settings can be deserialized.
        /// </summary>
        static Settings()
        {
            var types = typeof(Settings).GetNestedTypes();
            if (types != null)
                serializer = new XmlSerializer(typeof(Settings), types);
            else
                serializer = new XmlSerializer(typeof(Settings));
        }

        public string LastSortSavePath = "";
        public string LastSortArchiveSavePath = "";
        /// <summary>
        /// Defaults apply only when the XML has no value for the field. A present element replaces
        /// the whole array.
        /// </summary>
        public string[] SendToArchive = { ".nef", ".xmp" };

        /// <summary>
        /// loadPath is not public, so XmlSerializer never writes or reads it. It is set by Load
        /// and by a Save to a given path.
        /// </summary>
        private string loadPath;
        public string LoadPath { get { return loadPath; } }

        private static Settings Deserialize(string path)
        {
            using (StreamReader reader = new StreamReader(path))
                return (Settings)serializer.Deserialize(reader);
        }

        private static void Serialize(string path, Settings obj)
        {
            using (StreamWriter writer = new StreamWriter(path))
                serializer.Serialize(writer, obj);
        }

        private static readonly XmlSerializer serializer;

        /// <summary>
        /// Returns null when the file is missing or unreadable.
        /// </summary>
        public static Settings Load(string path)
        {
            Settings s;
            try
            {
                s = Deserialize(path);
            }
            catch (Exception)
            {
                return null;
            }
            s.loadPath = path;
            return s;
        }

        /// <summary>
        /// With no path given, this writes back to the file last loaded or saved to.
        /// </summary>
        public static void Save(Settings obj, string path = null)
        {
            if (path != null)
                obj.loadPath = path;
            Serialize(obj.loadPath, obj);
        }

        public void Save(string path = null)
        {
            Save(this, path);
        }
    }
}
