using System;
using CultureInfo = System.Globalization.CultureInfo;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Abrechnungsdienst.Extensions;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.Feiertage;
using sytevel.Common.Core.Feiertage.Enumerations;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;
using Xunit;

namespace sytevel.Tests.Abrechnungsdienst
{
    // sytevel.Transaktion (027) would hide the booking class otherwise.
    using Transaktion = sytevel.Common.Abrechnungsdienst.Model.Transaktion;

    public class ModelTests
    {
        private static UnitOfWork NewUnitOfWork() =>
            new XPUnitOfWork(InMemoryConnectionHelper.GetInMemoryDataLayer(typeof(Company), AutoCreateOption.DatabaseAndSchema));

        private static DateTime Date(string value) => DateTime.ParseExact(value, "dd.MM.yyyy", CultureInfo.InvariantCulture);

        private static Invoice NewInvoice(UnitOfWork uow, string created, string paymentTerm, string debitAccount = "D1")
        {
            var company = new Company(uow) { Register = "12345", DebitAccount = debitAccount, PaymentTerm = paymentTerm };
            return new Invoice(uow) { InvoiceNo = "R1", Company = company, CreationDate = Date(created) };
        }

        private static Transaktion NewBooking(UnitOfWork uow, Transaktionstyp type, Company company, Invoice invoice, string belegdatum, string valuta = null)
        {
            var beleg = new InvoiceCase(uow) { Company = company, Invoice = invoice, RecordNo = "F" + Guid.NewGuid().ToString("N"), CreationDate = Date(belegdatum) };
            return new Transaktion(uow)
            {
                Abrechnungsbeleg = beleg, Transaktionstyp = type, Buchungstext = type.ToString(), Buchungsdatum = Date(belegdatum),
                Belegdatum = Date(belegdatum), Betrag = -1m, Valutadatum = valuta == null ? (DateTime?)null : Date(valuta),
            };
        }

        /// <summary>
        /// Wednesday of the week (next Monday when created Friday to Sunday) plus the payment term, moved to the
        /// next working day in North Rhine-Westphalia; a Rechnung booking's value date wins.
        /// </summary>
        [Theory]
        [InlineData("26.03.2024", "2", null, "02.04.2024")]        // Good Friday, weekend and Easter Monday
        [InlineData("22.03.2024", "3", null, "28.03.2024")]        // created on a Friday
        [InlineData("21.05.2024", "8", null, "31.05.2024")]        // Corpus Christi (NRW)
        [InlineData("21.05.2024", "8", "15.06.2024", "15.06.2024")] // value date of the Rechnung booking
        public void Due_date_is_the_next_working_day_after_the_payment_term(string created, string term, string bookedValuta, string expected)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Invoice invoice = NewInvoice(uow, created, term);
                if (bookedValuta != null) NewBooking(uow, Transaktionstyp.Rechnung, invoice.Company, invoice, created, bookedValuta);
                uow.CommitChanges();

