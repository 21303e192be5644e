// Stand-in for the billing service (Abrechnungsdienst) of the suite, a server not in this code: the cached
// duplex object service of 028 over an in-memory store of the billing model (so clients read and write real
// rows), whose operations work on the rows, directories and dates they are sent and report through the
// caller's callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Abrechnungsdienst.Contract;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Service.Core.Xpo;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Service.Abrechnungsdienst
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AbrechnungsdienstService : CachedObjectDuplexService, IAbrechnungsdienstCachedService
    {
        private static readonly ICachedDataStore store = new DataCacheRoot(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema));
        private static IServiceDataLayer dataLayer;

        // Runs before the base constructor, which opens the session on ServiceDataStore.
        private readonly bool storeSelected = SelectStore();

        private static bool SelectStore()
        {
            ServiceDataStore = store;
            return true;
        }

        /// <summary>
        /// Opens the service at net.tcp://127.0.0.1:port/AbrechnungsdienstService/&lt;contract&gt;.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            return WindowsLoginInspector.Open(typeof(AbrechnungsdienstService), typeof(IAbrechnungsdienstCachedService), port);
        }

        protected override XPDictionary GetDictionary()
        {
            return XPReflectionDictionary.GetDictionary(typeof(Company), true);
        }

        public override IServiceDataLayer DataLayer
        {
            get { return dataLayer ?? (dataLayer = new ServiceDataLayer(this, GetDictionary(), store)); }
        }

        private UnitOfWork NewUnitOfWork()
        {
            return new XPUnitOfWork((IDataLayer)DataLayer, null);
        }

        private static void Report(string text)
        {
            // The client formats the line; braces would be read as placeholders.
            Callback?.WriteLine(text.Replace("{", "(").Replace("}", ")"), new object[0]);
        }

        private static InvalidOperationException Refuse(string format, params object[] args)
        {
            return new InvalidOperationException(string.Format(format, args));
        }

        private static IEnumerable<Company> Companies(UnitOfWork uow, string register = null, string institutionNo = null)
        {
            return new XPQuery<Company>(uow).Where(c => (string.IsNullOrEmpty(register) || c.Register == register)
                && (string.IsNullOrEmpty(institutionNo) || c.InstitutionNo == institutionNo)).ToList();
        }

        private static IEnumerable<Invoice> Invoices(UnitOfWork uow, string register, Func<Invoice, bool> filter)
        {
            return new XPQuery<Invoice>(uow).ToList().Where(i => (string.IsNullOrEmpty(register) || i.Company?.Register == register) && filter(i)).ToList();
        }

        private static string WriteReport(string directory, string fileName, IEnumerable<string> lines)
        {
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, fileName);
            File.WriteAllLines(path, lines);
            return path;
        }

        public void TestRegister(string register)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Company company = Companies(uow, register).FirstOrDefault();
                if (company == null) throw Refuse("Es wurde kein Betrieb für die Registriernummer '{0}' gefunden.", register);
                Report($"Registriernummer '{register}': Betrieb '{company.Caption}', IK '{company.InstitutionNo}'.");
            }
        }

        public void TestInstitution(string institutionNo)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Institution institution = new XPQuery<Institution>(uow).FirstOrDefault(i => i.InstitutionNo == institutionNo);
                if (institution == null) throw Refuse("Es wurde kein Kostenträger mit dem IK '{0}' gefunden.", institutionNo);
                Report($"IK '{institutionNo}': Kostenträger '{institution.Caption}', {institution.Zip} {institution.City}.");
            }
        }

        /// <summary>
        /// The account is usable when a company with the IK exists, is not disabled, has a customer number
        /// and factoring is not prevented.
        /// </summary>
        public void CheckBFSAccount(string institutionNo)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Company company = Companies(uow, institutionNo: institutionNo).FirstOrDefault();
                if (company == null) throw Refuse("Es wurde kein Kunde mit dem IK '{0}' gefunden.", institutionNo);
                if (company.IsDisabled == true || company.IsFactoringPrevented == true || string.IsNullOrEmpty(company.DebitAccount))
                    throw Refuse("Das Konto des Kunden mit dem IK '{0}' ist nicht freigegeben.", institutionNo);
                Report($"Das Konto '{company.DebitAccount}' des Kunden mit dem IK '{institutionNo}' ist freigegeben.");
            }
        }

        public void CreateCompany(string register, string institutionNo, string caption, AccountType accountType, string debitAccount,
            string street, string zip, string city, string email,
            decimal basicCharge, decimal pricePerItem, int interval, string paymentTerm, DateTime predecessorExpiration,
            string calendarType)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                if (Companies(uow, register).Any()) throw Refuse("Der Betrieb mit der Registriernummer '{0}' ist bereits angelegt.", register);
                var company = new Company(uow)
                {
                    Register = register, InstitutionNo = institutionNo, Caption = caption, AccountType = accountType, DebitAccount = debitAccount,
                    Street = street, Zip = zip, City = city, Email = email, BasicCharge = basicCharge, PricePerItem = pricePerItem,
                    Interval = interval, PaymentTerm = paymentTerm,
                    PredecessorExpiration = predecessorExpiration == DateTime.MinValue ? (DateTime?)null : predecessorExpiration,
                };
                if (!string.IsNullOrEmpty(calendarType))
                {
                    company.CalendarType = new XPQuery<CalendarType>(uow).FirstOrDefault(t => t.Caption == calendarType)
                        ?? new CalendarType(uow) { Caption = calendarType };
                }
                uow.CommitChanges();
                Report($"Der Betrieb '{caption}' (Registriernummer '{register}', IK '{institutionNo}') wurde angelegt.");
            }
        }

        /// <summary>
        /// One mail per report file matching the mask; without preview it is written beside the file (.eml).
        /// </summary>
        public void EMail(string reportDirectory, string reportFileMask, string subject, string bodyFile, bool preview)
        {
            string body = File.ReadAllText(bodyFile);
            string[] files = Directory.GetFiles(reportDirectory, reportFileMask);
            foreach (string file in files)
            {
                if (!preview)
                {
                    File.WriteAllText(file + ".eml", $"Subject: {subject}\r\nX-Attachment: {Path.GetFileName(file)}\r\n\r\n{body}");
                }
                Report($"{(preview ? "Vorschau" : "E-Mail")} '{subject}' mit '{Path.GetFileName(file)}'.");
            }
            Report($"{files.Length} E-Mail(s).");
        }

        public void ExportCommissionData(string outputFileUNC, bool whatIf)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var lines = Companies(uow).Select(c => string.Join(";", c.Register, c.InstitutionNo, c.Caption, c.BasicCharge, c.PricePerItem)).ToList();
                if (!whatIf)
                {
                    File.WriteAllLines(outputFileUNC, lines);
                }
                Report($"{lines.Count} Betrieb(e) {(whatIf ? "würden exportiert" : "exportiert nach '" + outputFileUNC + "'")}.");
            }
        }

        /// <summary>
        /// Writes the bookings not yet exported up to the account date (of the account type, None = all) as the
        /// accounting CSV and marks them exported.
        /// </summary>
        public void ExportAccounting(string outputDirectoryUNC, AccountType accountType, DateTime accountDate, string prebookAccount)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                List<Transaktion> bookings = new XPQuery<Transaktion>(uow).ToList()
                    .Where(t => string.IsNullOrEmpty(t.ExportId) && t.Buchungsdatum <= accountDate
                        && (accountType == AccountType.None || t.Abrechnungsbeleg?.Company?.AccountType == accountType)).ToList();
                string exportId = $"{prebookAccount}-{accountDate:yyyyMMdd}";
                Directory.CreateDirectory(outputDirectoryUNC);
                string fileName = Path.Combine(outputDirectoryUNC, $"Fibu_{exportId}.csv");
                if (bookings.Count > 0)
                {
                    bookings[0].ExportHeader(fileName);
                    foreach (Transaktion booking in bookings)
                    {
                        booking.ExportId = exportId;
                        booking.Export(fileName);
                    }
                    uow.CommitChanges();
                }
                Report($"{bookings.Count} Buchung(en) exportiert nach '{fileName}'.");
            }
        }

        /// <summary>
        /// Each line "InvoiceNo;Betrag" of the CSV files in the directory adds a deduction to the invoice.
        /// </summary>
        public void ImportDeductions(string baseDirectoryUNC)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                int count = 0;
                foreach (string file in Directory.GetFiles(baseDirectoryUNC, "*.csv"))
                {
                    foreach (string[] fields in File.ReadAllLines(file).Select(l => l.Split(';')).Where(f => f.Length >= 2))
                    {
                        Invoice invoice = new XPQuery<Invoice>(uow).FirstOrDefault(i => i.InvoiceNo == fields[0]);
                        if (invoice == null || !decimal.TryParse(fields[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal amount))
                        {
                            Callback?.WriteError($"{Path.GetFileName(file)}: Rechnung '{fields[0]}' nicht gefunden oder Betrag ungültig.");
                            continue;
                        }
                        invoice.Deduction += amount;
                        count++;
                    }
                }
                uow.CommitChanges();
                Report($"{count} Abzug/Abzüge aus '{baseDirectoryUNC}' eingelesen.");
            }
        }

        /// <summary>
        /// An image whose name (without extension) is the scan code of an invoice case is attached to it.
        /// </summary>
        public void ImportScannedImages(string imageDirectoryUNC)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                int count = 0;
                string[] files = Directory.GetFiles(imageDirectoryUNC);
                foreach (string file in files)
                {
                    string scanCode = Path.GetFileNameWithoutExtension(file);
                    InvoiceCase invoiceCase = new XPQuery<InvoiceCase>(uow).FirstOrDefault(c => c.ScanCode == scanCode);
                    if (invoiceCase == null) continue;
                    invoiceCase.ImageFile = file;
                    invoiceCase.IsImageImported = 1;
                    count++;
                }
                uow.CommitChanges();
                Report($"{count} von {files.Length} Bild(ern) zugeordnet.");
            }
        }

        private static IEnumerable<string> InvoiceLines(Invoice invoice)
        {
            yield return $"Rechnung {invoice.InvoiceNo} vom {invoice.CreationDate:dd.MM.yyyy}";
            yield return $"{invoice.Caption}, {invoice.Street}, {invoice.Zip} {invoice.City}";
            yield return $"Betrag {invoice.Total:0.00}, fällig am {invoice.GetFaelligkeitsdatum():dd.MM.yyyy}";
        }

        public void PrintPendingInvoices(string outputDirectoryUNC, string register, string institutionNo)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var invoices = Invoices(uow, register, i => i.Status < ProcessStatus.InvoicePrinted
                    && (string.IsNullOrEmpty(institutionNo) || i.PaymasterInstitutionNo == institutionNo));
                foreach (Invoice invoice in invoices)
                {
                    WriteReport(outputDirectoryUNC, $"Rechnung_{invoice.InvoiceNo}.txt", InvoiceLines(invoice));
                    invoice.Status = ProcessStatus.InvoicePrinted;
                }
                uow.CommitChanges();
                Report($"{invoices.Count()} Rechnung(en) gedruckt nach '{outputDirectoryUNC}'.");
            }
        }

        public void PrintDuplicates(string outputDirectoryUNC, string register, int invoiceUserKey, DateTime? printDate)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var invoices = Invoices(uow, register, i => i.Status >= ProcessStatus.InvoicePrinted
                    && (invoiceUserKey == 0 || i.Userkey == invoiceUserKey) && (printDate == null || i.CreationDate.Date == printDate.Value.Date));
                foreach (Invoice invoice in invoices)
                {
                    WriteReport(outputDirectoryUNC, $"Duplikat_{invoice.InvoiceNo}.txt", new[] { "DUPLIKAT" }.Concat(InvoiceLines(invoice)));
                }
                Report($"{invoices.Count()} Duplikat(e) gedruckt nach '{outputDirectoryUNC}'.");
            }
        }

        public void Print(string reportPath, string register, string reportID, DateTime? fromDate, DateTime? throughDate, AccountType accountType)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var invoices = Invoices(uow, register, i => (accountType == AccountType.None || i.AccountType == accountType)
                    && (fromDate == null || i.CreationDate >= fromDate) && (throughDate == null || i.CreationDate <= throughDate));
                string path = WriteReport(reportPath, $"{reportID ?? "ALL"}_{register ?? "ALL"}.txt",
                    new[] { $"Bericht {reportID ?? "ALL"} {fromDate:dd.MM.yyyy} - {throughDate:dd.MM.yyyy}" }
                    .Concat(invoices.Select(i => $"{i.InvoiceNo};{i.CreationDate:dd.MM.yyyy};{i.Total:0.00}")));
                Report($"{invoices.Count()} Rechnung(en) im Bericht '{path}'.");
            }
        }

        /// <summary>
        /// V1 checks that the invoice case has its image, V2 that it has an amount; All checks both. Valid cases
        /// are marked validated, the others are listed in the log.
        /// </summary>
        public void ValidateScannedDocuments(string logDirectoryUNC, string register, string institutionNo, ValidationStep validationStep)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var cases = new XPQuery<InvoiceCase>(uow).ToList().Where(c => (string.IsNullOrEmpty(register) || c.Register == register)
                    && (string.IsNullOrEmpty(institutionNo) || c.Company?.InstitutionNo == institutionNo)).ToList();
                var errors = new List<string>();
                foreach (InvoiceCase invoiceCase in cases)
                {
                    if (validationStep != ValidationStep.V2 && string.IsNullOrEmpty(invoiceCase.ImageFile))
                        errors.Add($"{invoiceCase.RecordNo}: kein Bild");
                    else if (validationStep != ValidationStep.V1 && invoiceCase.Total <= 0)
                        errors.Add($"{invoiceCase.RecordNo}: kein Betrag");
                    else
                        invoiceCase.IsValidated = 1;
                }
                uow.CommitChanges();
                string path = WriteReport(logDirectoryUNC, $"Validierung_{validationStep}.log", errors);
                Report($"{validationStep}: {cases.Count - errors.Count} von {cases.Count} Beleg(en) gültig, Protokoll '{path}'.");
            }
        }

        /// <summary>
        /// One Rechnung booking per invoice case of an invoice that has none yet, with its number and value date.
        /// </summary>
        public void CreateTransaktionen()
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var cases = new XPQuery<InvoiceCase>(uow).Where(c => !c.IsTransactionCreated && c.Invoice != null).ToList();
                Einstellungen einstellungen = Einstellungen.GetEinstellungen(uow) ?? new Einstellungen(uow);
                uow.CommitChanges();
                foreach (InvoiceCase invoiceCase in cases)
                {
                    // The type before the case: a new booking is a correction, which takes the case's amounts.
                    var booking = new Transaktion(uow)
                    {
                        Transaktionstyp = Transaktionstyp.Rechnung, Abrechnungsbeleg = invoiceCase, Belegdatum = invoiceCase.CreationDate,
                        Betrag = invoiceCase.Total, Buchungstext = $"Rechnung {invoiceCase.Invoice.InvoiceNo}",
                        BuchungsId = einstellungen.GetNextBuchungsId(),
                    };
                    booking.SetValutadatum(null);
                    invoiceCase.IsTransactionCreated = true;
                }
                uow.CommitChanges();
                Report($"{cases.Count} Transaktion(en) erstellt.");
            }
        }

        public string ImportStapel(string stapeldatei)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var stapel = new Stapel(uow) { Name = Path.GetFileName(stapeldatei) };
                uow.CommitChanges();
                return stapel.Identity;
            }
        }

        /// <summary>
        /// Gives the correction bookings without value date theirs (the payout date given, else the next one).
        /// </summary>
        public void ImportKorrekturbelege(DateTime? auszahlungsdatum)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var bookings = new XPQuery<Transaktion>(uow).Where(t => t.Transaktionstyp == Transaktionstyp.Korrektur && t.Valutadatum == null).ToList();
                foreach (Transaktion booking in bookings)
                {
                    booking.SetValutadatum(auszahlungsdatum);
                    Report($"Korrektur '{booking.Buchungstext}': Valuta {booking.Valutadatum:dd.MM.yyyy}.");
                }
                uow.CommitChanges();
                Report($"{bookings.Count} Korrekturbuchung(en) übernommen.");
            }
        }

        /// <summary>
        /// Regular invoice cases without an original case number take their record number.
        /// </summary>
        public void UpdateUrsprungsFall(string register, bool useTestMode)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var cases = new XPQuery<InvoiceCase>(uow).ToList().Where(c => (string.IsNullOrEmpty(register) || c.Register == register)
                    && string.IsNullOrEmpty(c.UrsprungsFallnummer) && c.Verarbeitungskennzeichen == Verarbeitungskennzeichen.Regelabrechnung).ToList();
                cases.ForEach(c => c.UrsprungsFallnummer = c.RecordNo);
                if (!useTestMode) uow.CommitChanges();
                Report($"{cases.Count} Ursprungsfall/-fälle {(useTestMode ? "würden gesetzt" : "gesetzt")}.");
            }
        }

        /// <summary>
        /// Copies the export files of the invoices created in the period into the output directory.
        /// </summary>
        public void CopyMLBToFactomat(string outputDirectoryUNC, string registration, DateTime? vonDatum, DateTime? bisDatum)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Directory.CreateDirectory(outputDirectoryUNC);
                var files = Invoices(uow, registration, i => i.CreationDate >= vonDatum && i.CreationDate <= bisDatum
                    && !string.IsNullOrEmpty(i.ExportFileName) && File.Exists(i.ExportFileName)).Select(i => i.ExportFileName).ToList();
                files.ForEach(f => File.Copy(f, Path.Combine(outputDirectoryUNC, Path.GetFileName(f)), true));
                Report($"{files.Count} Datei(en) nach '{outputDirectoryUNC}' kopiert.");
            }
        }
    }
}
