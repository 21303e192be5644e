using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using DevExpress.Xpo;
using sytevel.Client.Abrechnungsdienst;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Service.Abrechnungsdienst;
using sytevel.Service.Core.Host;
using Xunit;
using static sytevel.Tests.Abrechnungsdienst.AbrechnungsdienstFixture;

namespace sytevel.Tests.Abrechnungsdienst
{
    // sytevel.Transaktion (027) would hide the booking class otherwise.
    using Transaktion = sytevel.Common.Abrechnungsdienst.Model.Transaktion;

    /// <summary>
    /// The billing service stand-in, opened in the test process at the address of the client's endpoint abr01,
    /// with one company, institution, invoice and invoice case stored through the client's unit of work.
    /// </summary>
    public sealed class AbrechnungsdienstFixture : IDisposable
    {
        public const string Register = "50001";
        public const string InstitutionNo = "500010001";
        public const string InvoiceNo = "R-50001-1";

        public static readonly string ClientExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sytevel.Client.Abrechnungsdienst.exe");

        public readonly ServiceHost Host;
        public readonly EndpointAddress Address;
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "abr005-" + Guid.NewGuid().ToString("N"));

        public AbrechnungsdienstFixture()
        {
            string address = XDocument.Load(ClientExe + ".config").Descendants("endpoint").Single(e => (string)e.Attribute("name") == "abr01").Attribute("address").Value;
            Address = new EndpointAddress(address);
            Host = AbrechnungsdienstService.Open(Address.Uri.Port);
            System.IO.Directory.CreateDirectory(Directory);

            using (AbrechnungsdienstServiceClient client = Connect())
            using (UnitOfWork uow = client.GetClientUnitOfWork())
            {
                var company = new Company(uow) { Register = Register, InstitutionNo = InstitutionNo, Caption = "Praxis Muster", DebitAccount = "D50001", PaymentTerm = "14", AccountType = AccountType.A };
                new Institution(uow) { InstitutionNo = "109000000", Caption = "Kasse Test", Zip = "40210", City = "Düsseldorf" };
                string mlb = Path.Combine(Directory, "MLB_50001.xml");
                File.WriteAllText(mlb, "<MLB/>");
                var invoice = new Invoice(uow) { InvoiceNo = InvoiceNo, Company = company, CreationDate = new DateTime(2024, 3, 5), Total = 100m, Userkey = 7, PaymasterInstitutionNo = "109000000", Status = ProcessStatus.New, ExportFileName = mlb };
                new InvoiceCase(uow) { Company = company, Register = Register, Invoice = invoice, RecordNo = "F1", ScanCode = "SC50001", Total = 100m, CoPayment = 10m, CreationDate = new DateTime(2024, 3, 5) };
                uow.CommitChanges();
            }
        }

        public AbrechnungsdienstServiceClient Connect()
        {
            NetTcpBinding binding = ObjectServiceHost.CreateBinding();
            binding.CloseTimeout = TimeSpan.FromSeconds(1);
            return new AbrechnungsdienstServiceClient(new InstanceContext(new object()), binding, Address);
        }

        /// <summary>
        /// Runs the client program as a user would: mono client.exe args.
        /// </summary>
        public static (int ExitCode, string Output) Run(params string[] args) => RunIn(null, args);

        /// <summary>
        /// As a user of a German machine (dates dd.MM.yyyy, decimal comma); without that locale installed here,
        /// the console writes ASCII only.
        /// </summary>
        public static (int ExitCode, string Output) RunGerman(params string[] args) => RunIn("de_DE.UTF-8", args);

