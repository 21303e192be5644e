using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using sytevel.Core.bl.EDI.TPMLX.Model;
using sytevel.Core.bl.EDI.TPMLX.Parser;
using Xunit;

namespace sytevel.Tests.CoreBl
{
    public class MlxConversionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mlx-" + Guid.NewGuid().ToString("N"));

        public MlxConversionTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private string WriteMlx(string amount = "123.45", string single = "20.50")
        {
            string file = Path.Combine(folder, "RECHNUNG.MLX");
            File.WriteAllText(file, "[ROOT]\nLeistungserbringer=123456789\nKostentraeger=108310400\nRechnungsnummer=R-1\n"
                + $"Rechnungsendbetrag={amount}\nRechnungsart=99\nAbrechnungscode=22\nRechnungsdatum=20240131\n"
                + "[4711]\nName=Muster\nVorname=Max\nGeburt=19700101\nPLZ=14467\nOrt=Potsdam\nFallSumme=133.45\nFallAnteil=10.00\n"
                + $"Position1=20240110;X0501;2;0;{single};0;0\n");
            return file;
        }

        [Fact]
        public void An_MLX_file_becomes_a_validated_invoice_XML()
        {
            Root root = MLXParser.Parse(WriteMlx());
            string xml = Path.Combine(folder, "RECHNUNG.XML");
            root.WriteToXml(xml, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TPMLX.xsd"));

            XElement rechnung = XElement.Load(xml).Element("Rechnung");
            Assert.Equal("123.45", (string)rechnung.Element("Rechnungsbetrag"));
            Assert.Equal("B", (string)rechnung.Element("Leistungsbereich"));
            Assert.Equal("2", (string)rechnung.Element("Rechnungsart"));
            XElement verordnung = rechnung.Element("Verordnungen").Element("Verordnung");
            Assert.Equal("4711", (string)verordnung.Element("Belegnummer"));
            Assert.Equal("108310400", (string)verordnung.Element("IK_Krankenkasse"));
            Assert.Equal("123.45", (string)verordnung.Element("Gesamtbetrag_brutto"));
            Assert.Equal("20.50", (string)verordnung.Descendants("Einzelbetrag").Single());
        }

        [Theory]
        [InlineData("123,45", "20.50")]
        [InlineData("123.45", "20,50")]
        public void Amounts_with_a_decimal_comma_are_refused(string amount, string single)
        {
            Assert.Throws<InvalidOperationException>(() => MLXParser.Parse(WriteMlx(amount, single)));
        }
    }
}
