/*
 * Represents one imported prescription document as a non-persistent object graph. It holds
 * references to Rezeptkopf, Katalog, Heilmittelliste and Diagnose entities, which carry the
 * detailed data. It also has three enum status fields and strings for user, session ID, error text
 * and the PDF417 barcode content. Every setter goes through the base class's SetPropertyValue. The
 * nested entities are never created here, so whoever fills the document must construct and assign
 * them.
 */
using System.Xml.Serialization;
using DevExpress.Xpo;
using sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import
{
    /// <summary>
    /// Zugangsklasse
    /// </summary>
    [NonPersistent]
    public class Dokument : sytevel.Common.Core.Xpo.DBEntity
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="session"></param>
        public Dokument(Session session) : base(session)
        { }

        /// <summary>
        /// Like Unterschrift and Fehlerstatus, this property names an EnumStringValueConverter in
        /// its ValueConverter attribute; the converter's generic argument must follow if the
        /// property's enum type is changed.
        /// </summary>
        private Klassifikation klassifikation;
        /// <summary>
        /// Heilmittelverordnung: speziell für Ärzte, die kein Datenblatt anfordern können (als Vorbereitung für eAU)
        /// Blanko: Praxisstempel fehlt
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Klassifikation>))]
        public Klassifikation Klassifikation
        {
            get { return klassifikation; }
            set { SetPropertyValue(nameof(Klassifikation), ref klassifikation, value); }
        }

        /// <summary>
        /// A plain string set by the caller; nothing here reads it from the current login.
        /// </summary>
        private string user;
        /// <summary>
        /// Name des angemeldeten Benutzers (Kassenbuch/ Verordnungsblatt)
        /// </summary>
        [NonPersistent]
        public string User
        {
            get { return user; }
            set { SetPropertyValue(nameof(User), ref user, value); }
        }

        /// <summary>
        /// Kept as text with no format or length check before it is stored.
        /// </summary>
        private string sessionID;
        /// <summary>
        /// gibt Clearingstelle dem einzelnen Klienten zur Kommunikation retour
        /// Rückgabe bei Neueintrag
        /// </summary>
        [NonPersistent]
        public string SessionID
        {
            get { return sessionID; }
            set { SetPropertyValue(nameof(SessionID), ref sessionID, value); }
        }

        /// <summary>
        /// The getter returns null until an entity is assigned, and the same holds for Katalog,
        /// Heilmittelliste and Diagnose, so readers must check before using their fields.
        /// </summary>
        private Rezeptkopf rezeptKopf;
        /// <summary>
        /// Rezeptkopf
        /// </summary>
        [NonPersistent]
        public Rezeptkopf RezeptKopf
        {
            get { return rezeptKopf; }
            set { SetPropertyValue(nameof(RezeptKopf), ref rezeptKopf, value); }
        }

        private Katalog katalog;
        /// <summary>
        ///  Heilmittelkatalog
        /// </summary>
        [NonPersistent]
        public Katalog Katalog
        {
            get { return katalog; }
            set { SetPropertyValue(nameof(Katalog), ref katalog, value); }
        }

        private Heilmittelliste heilmittelliste;
        /// <summary>
        /// Heilmittelverordnungsliste
        /// </summary>
        [NonPersistent]
        public Heilmittelliste Heilmittelliste
        {
            get { return heilmittelliste; }
            set { SetPropertyValue(nameof(Heilmittelliste), ref heilmittelliste, value); }
        }

        private Diagnose diagnose;
        /// <summary>
        /// Diagnose
        /// </summary>
        [NonPersistent]
        public Diagnose Diagnose
        {
            get { return diagnose; }
            set { SetPropertyValue(nameof(Diagnose), ref diagnose, value); }
        }

        private Unterschrift unterschrift;
        /// <summary>
        /// Unterschrift
        /// 0: Patient nicht unterschrieben
		/// 1: Arzt nicht unterschrieben
		/// 2: Patient und Arzt unterschrieben
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Unterschrift>))]
        public Unterschrift Unterschrift
        {
            get { return unterschrift; }
            set { SetPropertyValue(nameof(Unterschrift), ref unterschrift, value); }
        }

        /// <summary>
        /// Fehlerstatus and Fehlertext are independent; setting one neither sets nor clears the
        /// other.
        /// </summary>
        private Fehlerstatus fehlerstatus;
        /// <summary>
        /// Fehlerstatus
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Fehlerstatus>))]
        public Fehlerstatus Fehlerstatus
        {
            get { return fehlerstatus; }
            set { SetPropertyValue(nameof(Fehlerstatus), ref fehlerstatus, value); }
        }

        private string fehlertext;
        /// <summary>
        /// Fehlertext
        /// </summary>
        [NonPersistent]
        public string Fehlertext
        {
            get { return fehlertext; }
            set { SetPropertyValue(nameof(Fehlertext), ref fehlertext, value); }
        }

        /// <summary>
        /// This is the only property of the class with an XmlElement attribute, and the element
        /// name it gives is spelled exactly like the property.
        /// </summary>
        private string pdf417;
        /// <summary>
        /// PDF417-Barcode
        /// </summary>
        [NonPersistent, XmlElement(ElementName = "PDF417")]
        public string PDF417
        {
            get { return pdf417; }
            set { SetPropertyValue(nameof(PDF417), ref pdf417, value); }
        }
    }
}
