using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Moq;
using sytevel.Common.Core.Enumerations;
using sytevel.Common.SYREVAN.Daten.Extensions;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using sytevel.Components.Statistik.bl.Helper;
using sytevel.Components.Statistik.bl.Model;
using sytevel.Core.bl.Reporting.Model;
using sytevel.Service.SYREVAN.Abrechnungsfaelle;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class ComponentsTests
    {
        [Fact]
        public void Parameter_string_of_a_new_billing_case_is_read_field_by_field()
        {
            var parameter = new NewInvoiceCaseParameter("4711;PAT1;COMP1;PLAN1;LOC1;TRUE;false");

            Assert.Equal(4711, parameter.WindowHandle);
            Assert.Equal(new[] { "PAT1", "COMP1", "PLAN1", "LOC1" }, new[] { parameter.PatientId, parameter.CompanyId, parameter.PlanungsfallId, parameter.StandordId });
            Assert.True(parameter.UsePlanungspositionen);
            Assert.False(parameter.IsDPSCCase);
        }

        [Theory]
        [InlineData("1;P;C;PL;L;true")]
        [InlineData("1;P;C;PL;L;true;false;x")]
        [InlineData("x;P;C;PL;L;true;false")]
        public void Parameter_string_without_exactly_seven_fields_or_a_numeric_handle_is_refused(string text)
        {
            Assert.ThrowsAny<Exception>(() => new NewInvoiceCaseParameter(text));
        }

        [Fact]
        public void Layout_clean_up_drops_the_groups_properties_only()
        {
            var layout = new MemoryStream(Encoding.UTF8.GetBytes("<layout><property name=\"Groups\"><item/></property><property name=\"Columns\"/></layout>"));

            MemoryStream cleaned = LayoutStreamHelper.CleanUpLayoutStream(layout);
            cleaned.Position = 0;
            var properties = XDocument.Load(cleaned).Descendants("property").Select(p => p.Attribute("name").Value);

            Assert.Equal(new[] { "Columns" }, properties);
        }

        [Theory]
        [InlineData("#FFFFFF", "#000000")]
        [InlineData("#000080", "#FFFFFF")]
        public void Appointment_text_colour_follows_the_background_brightness(string background, string expected)
        {
            var termin = Mock.Of<ITermin>(t => t.BackgroundColor == background);

            Assert.Equal(expected, termin.GetFontColor());
        }

        private static string WriteReport(string folder, string name, string records)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, "<Report Title=\"Umsatzliste\" Keywords=\"A6L\" Orientation=\"Portrait\">" +
                "<Parameter Name=\"Jahr\" Prompt=\"Jahr\" Type=\"StringParameter\"/>" +
                "<Parameter Name=\"Intern\" Type=\"StringParameter\" Usage=\"NotInUse\"/>" + records + "</Report>");
            return file;
        }

        [Fact]
        public void Crystal_report_is_described_by_its_side_car_file_and_exported_with_its_parameters()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tz031-" + Guid.NewGuid().ToString("N"))).FullName;
            string file = WriteReport(folder, "UMSATZ.rpt", "<Record Kunde=\"Muster\" Betrag=\"12.50\"/>");
            ClientSettings.InitClientSettings(folder);

            using (CrystalReport report = CrystalReport.Load(file))
            {
                Assert.Equal("Umsatzliste", report.Caption);
                Assert.Equal(new[] { "Jahr" }, report.Parameters.Select(p => p.Name));
                Assert.True(File.Exists(Path.Combine(folder, "UMSATZ.xml")));

                Assert.True(report.SetParameterValue("Jahr", "2024"));
                string pdf = Path.Combine(folder, "umsatz.pdf");
                Assert.True(report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, pdf));
                string text = File.ReadAllText(pdf, Encoding.GetEncoding(28591));
                Assert.StartsWith("%PDF", text);
                Assert.Contains("Jahr = 2024", text);
                Assert.Contains("Kunde=Muster", text);
            }

            Assert.Equal("Umsatzliste", CrystalReport.Load(file).Caption);
            ClientSettings.InitClientSettings(folder);
            ReportClientSettings printer = ClientSettings.Default.Reports.Single();
            Assert.Equal(("UMSATZ.rpt", "Umsatzliste", "Standarddrucker", 1), (printer.FileName, printer.Caption, printer.Printer, printer.Copies));
        }

        [Fact]
        public void Youcash_report_asked_as_pdf_is_exported_not_printed()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tz031-" + Guid.NewGuid().ToString("N"))).FullName;
            string file = WriteReport(folder, "KASSE.rpt", "<Record Beleg=\"1\"/>");
            ClientSettings.InitClientSettings(folder);
            using (CrystalReport first = CrystalReport.Load(file))
            {
                first.DatabaseType = sytevel.Core.bl.Reporting.Model.Enumerations.DatabaseType.YOUCASH;
                first.Save(forceUpdate: true);
            }

            using (CrystalReport report = CrystalReport.Load(file))
            {
                Assert.Equal(sytevel.Core.bl.Reporting.Model.Enumerations.DatabaseType.YOUCASH, report.DatabaseType);
                report.SetParameterValue("Jahr", "2024");

                using (Stream pdf = report.PrintPDF())
                {
                    Assert.NotNull(pdf);
                    Assert.Contains("Beleg=1", new StreamReader(pdf, Encoding.GetEncoding(28591)).ReadToEnd());
                }
            }
        }
    }
}