                Assert.Equal(Date(expected), invoice.GetFaelligkeitsdatum());
            }
        }

        /// <summary>
        /// Bookings take the due date; corrections dated after it the payout date given (next working day in
        /// Schleswig-Holstein), else the Thursday of the current week.
        /// </summary>
        [Theory]
        [InlineData(Transaktionstyp.Rechnung, "01.09.2024", null, "20.03.2024")]
        [InlineData(Transaktionstyp.Korrektur, "12.03.2024", null, "20.03.2024")]
        [InlineData(Transaktionstyp.Korrektur, "01.09.2024", "03.10.2024", "04.10.2024")] // German Unity Day
        [InlineData(Transaktionstyp.Korrektur, "01.09.2024", null, null)]
        public void Value_date_follows_the_booking_type_and_the_payout_date(Transaktionstyp type, string belegdatum, string auszahlung, string expected)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Invoice invoice = NewInvoice(uow, "05.03.2024", "14");
                Transaktion booking = NewBooking(uow, type, invoice.Company, invoice, belegdatum);
                uow.CommitChanges();

                DateTime? valuta = booking.SetValutadatum(auszahlung == null ? (DateTime?)null : Date(auszahlung));

                DateTime thursday = DateTime.Today.BeginOfWeek().AddDays(3);
                Assert.Equal(expected == null ? new Feiertagskalender(Bundesland.Schleswig_Holstein).GetNaechsterArbeitstag(thursday) : Date(expected), valuta);
                Assert.Equal(valuta, booking.Valutadatum);
            }
        }

        [Fact]
        public void Next_payout_date_is_the_earliest_weekday_value_date_after_the_due_date_on_the_same_account()
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Invoice invoice = NewInvoice(uow, "05.03.2024", "14"); // due 20.03.2024
                Company other = new Company(uow) { Register = "54321", DebitAccount = "D2", PaymentTerm = "14" };
                NewBooking(uow, Transaktionstyp.Korrektur, invoice.Company, null, "01.03.2024", "14.03.2024");
                NewBooking(uow, Transaktionstyp.Korrektur, invoice.Company, null, "01.03.2024", "04.04.2024");
                NewBooking(uow, Transaktionstyp.Korrektur, invoice.Company, null, "01.03.2024", "23.03.2024"); // Saturday
                NewBooking(uow, Transaktionstyp.Korrektur, invoice.Company, null, "01.03.2024", "28.03.2024");
                NewBooking(uow, Transaktionstyp.Korrektur, other, null, "01.03.2024", "21.03.2024");
                uow.CommitChanges();

                Assert.Equal(Date("28.03.2024"), invoice.GetNaechstesAuszahlungsdatum());
            }
        }

        [Fact]
        public void Export_writes_the_header_and_one_line_of_the_accounting_members()
        {
            string file = Path.GetTempFileName();
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var booking = new Transaktion(uow) { Buchungstext = "Korrektur 4711", Buchungsdatum = Date("02.04.2024"), Belegdatum = Date("01.04.2024"), Betrag = -5.5m, BuchungsId = "101" };

                booking.ExportHeader(file);
                booking.Export(file);
            }

            Assert.Equal(new[]
            {
                "Buchungstext;Buchungsdatum;Belegdatum;Valutadatum;Betrag;BetragOhneEigenanteil;Eigenanteil;Transferdatum;Archivnummer;ExportId;Hinweis;BuchungsId;Transaktionstyp;Abrechnungsbeleg",
                "Korrektur 4711;02.04.2024;01.04.2024;;-5,5;-5,5;0;;;;;101;Korrektur;",
            }, File.ReadAllLines(file));
            File.Delete(file);
        }

        [Fact]
        public void Correction_document_recalculates_the_open_amount_from_its_bookings()
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var beleg = new Korrekturbeleg(uow) { Gesamtbetrag = 100m };
                new Transaktion(uow) { Korrekturbeleg = beleg, Betrag = -30m };
                new Transaktion(uow) { Korrekturbeleg = beleg, Betrag = -20m, Eigenanteil = -0.5m };

                beleg.NeuBerechnen();

                Assert.Equal(49.5m, beleg.OffenerBetrag);
            }
        }

        [Fact]
        public void Settings_hand_out_the_next_booking_id_and_store_it_at_once()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(typeof(Company), AutoCreateOption.DatabaseAndSchema);
            using (UnitOfWork uow = new XPUnitOfWork(dataLayer))
            {
                new Einstellungen(uow) { NextBuchungsId = 100 };
                uow.CommitChanges();

                Einstellungen einstellungen = Einstellungen.GetEinstellungen(uow);
                Assert.Equal("101", einstellungen.GetNextBuchungsId());
                Assert.Equal("102", einstellungen.GetNextBuchungsId());
            }
            using (UnitOfWork uow = new XPUnitOfWork(dataLayer))
            {
                Assert.Equal(102, Einstellungen.GetEinstellungen(uow).NextBuchungsId);
            }
        }

        [Theory]
        [InlineData(2023, 57L, "19130057")]
        [InlineData(2010, 12345L, "190012345")]
        [InlineData(2009, 57L, null)]
        [InlineData(2023, 0L, null)]
        public void Payout_document_number_is_19_year_since_2010_and_id(int year, long id, string expected)
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var beleg = new Auszahlungsbeleg(uow) { Wirtschaftsjahr = year, ExterneId = id };

                Assert.Equal(expected, beleg.Belegnummer);
            }
        }

        [Fact]
        public void Company_calendar_holds_the_deadlines_of_its_calendar_type()
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                var monthly = new CalendarType(uow) { Caption = "M" };
                var other = new CalendarType(uow) { Caption = "E" };
                new Calendar(uow) { CalendarType = monthly, DeadlineDate = Date("05.03.2024") };
                new Calendar(uow) { CalendarType = monthly, DeadlineDate = Date("05.04.2024") };
                new Calendar(uow) { CalendarType = other, DeadlineDate = Date("12.03.2024") };
                var company = new Company(uow) { Register = "12345" };
                uow.CommitChanges();

                Assert.Null(company.GetCalendar());
                company.CalendarType = monthly;
                Assert.Equal(new[] { Date("05.03.2024"), Date("05.04.2024") }, company.GetCalendar().Select(c => c.DeadlineDate).OrderBy(d => d));
            }
        }

        [Theory]
        [InlineData("28.03.2024", "03.03.2024", "27.03.2024")]
        [InlineData("29.04.2024", "05.05.2024", "01.05.2024")] // week ends in May
        [InlineData("10.03.2024", "03.03.2024", "06.03.2024")] // Sunday belongs to the week before
        public void Billing_month_start_and_reference_date(string date, string ersterTag, string stichtag)
        {
            Assert.Equal(Date(ersterTag), Date(date).GetErsterTagdesAbrechnungsmonats());
            Assert.Equal(Date(stichtag), Date(date).GetStichtag());
        }

        [Fact]
        public void Text_suggestions_work_without_correction_bookings_and_take_their_texts()
        {
            using (UnitOfWork uow = NewUnitOfWork())
            {
                Assert.Empty(new HinweisAutoCompleteContext(uow).Query.ToList());
                Assert.Empty(new BuchungstextAutoCompleteContext(uow).Query.ToList());

                var beleg = new Korrekturbeleg(uow) { Gesamtbetrag = 10m };
                new Transaktion(uow) { Korrekturbeleg = beleg, Buchungstext = "Rückbuchung", Hinweis = "Kasse", Buchungsdatum = Date("02.04.2024") };

                Assert.Equal(new[] { "Kasse" }, new HinweisAutoCompleteContext(uow).Query.ToList());
                Assert.Equal(new[] { "Rückbuchung" }, new BuchungstextAutoCompleteContext(uow).Query.ToList());
            }
        }
    }
}
