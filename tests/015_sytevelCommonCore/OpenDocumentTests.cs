using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using sytevel.Common.Core.OpenDocument;
using sytevel.Common.Core.OpenDocument.Model;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class OpenDocumentTests
    {
        private static readonly XNamespace Form = "urn:oasis:names:tc:opendocument:xmlns:form:1.0";
        private static readonly XNamespace Text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        private const string OFFICE = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";

        private const string CONTENT =
            "<office:document-content xmlns:office='" + OFFICE + "' xmlns:form='urn:oasis:names:tc:opendocument:xmlns:form:1.0' xmlns:text='urn:oasis:names:tc:opendocument:xmlns:text:1.0'>" +
            "<office:body><office:text><office:forms><form:form form:name='Standard'>" +
            "<form:textarea form:name='PATIENT.NAME' form:control-implementation='ooo:com.sun.star.form.component.TextField'/>" +
            "<form:text form:name='PATIENT.VORNAME' form:control-implementation='ooo:com.sun.star.form.component.TextField'/>" +
            "<form:fixed-text form:name='TITEL' form:label='' form:control-implementation='ooo:com.sun.star.form.component.FixedText'/>" +
            "<form:date form:name='DATUM' form:control-implementation='ooo:com.sun.star.form.component.DateField'/>" +
            "<form:formatted-text form:name='FALL.ERSTERTERMIN' form:control-implementation='ooo:com.sun.star.form.component.DateField'/>" +
            "</form:form></office:forms>" +
            "<text:section text:name='BEMERKUNG'><text:p>Bemerkung:</text:p></text:section>" +
            "<text:p>Wohnort: <text:placeholder text:placeholder-type='text'>&lt;ORT&gt;</text:placeholder></text:p>" +
            "</office:text></office:body></office:document-content>";

        private const string STYLES = "<office:document-styles xmlns:office='" + OFFICE + "'><office:styles/></office:document-styles>";

        [Fact]
        public void Template_fields_are_filled_and_saved()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var template = Path.Combine(directory, "Vorlage.odt");
                using (var archive = ZipFile.Open(template, ZipArchiveMode.Create))
                {
                    Add(archive, "mimetype", "application/vnd.oasis.opendocument.text");
                    Add(archive, "content.xml", CONTENT);
                    Add(archive, "styles.xml", STYLES);
                }

                var fields = new List<FieldInfo>
                {
                    new FieldInfo("PATIENT.NAME", typeof(string)) { Value = "Muster" },
                    new FieldInfo("PATIENT.VORNAME", typeof(string)),
                    new FieldInfo("TITEL", typeof(string)) { Value = "Therapiebericht" },
                    new FieldInfo("DATUM", typeof(DateTime)) { Value = new DateTime(2024, 3, 5) },
                    new FieldInfo("FALL.ERSTERTERMIN", typeof(DateTime)) { Value = new DateTime(2024, 1, 9) },
                    new FieldInfo("BEMERKUNG", typeof(string)) { Value = "Keine" },
                    new FieldInfo("ORT", typeof(string)) { Value = "Berlin" },
                }.ToDictionary(field => field.Name);

                var output = Path.Combine(directory, "Ausgabe", "Bericht.odt");
                new Document().PopulateFields(fields, template, output);

                XDocument content;
                using (var archive = ZipFile.OpenRead(output))
                using (var stream = archive.GetEntry("content.xml").Open())
                {
                    content = XDocument.Load(stream);
                    Assert.NotNull(archive.GetEntry("styles.xml"));
                }

                XElement Control(string name) => content.Descendants().Single(e => (string)e.Attribute(Form + "name") == name);
                Assert.Equal("Muster", (string)Control("PATIENT.NAME").Attribute(Form + "current-value"));
                Assert.Null(Control("PATIENT.VORNAME").Attribute(Form + "current-value"));
                Assert.Equal("Therapiebericht", (string)Control("TITEL").Attribute(Form + "label"));
                Assert.Equal("2024-03-05", (string)Control("DATUM").Attribute(Form + "current-value"));
                Assert.Equal("09.01.2024", (string)Control("FALL.ERSTERTERMIN").Attribute(Form + "current-value"));
                Assert.Equal(new[] { "Bemerkung:", "Keine" }, content.Descendants(Text + "section").Single().Elements(Text + "p").Select(p => p.Value));
                Assert.Contains(content.Descendants(Text + "p"), p => p.Value == "Wohnort: Berlin");
                Assert.Empty(content.Descendants(Text + "placeholder"));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        private static void Add(ZipArchive archive, string name, string text)
        {
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }
    }
}
