/*
 * Records one search request as a persistent row in the "HPNSuchanfrage" table. It stores when and
 * for which registration number the search ran, who sent it from which client, and the form type.
 * It also keeps the search term, the result text and the number of hits. New objects get the
 * current time in Default, and the caption combines that time with the registration number. Only
 * the search term has a validation rule.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

namespace sytevel.Common.Stammdatendienst.Model
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ObjectTypes.HPN_SUCHANFRAGE)]
    public class HPNSuchanfrage : HPNSuchanfrageBase
    {
        #region Static Fields

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor(s)

        public HPNSuchanfrage(Session session) : base(session) { }

        #endregion

        #region Meta-Data

        /// <summary>
        /// The search term is the only property given a rule; the other fields are not validated
        /// here.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<HPNSuchanfrage> builder)
        {
            builder.Property(x => x.Suchbegriff)
                    .Required(false, (p, x) => string.Format("Bitte geben Sie einen Suchbegriff an."));
        }

        #endregion

        #region Persistent Properties

        /// <summary>
        /// Filled with the local current time by Default when the object is created.
        /// </summary>
        DateTime datum;
        [Persistent("Datum")]
        public DateTime Datum
        {
            get { return datum; }
            set { SetPropertyValue("Datum", ref datum, value); }
        }

        /// <summary>
        /// Size(5) limits the stored column to five characters.
        /// </summary>
        string registrierNummer;
        [Persistent("RegistrierNummer"), Size(5)]
        public string RegistrierNummer
        {
            get { return registrierNummer; }
            set { SetPropertyValue("RegistrierNummer", ref registrierNummer, value); }
        }

        string benutzerName;
        [Persistent("BenutzerName"), Size(255)]
        public string BenutzerName
        {
            get { return benutzerName; }
            set { SetPropertyValue("BenutzerName", ref benutzerName, value); }
        }

        /// <summary>
        /// Stores the name of the client the request came from, up to 255 characters.
        /// </summary>
        string client;
        [Persistent("Client"), Size(255)]
        public string Client
        {
            get { return client; }
            set { SetPropertyValue("Client", ref client, value); }
        }

        Muster muster;
        [Persistent("Muster")]
        public Muster Muster
        {
            get { return muster; }
            set { SetPropertyValue("Muster", ref muster, value); }
        }

        string suchbegriff;
        /// <summary>
        /// SizeAttribute.Unlimited maps to an unbounded text column, so long search terms are not
        /// cut off.
        /// </summary>
        [Persistent("Suchbegriff"), Size(SizeAttribute.Unlimited)]
        public string Suchbegriff
        {
            get { return suchbegriff; }
            set { SetPropertyValue("Suchbegriff", ref suchbegriff, value); }
        }

        /// <summary>
        /// Holds the result as one unbounded text; ErgebnisAnzahl below keeps the hit count
        /// separately, so the two have to be set together.
        /// </summary>
        string ergebnis;
        [Persistent("Ergebnis"), Size(SizeAttribute.Unlimited)]
        public string Ergebnis
        {
            get { return ergebnis; }
            set { SetPropertyValue("Ergebnis", ref ergebnis, value); }
        }

        int ergebnisAnzahl;
        [Persistent("ErgebnisAnzahl")]
        public int ErgebnisAnzahl
        {
            get { return ergebnisAnzahl; }
            set { SetPropertyValue("ErgebnisAnzahl", ref ergebnisAnzahl, value); }
        }

        #endregion

        #region Calculated Properties

        #endregion

        #region Custom Methods

        /// <summary>
        /// base.Default() runs first, then Datum is set to DateTime.Now, which is local time rather
        /// than UTC.
        /// </summary>
        protected override void Default()
        {
            base.Default();

            Datum = DateTime.Now;
        }

        /// <summary>
        /// For example "Suchanfrage vom 01.02.2020 10:00:00 für 12345"; string.Format renders Datum
        /// in the current culture.
        /// </summary>
        protected override string GetCaption() { return string.Format("Suchanfrage vom {0} für {1}", Datum, RegistrierNummer); }

        #endregion
    }
}
