using System.IO;
using System.Xml.Serialization;

namespace sytevel.Common.Core.Xml
{
    /// <summary>
    /// Writes and reads objects as XML files with the XmlSerializer of the given type.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Overwrites an existing file.
        /// </summary>
        public static void XmlSerialize<T>(T value, string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public static T XmlUnSerialize<T>(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return XmlUnSerialize<T>(stream);
            }
        }

        public static T XmlUnSerialize<T>(Stream stream)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
