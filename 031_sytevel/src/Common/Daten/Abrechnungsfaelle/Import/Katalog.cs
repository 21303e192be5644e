/*
 * Carries the catalogue-related inputs of an imported prescription: treatment start, catalogue
 * level, group-therapy flag, home visit, therapy report and follow-up examination date.
 * Katalogstufe, Hausbesuch and Therapiebericht are enums, each with an EnumStringValueConverter
 * named in a ValueConverter attribute. Every setter uses SetPropertyValue, and no value is checked
 * or derived here.
 */
using System;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import
{
    [NonPersistent]
    public class Katalog : DBEntity
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="session"></param>
        public Katalog(Session session) : base(session)
        { }

        /// <summary>
        /// A non-nullable DateTime, so an unset date reads as DateTime.MinValue rather than null;
        /// code testing for a missing start date must compare against that value.
        /// </summary>
        private DateTime behandlungsbeginn;
        /// <summary>
        /// Behandlungsbeginn (für WEGA)
        /// </summary>
        [NonPersistent]
        public DateTime Behandlungsbeginn
        {
            get { return behandlungsbeginn; }
            set { SetPropertyValue(nameof(Behandlungsbeginn), ref behandlungsbeginn, value); }
        }

        /// <summary>
        /// The field starts at default(Katalogstufe), the value 0, so the absence of a value can
        /// only be expressed by whatever 0 means in that enum.
        /// </summary>
        private Katalogstufe katalogstufe;
        /// <summary>
        /// Wegaertrag: Wert nach FESTSTELLUNG der Katalogstufe; Siehe Wegaermittlung
        /// Wenn KEINE Angabe, dann keine Ermittlung des Wegaertrags
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Katalogstufe>))]
        public Katalogstufe Katalogstufe
        {
            get { return katalogstufe; }
            set { SetPropertyValue(nameof(Katalogstufe), ref katalogstufe, value); }
        }

        /// <summary>
        /// Reads false both when group therapy was denied and when it was never set; the bool
        /// cannot tell the two apart.
        /// </summary>
        private bool gruppentherapie;
        /// <summary>
        /// Gruppentherapie (für WEGA)
        /// </summary>
        [NonPersistent]
        public bool Gruppentherapie
        {
            get { return gruppentherapie; }
            set { SetPropertyValue(nameof(Gruppentherapie), ref gruppentherapie, value); }
        }

        private Hausbesuch hausbesuch;
        /// <summary>
        /// Hausbesuch (für WEGA)
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Hausbesuch>))]
        public Hausbesuch Hausbesuch
        {
            get { return hausbesuch; }
            set { SetPropertyValue(nameof(Hausbesuch), ref hausbesuch, value); }
        }

        private Therapiebericht therapiebericht;
        /// <summary>
        /// Therapiebericht (für WEGA)
        /// </summary>
        [NonPersistent, ValueConverter(typeof(sytevel.Common.Core.Xpo.Converters.EnumStringValueConverter<Therapiebericht>))]
        public Therapiebericht Therapiebericht
        {
            get { return therapiebericht; }
            set { SetPropertyValue(nameof(Therapiebericht), ref therapiebericht, value); }
        }

        /// <summary>
        /// As with Behandlungsbeginn, DateTime.MinValue is what an unset follow-up date carries.
        /// </summary>
        private DateTime kontrolluntersuchung;
        /// <summary>
        /// Kontrolluntersuchung (für WEGA)
        /// </summary>
        [NonPersistent]
        public DateTime Kontrolluntersuchung
        {
            get { return kontrolluntersuchung; }
            set { SetPropertyValue(nameof(Kontrolluntersuchung), ref kontrolluntersuchung, value); }
        }
    }
}
