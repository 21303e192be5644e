/*
 * Persistent payout receipt holding payer and payee bank data, the total amount, the payout date,
 * a creditor company and linked transactions. Its Belegnummer is derived rather than entered:
 * changes to ExterneId or Wirtschaftsjahr call BuildBelegnummer, which composes the number from
 * both once each has a usable value. Outside code can read Belegnummer but cannot set it, because
 * its setter is protected.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Abrechnungsdienst.Model.Jobs;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using System;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [Persistent("Auszahlungsbeleg")]
    public class Auszahlungsbeleg : DBEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<Auszahlungsbeleg> builder)
        {
        }

        public Auszahlungsbeleg(Session session) : base(session) { }

        [Persistent("Belegnummer")]
        [Size(20)]
        public string Belegnummer
        {
            get { return belegnummer; }
            // Written only from inside the class hierarchy; in this class, only BuildBelegnummer
            // writes it.
            protected set { SetPropertyValue("Belegnummer", ref belegnummer, value); }
        }

        [Persistent("ExterneId")]
        public long ExterneId
        {
            get { return externeId; }
            set { SetPropertyValue("ExterneId", ref externeId, value); }
        }
        /// <summary>
        /// Either input change retries the build, so the order in which ExterneId and
        /// Wirtschaftsjahr are set does not matter, and whichever is set second produces the
        /// number.
        /// </summary>
        void OnExterneIdChanged()
        {
            BuildBelegnummer();
        }

        [Persistent("Wirtschaftsjahr")]
        public int Wirtschaftsjahr
        {
            get { return wirtschaftsjahr; }
            set { SetPropertyValue("Wirtschaftsjahr", ref wirtschaftsjahr, value); }
        }
        void OnWirtschaftsjahrChanged()
        {
            BuildBelegnummer();
        }

        [Persistent("Kontonummer")]
        [Size(10)]
        public string Kontonummer
        {
            get { return kontonummer; }
            set { SetPropertyValue("Kontonummer", ref kontonummer, value); }
        }

        [Persistent("Gesamtbetrag")]
        public decimal Gesamtbetrag
        {
            get { return gesamtbetrag; }
            set { SetPropertyValue("Gesamtbetrag", ref gesamtbetrag, value); }
        }

        /// <summary>
        /// Stored as a SQL date column, so no time of day is kept; null means no payout date is
        /// recorded.
        /// </summary>
        [Persistent("Auszahlungsdatum")]
        [DbType("date")]
        public DateTime? Auszahlungsdatum
        {
            get { return auszahlungsdatum; }
            set { SetPropertyValue("Auszahlungsdatum", ref auszahlungsdatum, value); }
        }

        [Persistent("AuftraggeberBIC")]
        [Size(11)]
        public string AuftraggeberBIC
        {
            get { return auftraggeberBIC; }
            set { SetPropertyValue("AuftraggeberBIC", ref auftraggeberBIC, value); }
        }

        [Persistent("AuftraggeberIBAN")]
        [Size(27)]
        public string AuftraggeberIBAN
        {
            get { return auftraggeberIBAN; }
            set { SetPropertyValue("AuftraggeberIBAN", ref auftraggeberIBAN, value); }
        }

        [Persistent("Auftraggeber")]
        [Size(35)]
        public string Auftraggeber
        {
            get { return auftraggeber; }
            set { SetPropertyValue("Auftraggeber", ref auftraggeber, value); }
        }

        [Persistent("EmpfaengerBIC")]
        [Size(11)]
        public string EmpfaengerBIC
        {
            get { return empfaengerBIC; }
            set { SetPropertyValue("EmpfaengerBIC", ref empfaengerBIC, value); }
        }

        [Persistent("EmpfaengerIBAN")]
        [Size(27)]
        public string EmpfaengerIBAN
        {
            get { return empfaengerIBAN; }
            set { SetPropertyValue("EmpfaengerIBAN", ref empfaengerIBAN, value); }
        }

        [Persistent("Empfaenger")]
        [Size(35)]
        public string Empfaenger
        {
            get { return empfaenger; }
            set { SetPropertyValue("Empfaenger", ref empfaenger, value); }
        }




        /// <summary>
        /// Association collection of Transaktion records; XPO resolves the link through the
        /// matching association on Transaktion.
        /// </summary>
        [Association]
        public XPCollection<Transaktion> Transaktionen => GetCollection<Transaktion>("Transaktionen");


        /// <summary>
        /// Creditor company of this payout, stored as an XPO association to Company.
        /// </summary>
        [Association]
        public Company Kreditor
        {
            get { return kreditor; }
            set { SetPropertyValue("Kreditor", ref kreditor, value); }
        }



        protected override void Default()
        {
            base.Default();

            var einstellungen = Einstellungen.GetEinstellungen(Session);
        }

        /// <summary>
        /// Builds "19", then the year offset from 2010 padded to two digits, then ExterneId padded
        /// to four digits. For example, Wirtschaftsjahr 2023 and ExterneId 57 give offset 13 and
        /// the number 19130057. PadLeft never truncates, so an ExterneId of 123456 yields ten
        /// characters. Years before 2010, or an ExterneId of 0, leave the current Belegnummer
        /// untouched.
        /// </summary>
        private void BuildBelegnummer()
        {
            if (Wirtschaftsjahr >= 2010 && ExterneId != 0)
            {
                var belegNummerSub = Wirtschaftsjahr - 2010;
                Belegnummer = $"19{belegNummerSub.ToString().PadLeft(2, '0')}{ExterneId.ToString().PadLeft(4, '0')}";
            }
        }

        private string belegnummer;
        private long externeId;
        private int wirtschaftsjahr;
        private string kontonummer;
        private decimal gesamtbetrag;
        private DateTime? auszahlungsdatum;
        private string auftraggeberBIC;
        private string auftraggeberIBAN;
        private string auftraggeber;
        private string empfaengerBIC;
        private string empfaengerIBAN;
        private string empfaenger;
        private Company kreditor;
    }
}
