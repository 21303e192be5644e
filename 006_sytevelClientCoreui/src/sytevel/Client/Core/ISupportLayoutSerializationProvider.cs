using System.IO;
using System.Windows;

namespace sytevel.Client.Core
{
    /// <summary>
    /// A control whose layout can be saved to and restored from an XML file or a stream, and that
    /// gives access to its dependency property values (such as its serialization id).
    /// </summary>
    public interface ISupportLayoutSerializationProvider
    {
        void SaveLayoutToXml(string path);
        void SaveLayoutToStream(Stream stream);
        void RestoreLayoutFromXml(string path);
        void RestoreLayoutFromStream(Stream stream);
        object GetValue(DependencyProperty dp);
    }
}
