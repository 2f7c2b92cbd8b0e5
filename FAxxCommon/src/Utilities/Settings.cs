using System.IO;
using System.Xml.Serialization;

namespace Utilities
{
    /// <summary>
    /// Base of settings kept as an XML file; T is the settings class itself. Its public fields and
    /// properties are what is saved.
    /// </summary>
    public class Settings<T> where T : Settings<T>
    {
        /// <summary>
        /// The file this instance was loaded from or last saved to.
        /// </summary>
        private string _fileName;

        public static T Load(string fileName, FileAccess access)
        {
            T settings;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, access, FileShare.Read))
            {
                settings = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            settings._fileName = fileName;
            return settings;
        }

        /// <summary>
        /// Writes the settings to the file, creating its folder when missing.
        /// </summary>
        public void Save(string fileName)
        {
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, this);
            }
            _fileName = fileName;
        }

        /// <summary>
        /// Writes the settings back to the file they came from.
        /// </summary>
        public void Save()
        {
            Save(_fileName);
        }
    }
}
