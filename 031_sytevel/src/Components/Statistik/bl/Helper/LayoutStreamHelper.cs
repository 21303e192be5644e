/*
 * Removes every "property" element whose name attribute is "Groups" from an XML layout held in a
 * MemoryStream and returns the result as a new MemoryStream. A null input returns an empty stream.
 * The returned stream is left positioned after the written XML, so a reader must rewind it first.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace sytevel.Components.Statistik.bl.Helper
{
    public static class LayoutStreamHelper
    {
        #region public static MemoryStream CleanUpLayoutStream(MemoryStream layoutStream)

        public static MemoryStream CleanUpLayoutStream(MemoryStream layoutStream)
        {
            MemoryStream cleanUpLayoutStream=new MemoryStream();
            if (layoutStream!=null)
            {
                if (layoutStream.Position!=0)
                {
                    // The caller may have left the stream at its end, so it is rewound before
                    // reading; otherwise the parse would see no text.
                    layoutStream.Position=0;
                }

                var statisticLayoutXDocument=XDocument.Parse(new StreamReader(layoutStream).ReadToEnd());
                statisticLayoutXDocument.Descendants("property").Where(xe =>
                {
                    // Elements without a name attribute are kept, and the null check stops them
                    // from throwing.
                    return xe.Attribute("name")!=null&&xe.Attribute("name").Value=="Groups";
                }
                ).Remove();
                statisticLayoutXDocument.Save(cleanUpLayoutStream);
            }

            return cleanUpLayoutStream;
        }

        #endregion public static MemoryStream CleanUpLayoutStream(MemoryStream layoutStream)
    }
}