        private static (int ExitCode, string Output) RunIn(string locale, string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { ClientExe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            if (locale != null)
            {
                start.EnvironmentVariables["LANG"] = locale;
                start.EnvironmentVariables["LC_ALL"] = locale;
            }
            using (Process process = Process.Start(start))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        public static (int ExitCode, string Output)[] RunAll(params Func<(int ExitCode, string Output)>[] runs)
        {
            return Task.WhenAll(runs.Select(Task.Run)).Result;
        }

        public string Path_(string name) => Path.Combine(Directory, name);

        public void Dispose()
        {
            Host.Abort();
            System.IO.Directory.Delete(Directory, true);
        }
    }

    [CollectionDefinition("Abrechnungsdienst")]
    public class AbrechnungsdienstCollection : ICollectionFixture<AbrechnungsdienstFixture> { }

    [Collection("Abrechnungsdienst")]
    public class ClientTests
    {
        private readonly AbrechnungsdienstFixture fixture;

        public ClientTests(AbrechnungsdienstFixture fixture)
        {
            this.fixture = fixture;
        }

        private static void Succeeds((int ExitCode, string Output) run, string expected)
        {
            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains(expected, run.Output);
        }

        [Fact]
        public void TestDatabase_lists_the_company_of_the_register_through_the_client_unit_of_work()
        {
            var runs = RunAll(() => Run("TestDatabase", "-r", Register), () => Run("TestDatabase", "-r", "99999"));

            Succeeds(runs[0], $"für das IK '{InstitutionNo}' gehört zur Registriernummer '{Register}'");
            Succeeds(runs[1], "kein Betrieb");
        }

        [Fact]
        public void Test_verbs_report_the_service_answer_and_a_refusal_ends_non_zero_with_the_status_file()
        {
            string statusFile = fixture.Path_("status.ini");
            var runs = RunAll(
                () => Run("TestRegister", "-r", Register),
                () => Run("TestInstitution", "-i", "109000000"),
                () => Run("CheckBFSAccount", "-c", InstitutionNo),
                () => Run("CheckBFSAccount", "-c", "111111111", "-s", statusFile),
                () => Run("TestRegister"));

            Succeeds(runs[0], "Betrieb 'Praxis Muster', IK '500010001'");
            Succeeds(runs[1], "Kostenträger 'Kasse Test', 40210 Düsseldorf");
            Succeeds(runs[2], "Das Konto 'D50001'");
            Assert.Equal(1, runs[3].ExitCode);
            Assert.StartsWith("[ErrorMessage]" + Environment.NewLine + "Error=Es wurde kein Kunde mit dem IK '111111111' gefunden.", File.ReadAllText(statusFile));
            Assert.Equal(1, runs[4].ExitCode);
            Assert.Contains("-r, --Register  (Registernummer)", runs[4].Output);
        }

        [Fact]
        public void Processing_verbs_create_a_company_and_the_bookings()
        {
            Succeeds(RunGerman("CreateCompany", "-r", "50002", "-i", "500020002", "-c", "Praxis Neu", "-a", "B", "-b", "75,00", "-y", "14", "-t", "M", "-x", "31.12.2023"),
                "Der Betrieb 'Praxis Neu' (Registriernummer '50002', IK '500020002') wurde angelegt.");
            Succeeds(Run("CreateTransaktionen"), "Transaktion(en) erstellt.");
            using (var client = fixture.Connect())
            using (UnitOfWork uow = client.GetClientUnitOfWork())
            {
                var beleg = new InvoiceCase(uow) { Register = "50002", RecordNo = "K1", CreationDate = new DateTime(2024, 9, 2) };
                new Transaktion(uow) { Abrechnungsbeleg = beleg, Buchungstext = "Korrektur K1", Buchungsdatum = beleg.CreationDate, Belegdatum = beleg.CreationDate, Betrag = -3m };
                uow.CommitChanges();
            }
            var runs = RunAll(
                () => RunGerman("ImportKorrekturbelege", "-a", "03.10.2024"),
                () => Run("UpdateUrsprungsFall", "-r", Register, "-w"));

            Succeeds(runs[0], "Korrekturbuchung(en)");
            Succeeds(runs[1], "1 Ursprungsfall/-fälle würden gesetzt.");
            using (var client = fixture.Connect())
            using (UnitOfWork uow = client.GetClientUnitOfWork())
            {
                Company company = new XPQuery<Company>(uow).Single(c => c.Register == "50002");
                Assert.Equal(75m, company.BasicCharge);
                Assert.Equal("M", company.CalendarType.Caption);
                Assert.Equal(new DateTime(2023, 12, 31), company.PredecessorExpiration);
                Transaktion booking = new XPQuery<Transaktion>(uow).Single(t => t.Abrechnungsbeleg.Invoice.InvoiceNo == InvoiceNo);
                // Created Tuesday 05.03.2024: Wednesday + 14 days = 20.03.2024 (a working day).
                Assert.Equal(new DateTime(2024, 3, 20), booking.Valutadatum);
                Assert.Equal(100m, booking.Betrag);
                // Payout date 03.10.2024 is a holiday: the next working day.
                Assert.Equal(new DateTime(2024, 10, 4), new XPQuery<Transaktion>(uow).Single(t => t.Buchungstext == "Korrektur K1").Valutadatum);
            }
        }

        [Fact]
        public void Import_verbs_read_the_directories_given()
        {
            string deductions = fixture.Path_("abzuege");
            string images = fixture.Path_("bilder");
            Directory.CreateDirectory(deductions);
            Directory.CreateDirectory(images);
            File.WriteAllText(Path.Combine(deductions, "abzug.csv"), InvoiceNo + ";12.50" + Environment.NewLine);
            File.WriteAllText(Path.Combine(images, "SC50001.tif"), "");
            File.WriteAllText(Path.Combine(images, "unbekannt.tif"), "");

            var runs = RunAll(() => Run("ImportDeductions", "-b", deductions), () => Run("ImportScannedImages", "-i", images));

            Succeeds(runs[0], "1 Abzug/Abzüge");
            Succeeds(runs[1], "1 von 2 Bild(ern) zugeordnet.");
            using (var client = fixture.Connect())
            using (UnitOfWork uow = client.GetClientUnitOfWork())
            {
                Assert.Equal(12.5m, new XPQuery<Invoice>(uow).Single(i => i.InvoiceNo == InvoiceNo).Deduction);
                Assert.Equal(1, new XPQuery<InvoiceCase>(uow).Single(c => c.ScanCode == "SC50001").IsImageImported);
            }
        }

        [Fact]
        public void Export_verbs_write_the_files_asked_for()
        {
            string commission = fixture.Path_("provision.csv");
            string mails = fixture.Path_("mails");
            Directory.CreateDirectory(mails);
            File.WriteAllText(Path.Combine(mails, "bericht.pdf"), "");
            File.WriteAllText(fixture.Path_("text.txt"), "Guten Tag");
            using (var client = fixture.Connect())
            using (UnitOfWork uow = client.GetClientUnitOfWork())
            {
                var belegOhneRechnung = new InvoiceCase(uow) { Register = "50009", RecordNo = "F9", CreationDate = new DateTime(2024, 4, 1) };
                new Transaktion(uow) { Abrechnungsbeleg = belegOhneRechnung, Buchungstext = "Korrektur 4711", Buchungsdatum = new DateTime(2024, 4, 2), Belegdatum = new DateTime(2024, 4, 1), Betrag = -5m };
                uow.CommitChanges();
            }

            var runs = RunAll(
                () => RunGerman("ExportAccounting", "-o", fixture.Path_("fibu"), "-d", "30.04.2024", "-p", "1400"),
                () => Run("ExportCommissionData", "-o", commission),
                () => Run("EMail", "-r", mails, "-m", "*.pdf", "-s", "Abrechnung", "-b", fixture.Path_("text.txt")));

            Succeeds(runs[0], "exportiert nach");
            string fibu = File.ReadAllText(fixture.Path_("fibu/Fibu_1400-20240430.csv"));
            Assert.True(fibu.Contains("Korrektur 4711;02.04.2024"), fibu);
            Succeeds(runs[1], "exportiert nach");
            Assert.Contains("50001;500010001;Praxis Muster", File.ReadAllText(commission));
            Succeeds(runs[2], "E-Mail 'Abrechnung' mit 'bericht.pdf'.");
            Assert.EndsWith("Guten Tag", File.ReadAllText(Path.Combine(mails, "bericht.pdf.eml")));
        }

        [Fact]
        public void Print_verbs_write_their_reports_into_the_directories_given()
        {
            string output = fixture.Path_("druck");
            Succeeds(Run("PrintPendingInvoices", "-o", output, "-r", Register), "1 Rechnung(en) gedruckt");
            var runs = RunAll(
                () => RunGerman("PrintDuplicates", "-o", output, "-r", Register, "-i", "7"),
                () => RunGerman("Print", "-p", output, "-r", Register, "-i", "R1", "-f", "01.03.2024", "-t", "31.03.2024"),
                () => Run("ValidateScannedDocuments", "-l", output, "-r", Register, "-v", "ALL"),
                () => RunGerman("CopyMLBToFactomat", "-o", fixture.Path_("factomat"), "-r", Register, "-v", "01.03.2024", "-b", "31.03.2024"));

            Assert.Contains("Betrag 100.00, fällig am 20.03.2024", File.ReadAllText(Path.Combine(output, "Rechnung_R-50001-1.txt")));
            Succeeds(runs[0], "1 Duplikat(e)");
            Assert.StartsWith("DUPLIKAT", File.ReadAllText(Path.Combine(output, "Duplikat_R-50001-1.txt")));
            Succeeds(runs[1], "1 Rechnung(en) im Bericht");
            Succeeds(runs[2], "All: ");
            Assert.Contains("von 1 Beleg(en)", runs[2].Output);
            Succeeds(runs[3], "1 Datei(en)");
            Assert.True(File.Exists(fixture.Path_("factomat/MLB_50001.xml")));
        }
    }
}
