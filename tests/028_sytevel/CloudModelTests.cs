using System;
using System.IO;
using System.Linq;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Service.Core.CloudService;
using sytevel.Service.Core.CloudService.Model;
using Xunit;

namespace sytevel.Tests.ServiceCore
{
    public class CloudModelTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "sytevel-028-" + Guid.NewGuid().ToString("N"));

        public CloudModelTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(directory, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Theory]
        [InlineData(null, EnvironmentType.PayONCE)]
        [InlineData("PAYONCE", EnvironmentType.PayONCE)]
        [InlineData("WINDOT", EnvironmentType.PrePAID)]
        [InlineData("payonce", EnvironmentType.None)]
        public void EnvironmentType_follows_the_MODEL_variable(string model, EnvironmentType expected)
        {
            string previous = Environment.GetEnvironmentVariable("MODEL");
            try
            {
                Environment.SetEnvironmentVariable("MODEL", model);
                CurrentEnvironment.UpdateEnvironmentType();
                Assert.Equal(expected, CurrentEnvironment.EnvironmentType);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MODEL", previous);
                CurrentEnvironment.UpdateEnvironmentType();
            }
        }

        private LicenceInfo CloudLicence(string licenceString)
        {
            string licenceFile = Write("licence.lic", "[Registration]", "Name=Praxis Muster", "Company=Muster GmbH", "Serial=12345-ABC",
                "Product=SYREVAN", "ExtraInfoBits=00000000000000000000000000000000", "CopiesAllowed=1");
            string globalFile = Write("global.csv", "99999;C1 U1 10000 ----;other account", $"12345;{licenceString};test");

            return new LicenceInfo(EnvironmentType.CloudService, licenceFile, globalFile);
        }

        [Fact]
        public void Cloud_licence_takes_bits_and_users_from_the_global_licence_string()
        {
            LicenceInfo licence = CloudLicence("C5 U3 31203 DH--");

            Assert.Equal("12345", licence.Registration);
            Assert.Equal("Muster GmbH", licence.Company);
            Assert.Equal("00001110100111001111000010100000", licence.ExtraInfoBits);
            Assert.Equal(5, licence.Companies);
            Assert.Equal(3, licence.ConcurrentUsers);
            Assert.Equal("3.1.2.0.3 DH--", licence.ModulesAndOptions);
        }

        [Theory]
        [InlineData("C5 U3 31203", "mindestens 16 Zeichen")]
        [InlineData("C256 U3 31203 DH--", "maximale Anzahl der Betriebe ist 255")]
        [InlineData("C5 U3 41203 DH--", "Abrechnung kann maximal 3 sein")]
        [InlineData("C5 U3 31203 ABCX", "ungültige Optionen")]
        public void Bad_licence_strings_are_refused_with_the_rule_they_break(string licenceString, string message)
        {
            Assert.Contains(message, Assert.ThrowsAny<Exception>(() => CloudLicence(licenceString)).Message);
        }

        [Fact]
        public void Licence_outside_the_cloud_needs_the_extra_info_bits()
        {
            string licenceFile = Write("licence.lic", "[Registration]", "Name=Praxis");
            string previous = Environment.GetEnvironmentVariable("EXTRAINFOBITS");
            try
            {
                Environment.SetEnvironmentVariable("EXTRAINFOBITS", null);
                Assert.Throws<InvalidOperationException>(() => new LicenceInfo(EnvironmentType.PayONCE, licenceFile, null));

                Environment.SetEnvironmentVariable("EXTRAINFOBITS", "00001110100111001111000010100000");
                Assert.Equal(5, new LicenceInfo(EnvironmentType.PayONCE, licenceFile, null).Companies);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EXTRAINFOBITS", previous);
            }
        }

        [Fact]
        public void ConfigurationSettings_reads_the_application_ini_and_sets_its_environment()
        {
            string iniFile = Write("app.ini", "[Database]", "Data Directory=D:\\Daten", "[Environment]", "SYTEVEL_028_TEST=aus der INI");

            var settings = new ConfigurationSettings(iniFile);

            Assert.Equal("D:\\Daten", settings.GetDataDirectory());
            Assert.Equal(3, settings.GetDatabaseServerType());
            Assert.Equal("aus der INI", Environment.GetEnvironmentVariable("SYTEVEL_028_TEST"));
        }

        [Fact]
        public void DirectionCenter_builds_the_menu_from_the_licence_file()
        {
            string licenceFile = Write("licence.lic", "[Structure]", "Startup=Start", "Director=Patienten,Rechnungen,Fehlt",
                "[Start]", "Caption=Willkommen", "Entry1=Heute,4,StartView",
                "[Patienten]", "Caption=Patienten", "View=2", "Entry1=Suchen,7,PatientSearch", "Entry2=Neu",
                "[Rechnungen]", "Entry1=Offen,1,OpenInvoices");

            var directionCenter = new DirectionCenter(licenceFile, null);

            Assert.Equal("Start", directionCenter.GetStartupSection());
            Assert.Equal(new[] { "Patienten", "Rechnungen" }, directionCenter.GetProgramSections());
            Assert.Equal(2, directionCenter.GetSectionView("Patienten"));
            Assert.Equal("Rechnungen", directionCenter.GetSectionCaption("Rechnungen"));
            Assert.Equal(new[] { "Entry1", "Entry2" }, directionCenter.GetSectionEntries("Patienten"));
            Assert.Equal(7, directionCenter.GetSectionEntryImage("Patienten", "Entry1"));
            Assert.Equal("PatientSearch", directionCenter.GetSectionEntryClassName("Patienten", "Entry1"));
            Assert.Equal("Neu", directionCenter.GetSectionEntryCaption("Patienten", "Entry2"));
        }

        [Fact]
        public void DirectionCenter_entry_without_image_keeps_its_class_name()
        {
            string licenceFile = Write("licence.lic", "[Structure]", "Director=Termine", "[Termine]", "Entry1=Kalender,,CalendarView");

            var directionCenter = new DirectionCenter(licenceFile, null);

            Assert.Equal("Kalender", directionCenter.GetSectionEntryCaption("Termine", "Entry1"));
            Assert.Equal(0, directionCenter.GetSectionEntryImage("Termine", "Entry1"));
            Assert.Equal("CalendarView", directionCenter.GetSectionEntryClassName("Termine", "Entry1"));
        }
    }
}
