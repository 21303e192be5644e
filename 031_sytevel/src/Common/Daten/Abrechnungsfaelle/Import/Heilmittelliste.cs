/*
 * Groups the prescribed remedies of a document: a lazily created collection of Heilmittel rows
 * plus list-wide values for therapy type, duration per unit, quantity, frequency and the Rp text.
 * The scalar properties are written through SetPropertyValue. The collection has no setter and is
 * filled by adding items to the instance the getter returns.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import
{
    [NonPersistent]
    public class Heilmittelliste : DBEntity
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="session"></param>
        public Heilmittelliste(Session session) : base(session)
        { }

        /// <summary>
        /// Created on first access with this object's Session and loadingEnabled set to false, so
        /// it never fetches Heilmittel from the data store and contains only what callers add.
        /// </summary>
        private XPCollection<Heilmittel> heilmittel;
        /// <summary>
        /// Heilmittel
        /// </summary>
        [NonPersistent]
        public XPCollection<Heilmittel> Heilmittel
        {
            get
            {
                if (heilmittel == null)
                {
                    heilmittel = new XPCollection<Heilmittel>(Session, false);
                }
                return heilmittel;
            }
        }

        private Therapie therapie;
        /// <summary>
        /// Therapieart
        /// 0: Behandlungsunterlagen
        /// n: Einzeltherapie n = 1, 2
        /// 1, - 99, Gruppentherapie n = 3, 4, - 99
        /// NULL: Sonstige
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Therapie>))]
        public Therapie Therapie
        {
            get { return therapie; }
            set { SetPropertyValue(nameof(Therapie), ref therapie, value); }
        }

        /// <summary>
        /// An unset duration reads as 0, since the int field has no other default.
        /// </summary>
        private int therapiedauer;
        /// <summary>
        /// Therapiedauer je Einheit (in Min)
        /// </summary>
        [NonPersistent]
        public int Therapiedauer
        {
            get { return therapiedauer; }
            set { SetPropertyValue(nameof(Therapiedauer), ref therapiedauer, value); }
        }

        /// <summary>
        /// Not nullable, unlike Heilmittel.Menge, so a missing quantity cannot be told apart from
        /// an explicit 0.
        /// </summary>
        private int menge;
        /// <summary>
        /// Menge nach behördlicher Schema
        /// MUSS zutreffen
        /// </summary>
        [NonPersistent]
        public int Menge
        {
            get { return menge; }
            set { SetPropertyValue(nameof(Menge), ref menge, value); }
        }

        private string frequenz;
        /// <summary>
        /// Frequenz nach behördlichem Schema
        /// </summary>
        [NonPersistent]
        public string Frequenz
        {
            get { return frequenz; }
            set { SetPropertyValue(nameof(Frequenz), ref frequenz, value); }
        }

        private string rp;
        /// <summary>
        /// Handelsnamen der Heilmittel/Rezeptur
        /// </summary>
        [NonPersistent]
        public string Rp
        {
            get { return rp; }
            set { SetPropertyValue(nameof(Rp), ref rp, value); }
        }
    }
}
