/*
 * Persistent XPO entity for one booking transaction in the accounting export, with its dates,
 * three linked amounts and optional links to an invoice case, a correction document and a payout
 * document. BuildMetadata declares the validation rules, and the change handlers keep
 * BetragOhneEigenanteil equal to Betrag plus Eigenanteil and ask a linked Korrekturbeleg to
 * recalculate. SetValutadatum derives the value date from the invoice's due and payout dates or a
 * holiday calendar. ExportHeader and Export write the FibuExport-marked properties as CSV, and
 * OnLoaded locks booking fields once an ExportId is set. Two autocomplete contexts offer earlier
 * Buchungstext and Hinweis values.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using DevExpress.Xpo;
using NLog;

using sytevel.Common.Attributes;
using sytevel.Common.Core.Feiertage;
using sytevel.Common.Core.Feiertage.Enumerations;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Abrechnungsdienst.Attributes;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.Extensions;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [FibuExport("Transaktion")]
    [Persistent("Transaktion")]
    public class Transaktion : DBEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string buchungstext;
        private DateTime buchungsdatum;
        private DateTime belegdatum;
        /// <summary>
        /// Nullable: stays null until SetValutadatum or an explicit assignment sets it.
        /// </summary>
        private DateTime? valutadatum;

        /// <summary>
        /// The three amounts are related by BetragOhneEigenanteil = Betrag + Eigenanteil, with
        /// Betrag and Eigenanteil of opposite sign; see the rules in BuildMetadata.
        /// </summary>
        private decimal betrag;
        private decimal betragOhneEigenanteil;
        private decimal eigenanteil;

        private DateTime? transferdatum;

        private string archivnummer;
        /// <summary>
        /// A non-empty value marks the transaction as exported; OnLoaded then makes the booking
        /// fields read-only.
        /// </summary>
        private string exportId;
        private string hinweis;

        private string buchungsId;

        private Transaktionstyp transaktionstyp;
        private InvoiceCase abrechnungsbeleg;
        private Korrekturbeleg korrekturbeleg;
        private Auszahlungsbeleg auszahlungsbeleg;

        private AccountType abrechnungstyp;

        public static void BuildMetadata(XPMetadataBuilder<Transaktion> builder)
        {
            // An invoice case is mandatory except for Rueckbehalt and Sonstige_Buchungen
            // transactions, which may stand without one.
            builder.Property(x => x.Abrechnungsbeleg)
                .MatchesInstanceRule((p, x) => x.Abrechnungsbeleg != null || (x.Abrechnungsbeleg == null &&  (x.Transaktionstyp == Transaktionstyp.Rueckbehalt || x.Transaktionstyp == Transaktionstyp.Sonstige_Buchungen)), (p, x) => $"Bitte geben Sie einen Abrechnungsbeleg an.");
            builder.Property(x => x.Buchungsdatum)
                .Required((p, x) => "Bitte geben Sie ein Buchungsdatum an.");
            builder.Property(x => x.Belegdatum)
                .Required((p, x) => "Bitte geben Sie ein Belegdatum an.");
            // First rule: Betrag -90 with Eigenanteil 10 needs BetragOhneEigenanteil -80; the only
            // other accepted shape is Betrag 0, a positive Eigenanteil and BetragOhneEigenanteil
            // 0. The second rule compares Math.Sign, which is 0 for zero, so Betrag 0 with
            // Eigenanteil 0 fails it, while Betrag 0 with Eigenanteil 5 passes.
            builder.Property(x => x.Betrag)
                .Required(false, (p, x) => "Bitte geben Sie einen Betrag an.")
                .MatchesInstanceRule((p, x) => x.Betrag + x.Eigenanteil == x.BetragOhneEigenanteil || (x.Betrag == decimal.Zero && x.Eigenanteil > decimal.Zero && x.BetragOhneEigenanteil == decimal.Zero), (p, x) => $"Der BetragOhneEigenanteil '{x.BetragOhneEigenanteil}' entspricht nicht der Summe von Eigenateil '{x.Eigenanteil}' und Betrag '{x.Betrag}'.")
                .MatchesInstanceRule((p, x) => Math.Sign(x.Betrag) != Math.Sign(x.Eigenanteil), (p, x) => $"Der Betrag '{x.Betrag}' und der Eigenanteil '{x.Eigenanteil}' dürfen nicht das gleiche Vorzeichen haben.");
            builder.Property(x => x.Buchungstext)
                .Required(false, (p, x) => "Bitte geben Sie einen Buchungstext an.");
        }

        public Transaktion(Session session)
            : base(session)
        { }

        [FibuExport("Buchungstext")]
        [AutoCompleteContext(typeof(BuchungstextAutoCompleteContext))]
        [Persistent("Buchungstext")]
        [Size(500)]
        public string Buchungstext
        {
            get { return buchungstext; }
            set { SetPropertyValue("Buchungstext", ref buchungstext, value); }
        }

        [FibuExport("Buchungsdatum")]
        [Persistent("Buchungsdatum")]
        [DbType("date")]
        public DateTime Buchungsdatum
        {
            get { return buchungsdatum; }
            set { SetPropertyValue("Buchungsdatum", ref buchungsdatum, value); }
        }

        [FibuExport("Belegdatum")]
        [Persistent("Belegdatum")]
        [DbType("date")]
        public DateTime Belegdatum
        {
            get { return belegdatum; }
            set { SetPropertyValue("Belegdatum", ref belegdatum, value); }
        }

        [FibuExport("Valutadatum")]
        [Persistent("Valutadatum")]
        [DbType("date")]
        public DateTime? Valutadatum
        {
            get { return valutadatum; }
            set { SetPropertyValue("Valutadatum", ref valutadatum, value); }
        }

        [ValidationGroup(propertyNames: new[] { nameof(Eigenanteil), nameof(BetragOhneEigenanteil) })]
        [FibuExport("Betrag")]
        [Persistent("Betrag")]
        public decimal Betrag
        {
            get { return betrag; }
            set { SetPropertyValue("Betrag", ref betrag, value); }
        }

        /// <summary>
        /// Recomputes the derived total from the stored Betrag and Eigenanteil, e.g. Betrag -120
        /// and Eigenanteil 20 give -100, then lets a linked Korrekturbeleg recompute with the new
        /// amount.
        /// </summary>
        protected void OnBetragChanged()
        {
            BetragOhneEigenanteil = Betrag + Eigenanteil;

            if (Korrekturbeleg != null)
            {
                Korrekturbeleg.NeuBerechnen();
            }
        }

        [ValidationGroup(propertyNames: new[] { nameof(Betrag), nameof(Eigenanteil) })]
        [FibuExport("BetragOhneEigenanteil")]
        [Persistent("BetragOhneEigenanteil")]
        public decimal BetragOhneEigenanteil
        {
            get { return betragOhneEigenanteil; }
            set { SetPropertyValue("BetragOhneEigenanteil", ref betragOhneEigenanteil, value); }
        }

        [ValidationGroup(propertyNames: new[] { nameof(Betrag), nameof(BetragOhneEigenanteil) })]
        [FibuExport("Eigenanteil")]
        [Persistent("Eigenanteil")]
        public decimal Eigenanteil
        {
            get { return eigenanteil; }
            set { SetPropertyValue("Eigenanteil", ref eigenanteil, value); }
        }

        /// <summary>
        /// Same recomputation as OnBetragChanged for the co-payment side; both sum the stored
        /// fields, so the result does not depend on which of the two was set first.
        /// </summary>
        protected void OnEigenanteilChanged()
        {
            BetragOhneEigenanteil = Betrag + Eigenanteil;

            if (Korrekturbeleg != null)
            {
                Korrekturbeleg.NeuBerechnen();
            }
        }

        [FibuExport("Transferdatum")]
        [Persistent("Transferdatum")]
        [DbType("date")]
        public DateTime? Transferdatum
        {
            get { return transferdatum; }
            set { SetPropertyValue("Transferdatum", ref transferdatum, value); }
        }

        [FibuExport("Archivnummer")]
        [Persistent("Archivnummer")]
        [Size(10)]
        public string Archivnummer
        {
            get { return archivnummer; }
            set { SetPropertyValue("Archivnummer", ref archivnummer, value); }
        }

        [FibuExport("ExportId")]
        [Persistent("ExportId")]
        [Size(32)]
        public string ExportId
        {
            get { return exportId; }
            set { SetPropertyValue("ExportId", ref exportId, value); }
        }

        [AutoCompleteContext(typeof(HinweisAutoCompleteContext))]
        [FibuExport("Hinweis")]
        [Persistent("Hinweis")]
        [Size(250)]
        public string Hinweis
        {
            get { return hinweis; }
            set { SetPropertyValue("Hinweis", ref hinweis, value); }
        }

        [FibuExport("BuchungsId")]
        [Persistent("BuchungsId")]
        [Size(30)]
        public string BuchungsId
        {
            get { return buchungsId; }
            set { SetPropertyValue("BuchungsId", ref buchungsId, value); }
        }

        [FibuExport("Transaktionstyp")]
        [Persistent("Transaktionstyp")]
        public Transaktionstyp Transaktionstyp
        {
            get { return transaktionstyp; }
            set { SetPropertyValue("Transaktionstyp", ref transaktionstyp, value); }
        }

        [EntityContext(typeof(AbrechnungsbelegContext))]
        [FibuExport("Abrechnungsbeleg")]
        [Association]
        public InvoiceCase Abrechnungsbeleg
        {
            get { return abrechnungsbeleg; }
            set { SetPropertyValue("Abrechnungsbeleg", ref abrechnungsbeleg, value); }
        }

        /// <summary>
        /// For types other than Rechnung and Nachberechnung the amounts come from the invoice case:
        /// Total 250 and CoPayment 15 give Betrag -250 and Eigenanteil 15, and by the sum rule
        /// BetragOhneEigenanteil -235. Clearing the invoice case zeroes both. Transaktionstyp is
        /// read at the time of the change, so it has to be set before the invoice case for this
        /// branch to apply.
        /// </summary>
        private void OnAbrechnungsbelegChanged()
        {
            if ((this.Transaktionstyp != Transaktionstyp.Rechnung) && (this.Transaktionstyp != Transaktionstyp.Nachberechnung))
            { 
                if (this.Abrechnungsbeleg != null)
                {
                    this.Betrag = this.Abrechnungsbeleg.Total * -1;
                    this.Eigenanteil = this.Abrechnungsbeleg.CoPayment;
                }
                else
                {
                    this.Betrag = 0;
                    this.Eigenanteil = 0;
                }
            }

            if (Korrekturbeleg != null)
            {
                Korrekturbeleg.NeuBerechnen();
            }
        }

        [Association]
        public Korrekturbeleg Korrekturbeleg
        {
            get { return korrekturbeleg; }
            set { SetPropertyValue("Korrekturbeleg", ref korrekturbeleg, value); }
        }

        [Association]
        public Auszahlungsbeleg Auszahlungsbeleg
        {
            get { return auszahlungsbeleg; }
            set { SetPropertyValue("Auszahlungsbeleg", ref auszahlungsbeleg, value); }
        }

        /// <summary>
        /// Stored as a one-character string through EnumStringValueConverter, hence Size(1).
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<AccountType>))]
        [Persistent("Abrechnungstyp")]
        [Size(1)]
        public AccountType Abrechnungstyp
        {
            get { return abrechnungstyp; }
            set { SetPropertyValue("Abrechnungstyp", ref abrechnungstyp, value); }
        }

        /// <summary>
        /// New objects start as a Korrektur booked today with no value date; base defaults run
        /// first, so these assignments win over any base values for the same fields.
        /// </summary>
        protected override void Default()
        {
            base.Default();

            this.Buchungsdatum = DateTime.Today;
            this.Valutadatum = null;
            this.Transaktionstyp = Transaktionstyp.Korrektur;
        }

        /// <summary>
        /// Appends one CSV line of the FibuExport-marked properties in the platform's default
        /// encoding; call ExportHeader first, because it overwrites the file.
        /// </summary>
        public void Export(string fileName)
        {
            File.AppendAllText(fileName, this.ToCSV<FibuExportAttribute>() + Environment.NewLine, Encoding.Default);
        }

        public void ExportHeader(string fileName)
        {
            // Creates or overwrites the file with only the header line, discarding any rows
            // written earlier.
            File.WriteAllText(fileName, this.ToCSVHeader<FibuExportAttribute>() + Environment.NewLine, Encoding.Default);
        }

        /// <summary>
        /// Returns and stores the value date. Korrektur transactions use the invoice due date when
        /// the document date is on or before it. Failing that, they use the next payout date if it
        /// is not in the past, and otherwise the next working day from auszahlungsDatum or, without
        /// it, from this week's Thursday. Every other type takes the due date, or null when there
        /// is no invoice case or invoice.
        /// </summary>
        public DateTime? SetValutadatum(DateTime? auszahlungsDatum)
        {
            logger.Debug($"Transaktion: '{this}', Abrechnungsbeleg: '{Abrechnungsbeleg}', Rechnung: '{Abrechnungsbeleg?.Invoice}', Fälligkeitsdatum: '{Abrechnungsbeleg?.Invoice?.DueDate}'");

            if (Transaktionstyp == Transaktionstyp.Korrektur)
            {
                logger.Debug($"Transaktion: '{this}', SetValutadatum - Korrekturbeleg: '{Korrekturbeleg}'");

                // Lifted comparison: a missing invoice case, invoice or due date makes it false,
                // so such transactions fall through to the payout-date branch.
                if (Belegdatum <= Abrechnungsbeleg?.Invoice?.GetFaelligkeitsdatum())
                {
                    Valutadatum = Abrechnungsbeleg?.Invoice?.GetFaelligkeitsdatum();
                }
                else
                {
                    DateTime? tmpDate = Abrechnungsbeleg?.Invoice?.GetNaechstesAuszahlungsdatum();

                    // A payout date before today is discarded; a null payout date also fails this
                    // comparison, so Valutadatum is set to null here and then replaced below.
                    if (tmpDate < DateTime.Today)
                    {
                        tmpDate = null;
                    }
                    else
                    {
                        Valutadatum = tmpDate;
                    }

                    if (!tmpDate.HasValue)
                    {
                        if (auszahlungsDatum == null)
                        {
                            // Thursday of the current week (BeginOfWeek gives its Monday).
                            var tmpDate2 = DateTimeExtensions.BeginOfWeek(DateTime.Today).AddDays(DayOfWeek.Thursday - DayOfWeek.Monday);

                            // Working days are determined with the Schleswig-Holstein holiday
                            // calendar in both branches.
                            var feiertagskalender = new Feiertagskalender(Bundesland.Schleswig_Holstein);
                            Valutadatum = feiertagskalender.GetNaechsterArbeitstag(tmpDate2);
                        }
                        else
                        {
                            var feiertagskalender = new Feiertagskalender(Bundesland.Schleswig_Holstein);
                            Valutadatum = feiertagskalender.GetNaechsterArbeitstag(auszahlungsDatum.Value);
                        }
                    }
                }
            }
            else
            {
                Valutadatum = Abrechnungsbeleg?.Invoice?.GetFaelligkeitsdatum();
            }

            logger.Debug($"Transaktion: '{this}', SetValutadatum - Valutadatum: '{Valutadatum}'");
            return Valutadatum;
        }

        /// <summary>
        /// Only Belegdatum, Abrechnungsbeleg, the three amounts and Transaktionstyp are locked;
        /// Buchungstext, Hinweis and the other dates stay editable. The check runs on load, so an
        /// ExportId set during the current session takes effect only after the next load.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (!string.IsNullOrEmpty(ExportId))
            {
                SetPropertyReadOnly("Belegdatum", true);
                SetPropertyReadOnly("Abrechnungsbeleg", true);
                SetPropertyReadOnly("Betrag", true);
                SetPropertyReadOnly("Eigenanteil", true);
                SetPropertyReadOnly("BetragOhneEigenanteil", true);
                SetPropertyReadOnly("Transaktionstyp", true);
            }
        }
    }

    /// <summary>
    /// Suggests earlier Buchungstext values of transactions that have a Korrekturbeleg, limited to
    /// the window from three months before the latest Buchungsdatum among them; a latest booking
    /// date D keeps entries dated D minus three months or later.
    /// </summary>
    [NonPersistent]
    public class BuchungstextAutoCompleteContext : AutoCompleteContext
    {
        public BuchungstextAutoCompleteContext(Session session)
            : base(session)
        {
            var tmpQuery = new XPQuery<Transaktion>(this.Session).Where(t => t.Korrekturbeleg != null);
            DateTime? maxDate = tmpQuery.Max(t => (DateTime?)t.Buchungsdatum);

            // Max returns null when no such transaction exists; null compared with MinValue is
            // false, so the unrestricted query is used.
            if (maxDate > DateTime.MinValue)
            {
                this.Query =
                    new XPQuery<Transaktion>(this.Session, false)
                    .Where(t => t.Korrekturbeleg != null && t.Buchungsdatum >= maxDate.Value.AddMonths(-3))
                    .Select(t => t.Buchungstext);
                return;
            }

            this.Query =
                new XPQuery<Transaktion>(this.Session, false)
                .Where(t => t.Korrekturbeleg != null)
                .Select(t => t.Buchungstext);
        }
    }

    /// <summary>
    /// Same pattern as BuchungstextAutoCompleteContext, offering earlier Hinweis values from
    /// transactions with a Korrekturbeleg.
    /// </summary>
    [NonPersistent]
    public class HinweisAutoCompleteContext : AutoCompleteContext
    {
        public HinweisAutoCompleteContext(Session session)
            : base(session)
        {
            var tmpQuery = new XPQuery<Transaktion>(this.Session).Where(t => t.Korrekturbeleg != null);
            DateTime? maxDate = tmpQuery.Max(t => (DateTime?)t.Buchungsdatum);

            if (maxDate > DateTime.MinValue)
            {
                this.Query =
                    new XPQuery<Transaktion>(this.Session, false)
                    .Where(t => t.Korrekturbeleg != null && t.Buchungsdatum >= maxDate.Value.AddMonths(-3))
                    .Select(t => t.Hinweis);
                return;
            }

            this.Query =
                new XPQuery<Transaktion>(this.Session, false)
                .Where(t => t.Korrekturbeleg != null)
                .Select(t => t.Hinweis);
        }
    }
}
