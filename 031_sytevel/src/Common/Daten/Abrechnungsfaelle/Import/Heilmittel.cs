using System.Xml.Serialization;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import
{
    /// <summary>
    /// One prescribed remedy line. Zeile is read from the XML attribute "Zeile" rather than an
    /// element, and orders several lines on one form.
    /// </summary>
    [NonPersistent]
    public class Heilmittel : DBEntity
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="session"></param>
        public Heilmittel(Session session) : base(session)
        { }

        private int zeile;
        /// <summary>
        /// AttributeName = Zeile
        /// mehrere "Kapitel" auf einem Bedruckstoff
        /// Ordnungsnummer
        /// </summary>
        [NonPersistent, XmlAttribute(AttributeName = "Zeile")]
        public int Zeile
        {
            get { return zeile; }
            set { SetPropertyValue(nameof(Zeile), ref zeile, value); }
        }

        /// <summary>
        /// Nullable, so a missing quantity stays null instead of becoming 0, unlike EinheitenProTag
        /// and ZeitintervalleProEinheit.
        /// </summary>
        private int? menge;
        /// <summary>
        /// tatsächlich verordnete Menge
        /// 90: , max. 90 Einheiten je Verordnung
        /// </summary>
        [NonPersistent]
        public int? Menge
        {
            get { return menge; }
            set { SetPropertyValue(nameof(Menge), ref menge, value); }
        }

        private string behandlung;
        /// <summary>
        /// Heilmittel
        /// </summary>
        [NonPersistent]
        public string Behandlung
        {
            get { return behandlung; }
            set { SetPropertyValue(nameof(Behandlung), ref behandlung, value); }
        }

        private string frequenz;
        /// <summary>
        /// Frequenz (zB: 3-mal in der Woche)
        /// "1/Woche" - nur Ergotherapie / Logopädie / Physiotherapie; Ohne 2econ für NICHT-00-Ärzte (außer 2766: Maximal 1/Woche)
        /// </summary>
        [NonPersistent]
        public string Frequenz
        {
            get { return frequenz; }
            set { SetPropertyValue(nameof(Frequenz), ref frequenz, value); }
        }

        private int einheitenProTag;
        /// <summary>
        /// verordnete Einheiten/Tag
        /// 3: , Einheiten/Tag (1 Einheit = bei Landapotheken 1 Tablette, bei Stadtapotheken = TAN für alle anderen Mittel)
        /// </summary>
        [NonPersistent]
        public int EinheitenProTag
        {
            get { return einheitenProTag; }
            set { SetPropertyValue(nameof(EinheitenProTag), ref einheitenProTag, value); }
        }

        private int zeitintervalleProEinheit;
        /// <summary>
        /// nur 1 !
        /// </summary>
        [NonPersistent]
        public int ZeitintervalleProEinheit
        {
            get { return zeitintervalleProEinheit; }
            set { SetPropertyValue(nameof(ZeitintervalleProEinheit), ref zeitintervalleProEinheit, value); }
        }
    }
}
