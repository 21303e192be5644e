using sytevel.Common.Core.Xml;

namespace sytevel.Management.CloudService.Tools.CertService.bl.Common.Model
{
    /// <summary>
    /// Repräsentiert einen ZDA Zertifkats-Antrag für die Zertifizierungsstelle.
    /// </summary>
    public class CertificationRequestInfo
    {
        /// <summary>
        /// Identifiziert den Antragsteller bei der Zertifizierungsstelle.
        /// </summary>
        public string Identity { get; set; }

        /// <summary>
        /// Serialisiert eine Instanz der Klasse CertificationRequestInfo zu einem XML-Format.
        /// </summary>
        /// <param name="fileName"></param>
        public void Serialize(string fileName)
        {
            // The public read/write properties are written as XML to the given file; at the moment
            // that is only Identity.
            XmlHelper.XmlSerialize(this, fileName);
        }

        /// <summary>
        /// Instantiiert ein Objekt der Klasse CertificationRequestInfo von einem XML-Format.
        /// </summary>
        /// <param name="fileName"></param>
        public static CertificationRequestInfo UnSerialize(string fileName)
        {
            // Reads back a file written by Serialize. Its behaviour on a missing or malformed file
            // is left to XmlHelper.
            return XmlHelper.XmlUnSerialize<CertificationRequestInfo>(fileName);
        }
    }
}
