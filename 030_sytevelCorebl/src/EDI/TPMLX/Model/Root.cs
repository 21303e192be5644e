/*
 * Holds the invoices for one output file and writes them as a Rechnungen XML fragment after
 * checking it against an XSD file. WriteToXml opens the target first, then loads the schema and
 * builds the whole tree from each Rechnung.ToXml. It validates that tree and only then writes it.
 * Because the target is created before the schema check, a missing schema or an invalid document
 * leaves an empty file behind.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;
using System.Reflection;

namespace sytevel.Core.bl.EDI.TPMLX.Model
{
    public class Root
    {
        public List<Rechnung> Rechnungen
        {
            get { return _Rechnungen; }
        }

        #region public

        /// <summary>
        /// file is the output path and schemaFile the XSD. Any schema problem surfaces as an
        /// exception, so on return the document has passed validation.
        /// </summary>
        public void WriteToXml(string file, string schemaFile)
        {
            try
            {
                XmlWriterSettings _settings = new XmlWriterSettings();
                _settings.Indent = true;
                _settings.NewLineOnAttributes = false;
                // keine XML-Deklaration schreiben
                _settings.OmitXmlDeclaration = true;

                using (XmlWriter _writer = XmlWriter.Create(file, _settings))
                {
                    Uri _bin = new Uri(Assembly.GetAssembly(typeof(Root)).CodeBase);
                    FileInfo _main_directory = new FileInfo(_bin.LocalPath);

                    string _directory = _main_directory.Directory.FullName;
                    if (!File.Exists(schemaFile))
                    {
                        throw new FileNotFoundException(string.Format("Die Schema-Datei '{0}' existiert nicht.", schemaFile));
                    }

                    XmlSchemaSet _schemas = new XmlSchemaSet();
                    using (FileStream _FS = new FileStream(schemaFile, FileMode.Open, FileAccess.Read))
                    {
                        // The empty namespace argument fits the elements built here, which carry
                        // no namespace.
                        _schemas.Add("", XmlReader.Create(_FS));
                    }

                    XDocument _document = new XDocument();
                    XElement _rechnungen = new XElement("Rechnungen");
                    foreach (Rechnung _r in Rechnungen)
                    {
                        _rechnungen.Add(_r.ToXml());                      
                    }
                    _document.Add(_rechnungen);
                    // Validation runs on the complete in-memory tree. The handler throws on the
                    // first reported warning or error, so nothing is written for a document that
                    // does not conform.
                    _document.Validate(_schemas, delegate (object o, ValidationEventArgs e)
                    {
                        throw new InvalidOperationException(string.Format("Fehler '{0}' beim validieren des XML Dokuments.", e.Message));
                    });
                    // Only the Rechnungen element is written, not the XDocument. Together with
                    // OmitXmlDeclaration, this means the output has no declaration line.
                    _rechnungen.WriteTo(_writer);
                    _writer.Flush();

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #region private

        /// <summary>
        /// Initialized inline so that Rechnungen never returns null.
        /// </summary>
        private List<Rechnung> _Rechnungen = new List<Rechnung>();
        #endregion
    }
}
