/*
 * Holds the header data of an imported prescription. This covers the patient's name, birth date
 * and address, the insurer and insured-person identifiers, the prescriber identifiers, the issue
 * date and a block of accident-insurance fields. All values are plain strings or non-nullable
 * DateTime fields written through SetPropertyValue. There is no validation or conversion, so
 * whatever the import supplies is kept as given. With no XmlElement attributes, XmlSerializer
 * would use the property names, such as Strasse and PLZ, as element names.
 */
using System;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import
{
    /// <summary>
    /// Kapselung für den Rezeptkopf
    /// </summary>
    [NonPersistent]
    public class Rezeptkopf : DBEntity
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="session"></param>
        public Rezeptkopf(Session session) : base(session)
        { }

        /// <summary>
        /// Name and Vorname are stored separately; nothing here joins them or checks that either is
        /// filled.
        /// </summary>
        private string name;
        /// <summary>
        /// Familienname
        /// </summary>
        [NonPersistent]
        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        private string vorname;
        /// <summary>
        ///  Vorname
        /// </summary>
        [NonPersistent]
        public string Vorname
        {
            get { return vorname; }
            set { SetPropertyValue(nameof(Vorname), ref vorname, value); }
        }

        /// <summary>
        /// Non-nullable, so an unknown birth date reads as DateTime.MinValue, and an age computed
        /// from an unset value would start from year 1.
        /// </summary>
        private DateTime geburtsdatum;
        /// <summary>
        /// Geburtsdatum
        /// </summary>
        [NonPersistent]
        public DateTime Geburtsdatum
        {
            get { return geburtsdatum; }
            set { SetPropertyValue(nameof(Geburtsdatum), ref geburtsdatum, value); }
        }

        /// <summary>
        /// Strasse, Land, PLZ and Ort are independent strings; the postcode is text, so it is never
        /// parsed as a number and any characters are kept.
        /// </summary>
        private string strasse;
        /// <summary>
        /// Straße
        /// </summary>
        [NonPersistent]
        public string Strasse
        {
            get { return strasse; }
            set { SetPropertyValue(nameof(Strasse), ref strasse, value); }
        }

        private string land;
        /// <summary>
        /// Land
        /// </summary>
        [NonPersistent]
        public string Land
        {
            get { return land; }
            set { SetPropertyValue(nameof(Land), ref land, value); }
        }

        private string plz;
        /// <summary>
        /// Postleitzahl
        /// </summary>
        [NonPersistent]
        public string PLZ
        {
            get { return plz; }
            set { SetPropertyValue(nameof(PLZ), ref plz, value); }
        }

        private string ort;
        /// <summary>
        /// Ort
        /// </summary>
        [NonPersistent]
        public string Ort
        {
            get { return ort; }
            set { SetPropertyValue(nameof(Ort), ref ort, value); }
        }

        /// <summary>
        /// The payer and insured-person identifiers are kept as text, so no length or check-digit
        /// rule is enforced here.
        /// </summary>
        private string kostentraegerkennung;
        /// <summary>
        /// Kostenträgerkennung
        /// </summary>
        [NonPersistent]
        public string Kostentraegerkennung
        {
            get { return kostentraegerkennung; }
            set { SetPropertyValue(nameof(Kostentraegerkennung), ref kostentraegerkennung, value); }
        }

        private string versichertennummer;
        /// <summary>
        /// Versichertennummer
        /// </summary>
        [NonPersistent]
        public string Versichertennummer
        {
            get { return versichertennummer; }
            set { SetPropertyValue(nameof(Versichertennummer), ref versichertennummer, value); }
        }

        /// <summary>
        /// A free string rather than an enum, so any status value passes through unchanged.
        /// </summary>
        private string status;
        /// <summary>
        /// Versicherungsstatuskennzeichen
        /// </summary>
        [NonPersistent]
        public string Status
        {
            get { return status; }
            set { SetPropertyValue(nameof(Status), ref status, value); }
        }

        /// <summary>
        /// Betriebsstaettennummer and Arztnummer are optional strings that stay null when the
        /// import does not supply them.
        /// </summary>
        private string betriebsstaettennummer;
        /// <summary>
        /// Betriebsstättennummer
        /// </summary>
        [NonPersistent]
        public string Betriebsstaettennummer
        {
            get { return betriebsstaettennummer; }
            set { SetPropertyValue(nameof(Betriebsstaettennummer), ref betriebsstaettennummer, value); }
        }

        private string arztnummer;
        /// <summary>
        /// Arztnummer
        /// </summary>
        [NonPersistent]
        public string Arztnummer
        {
            get { return arztnummer; }
            set { SetPropertyValue(nameof(Arztnummer), ref arztnummer, value); }
        }

        /// <summary>
        /// Issue date of the prescription; like the other DateTime fields here it has no null state
        /// and defaults to DateTime.MinValue.
        /// </summary>
        private DateTime datum;
        /// <summary>
        /// Ausstellungsdatum
        /// </summary>
        [NonPersistent]
        public DateTime Datum
        {
            get { return datum; }
            set { SetPropertyValue(nameof(Datum), ref datum, value); }
        }

        /// <summary>
        /// Unfallversicherungstraeger, Unfallbetrieb, WohnungVersicherter and Unfalltag form the
        /// accident block; nothing here requires them to be filled together or checks them against
        /// the other header fields.
        /// </summary>
        private string unfallversicherungstraeger;
        /// <summary>
        /// Unfallversicherungsträger
        /// </summary>
        [NonPersistent]
        public string Unfallversicherungstraeger
        {
            get { return unfallversicherungstraeger; }
            set { SetPropertyValue(nameof(Unfallversicherungstraeger), ref unfallversicherungstraeger, value); }
        }

        private string unfallbetrieb;
        /// <summary>
        /// Betrieb genau Kennzeichnung, Region
        /// </summary>
        [NonPersistent]
        public string Unfallbetrieb
        {
            get { return unfallbetrieb; }
            set { SetPropertyValue(nameof(Unfallbetrieb), ref unfallbetrieb, value); }
        }

        private string wohnungVersicherter;
        /// <summary>
        /// Wohnung des Versicherten
        /// </summary>
        [NonPersistent]
        public string WohnungVersicherter
        {
            get { return wohnungVersicherter; }
            set { SetPropertyValue(nameof(WohnungVersicherter), ref wohnungVersicherter, value); }
        }

        /// <summary>
        /// A prescription without an accident date carries DateTime.MinValue here, since the field
        /// cannot be null.
        /// </summary>
        private DateTime unfalltag;
        /// <summary>
        /// Unfalltag
        /// </summary>
        [NonPersistent]
        public DateTime Unfalltag
        {
            get { return unfalltag; }
            set { SetPropertyValue(nameof(Unfalltag), ref unfalltag, value); }
        }
    }
}
