/*
 * Persistent correction receipt that ties stored document bytes to an invoice, a batch and a set
 * of transactions, and keeps its open amount and edit locks in line with them. Setting
 * Rechnungsnummer looks up the matching Invoice and links it, and linking an Invoice writes back
 * Rechnungsnummer and derives Kundennummer. Editability comes in two layers: OnBenutzerTypChanged
 * unlocks four fields for operators, and UpdateReadOnlyProperties, which runs on load and whenever
 * Transaktionen changes, locks the invoice link once any transaction exists. BuildMetadata
 * declares the required fields and two instance rules that are checked during validation.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Client.Abrechnungsdienst;
using sytevel.Common.Abrechnungsdienst.Contract;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using System;
using System.Linq;
using sytevel.Client.Core.Xpo.Service;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [Persistent("Korrekturbeleg")]
    public class Korrekturbeleg : DBEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The client may be null, so BenutzerTyp is resolved from the service only when a
            // client exists and no type is known yet.
            var cachedService = CachedObjectServiceClient<IAbrechnungsdienstCachedService>.GetClient<AbrechnungsdienstServiceClient>();

            if (BenutzerTyp == BenutzerTyp.Unbekannt && cachedService != null)
            {
                // This assignment runs OnBenutzerTypChanged, which sets the four field locks.
                BenutzerTyp = cachedService.GetBenutzerTyp();
            }

            // Runs after the user type is set, so the lock that depends on transactions applies to
            // Rechnungsnummer last, on top of the user-type setting for that field.
            UpdateReadOnlyProperties();
        }

        /// <summary>
        /// Registers validation for the entity: seven required fields with German messages, plus
        /// two instance rules that look at other properties or at the session.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<Korrekturbeleg> builder)
        {
            builder.Property(x => x.Belegdatum).Required(
                (p, x) => "Bitte geben Sie ein Belegdatum an.");

            builder.Property(x => x.Archivnummer).Required(
                (p, x) => "Bitte geben Sie eine Archivnummer an.");

            builder.Property(x => x.Rechnungsnummer).Required(true,
                (p, x) => "Bitte geben Sie eine Rechnungsnummer an.");

            builder.Property(x => x.Gesamtbetrag).Required(
                (p, x) => "Bitte geben Sie einen Gesamtbetrag an.");

            builder.Property(x => x.Kundennummer).Required(
                (p, x) => "Bitte geben Sie eine Kundennummer an.");

            builder.Property(x => x.Dateiname).Required(
                (p, x) => "Bitte geben Sie einen Dateinamen an.");

            builder.Property(x => x.Stapel).Required(
                (p, x) => "Bitte geben Sie einen Stapel an.");

            //Bei abweichendem Gesamtbetrag ist ein Notizfeld pflicht
            builder.Property(x => x.Notizen).MatchesInstanceRule((p, x) =>
                {
                    // Fails only when the amount is flagged as deviating and Notizen is null or
                    // empty; a flagged receipt with any note text passes, and so does an unflagged
                    // one.
                    if (x.IsGesamtbetragAbweichend && string.IsNullOrEmpty(x.Notizen))
                    {
                        return false;
                    }
                    return true;
                },
                (p, x) => "Bitte geben Sie eine Begründung im Notizfeld ein.");

            //Die eingegebene Rechnungsnummer muss zu einer vorhandenen Rechnung passen
            builder.Property(x => x.Rechnungsnummer).MatchesInstanceRule((p, x) =>
                {
                    // An empty number passes this rule, because the separate required rule covers
                    // that case. Otherwise the number must equal the InvoiceNo of some Invoice in
                    // the session, and a null from FirstOrDefault fails the rule.
                    if (string.IsNullOrEmpty(x.Rechnungsnummer))
                    {
                        return true;
                    }

                    if (x.Session.Query<Invoice>().Where(inv => inv.InvoiceNo == x.Rechnungsnummer).FirstOrDefault() == null)
                    {
                        return false;
                    }
                    return true;
                },
                (p, x) => "Bitte geben Sie eine gültige Rechnungsnummer ein.");

        }

        public Korrekturbeleg(Session session) : base(session)
        {
            // Any add or remove in Transaktionen re-evaluates the invoice lock at once, without
            // waiting for a reload.
            Transaktionen.CollectionChanged += (s, e) => UpdateReadOnlyProperties();
        }

        [Persistent("Archivnummer")]
        [Size(11)]
        public string Archivnummer
        {
            get { return archivnummer; }
            set { SetPropertyValue("Archivnummer", ref archivnummer, value); }
        }

        [Persistent("Rechnungsnummer")]
        [Size(21)]
        public string Rechnungsnummer
        {
            get { return rechnungsnummer; }
            set { SetPropertyValue("Rechnungsnummer", ref rechnungsnummer, value); }
        }

        void OnRechnungsnummerChanged()
        {
            // An unknown number leaves Rechnung as it was, so a typed number and the linked
            // invoice can differ until validation rejects the number.
            var invoice = Session.Query<Invoice>().Where(rg => rg.InvoiceNo == Rechnungsnummer).FirstOrDefault();

            if (invoice != null)
            {
                Rechnung = invoice;
            }
        }

        [Persistent("Belegdatum")]
        [DbType("date")]
        public DateTime Belegdatum
        {
            get { return belegdatum; }
            set { SetPropertyValue("Belegdatum", ref belegdatum, value); }
        }

        //Gesamtbetrag lt. Beleg, bei abweichendem Wert muss ein Notizfeld ausgefüllt werden
        [Persistent("Gesamtbetrag")]
        public decimal Gesamtbetrag
        {
            get { return gesamtbetrag; }
            set { SetPropertyValue("Gesamtbetrag", ref gesamtbetrag, value); }
        }
        void OnGesamtbetragChanged()
        {
            // Recomputes OffenerBetrag from the new total and the current transactions.
            NeuBerechnen();
        }

        [Persistent("OffenerBetrag")]
        public decimal OffenerBetrag
        {
            get { return this.offenerBetrag; }
            set { SetPropertyValue("OffenerBetrag", ref offenerBetrag, value); }
        }

        [Persistent("Kundennummer")]
        [Size(10)]
        public string Kundennummer
        {
            get { return kundennummer; }
            set { SetPropertyValue("Kundennummer", ref kundennummer, value); }
        }

        [Persistent("Dateiname")]
        [Size(255)]
        public string Dateiname
        {
            get { return dateiname; }
            set { SetPropertyValue("Dateiname", ref dateiname, value); }
        }

        [Persistent("StapelPosition")]
        public int StapelPosition
        {
            get { return stapelPosition; }
            set { SetPropertyValue("StapelPosition", ref stapelPosition, value); }
        }

        [Persistent("SeitenAnzahl")]
        public int SeitenAnzahl
        {
            get { return seitenAnzahl; }
            set { SetPropertyValue("SeitenAnzahl", ref seitenAnzahl, value); }
        }

        [Persistent("Dokument")]
        public byte[] Dokument
        {
            get { return dokument; }
            set { SetPropertyValue("Dokument", ref dokument, value); }
        }

        [ValidationGroup("IsGesamtbetragAbweichend")]
        [Persistent("Notizen")]
        [Size(SizeAttribute.Unlimited)]
        public string Notizen
        {
            get { return notizen; }
            set { SetPropertyValue("Notizen", ref notizen, value); }
        }

        [Persistent("ExterneId")]
        [Size(32)]
        public string ExterneId
        {
            get { return externeId; }
            set { SetPropertyValue("ExterneId", ref externeId, value); }
        }

        [ValidationGroup("Notizen")]
        [Persistent("IsGesamtbetragAbweichend")]
        public bool IsGesamtbetragAbweichend
        {
            get { return isGesamtbetragAbweichend; }
            set { SetPropertyValue("IsGesamtbetragAbweichend", ref isGesamtbetragAbweichend, value); }
        }

        [ValidationGroup("Archivnummer", "Kundennummer", "Rechnungsnummer", "Belegdatum", "Gesamtbetrag")]
        [NonPersistent]
        public BenutzerTyp BenutzerTyp
        {
            get { return benutzerTyp; }
            set { SetPropertyValue("BenutzerTyp", ref benutzerTyp, value); }
        }

        protected void OnBenutzerTypChanged()
        {
            //Die folgenden Properties sollen abhängig vom Benutzertyp UI seitig bearbeitbar sein:
            //Archivnummer, Kundennummer, Rechnungsnummer, Gesamtbetrag
            if (BenutzerTyp == BenutzerTyp.Operator)
            {
                SetPropertyReadOnly("Archivnummer", false);
                SetPropertyReadOnly("Kundennummer", false);
                SetPropertyReadOnly("Gesamtbetrag", false);
                SetPropertyReadOnly("Rechnungsnummer", false);
            }
            else
            {
                SetPropertyReadOnly("Archivnummer", true);
                SetPropertyReadOnly("Kundennummer", true);
                SetPropertyReadOnly("Gesamtbetrag", true);
                SetPropertyReadOnly("Rechnungsnummer", true);
            }
        }


        /// <summary>
        /// Changes to this collection drive UpdateReadOnlyProperties through the handler registered
        /// in the constructor.
        /// </summary>
        [Association]
        public XPCollection<Transaktion> Transaktionen => GetCollection<Transaktion>("Transaktionen");


        [EntityContext(typeof(RechnungContext))]
        [Association]
        public Invoice Rechnung
        {
            get { return rechnung; }
            set { SetPropertyValue("Rechnung", ref rechnung, value); }
        }

        /// <summary>
        /// Writes the invoice number back and builds Kundennummer as "6" plus characters two to
        /// five of InvoiceNo; for example, InvoiceNo R12345 gives 61234. This requires an InvoiceNo
        /// of at least five characters whenever Rechnung is set. Clearing Rechnung sets
        /// Rechnungsnummer to null and Kundennummer to an empty string.
        /// </summary>
        void OnRechnungChanged()
        {
            Rechnungsnummer = Rechnung?.InvoiceNo;
            Kundennummer = Rechnung != null ? string.Format("6{0}", Rechnung?.InvoiceNo.Substring(1, 4)) : string.Empty;
        }

        [EntityContext(typeof(StapelContext))]
        [Association]
        public Stapel Stapel
        {
            get { return stapel; }
            set { SetPropertyValue("Stapel", ref stapel, value); }
        }

        protected override void Default()
        {
            // BenutzerTyp starts as Unbekannt, the value that OnLoaded treats as not yet resolved.
            base.Default();
            Gesamtbetrag = 0;
            OffenerBetrag = 0;
            IsGesamtbetragAbweichend = false;
            BenutzerTyp = BenutzerTyp.Unbekannt;
        }

        /// <summary>
        /// OffenerBetrag is Gesamtbetrag plus the sum of each transaction's BetragOhneEigenanteil.
        /// For example, Gesamtbetrag 100 with transactions of -30 and -20 gives 50; with no
        /// transactions it equals Gesamtbetrag.
        /// </summary>
        public void NeuBerechnen()
        {
            OffenerBetrag = Gesamtbetrag + Transaktionen.Sum(t => t.BetragOhneEigenanteil);
        }

        private string archivnummer;
        private string rechnungsnummer;
        private DateTime belegdatum;
        private decimal gesamtbetrag;
        private decimal offenerBetrag;
        private string kundennummer;
        private string dateiname;
        private int stapelPosition;
        private int seitenAnzahl;
        private byte[] dokument;
        private string notizen;
        private string externeId;
        private bool isGesamtbetragAbweichend;
        private BenutzerTyp benutzerTyp;
        private Invoice rechnung;
        private Stapel stapel;

        /// <summary>
        /// Caption text built by GetCaption on first request; it is not persisted.
        /// </summary>
        string caption;


        /// <summary>
        /// Once transactions are linked, the invoice link is frozen so it cannot drift away from
        /// them. With no transactions left, it becomes editable again as far as the user type allows.
        /// </summary>
        private void UpdateReadOnlyProperties()
        {
            // A count above zero means at least one transaction is linked, so both the number and
            // the reference are locked regardless of user type.
            if (Transaktionen.Count > 0)
            {
                SetPropertyReadOnly("Rechnungsnummer", true);
                SetPropertyReadOnly("Rechnung", true);
            }
            else
            {
                // With no transactions, Rechnungsnummer follows the user type as in
                // OnBenutzerTypChanged, while the Rechnung reference stays editable for every user
                // type.
                SetPropertyReadOnly("Rechnungsnummer", BenutzerTyp != BenutzerTyp.Operator);
                SetPropertyReadOnly("Rechnung", false);
            }
        }

        protected override string GetCaption()
        {
            // The caption is built once and then reused. If no Company has a DebitAccount equal to
            // Kundennummer, the placeholders stay empty and the text holds only spaces,
            // parentheses and a slash; that text is still non-empty, so it is cached.
            if (string.IsNullOrEmpty(caption))
            {
                var krediditor = Session.Query<Company>().Where(c => c.DebitAccount == Kundennummer).FirstOrDefault();
                caption = $"{krediditor?.InstitutionNo} {krediditor?.Caption} ({krediditor?.DebitAccount}/{krediditor?.Register})";
            }
            return caption;
        }

    }
}
