/*
 * Prescription catalogue level. The members have no explicit numbers, so their position gives them
 * 0 to 3, and reordering them would change any stored integers.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    public enum Katalogstufe
    {
        [ValueAndCaption("Keine", "Keine")] Keine,
        
        [ValueAndCaption("Erstverordnung", "Erstverordnung")] Erstverordnung,

        [ValueAndCaption("Folgeverordnung", "Folgeverordnung")] Folgeverordnung,

        [ValueAndCaption("Verordnung_ausserhalb_des_Regelfalls", "Verordnung ausserhalb des Regelfalls")] Verordnung_ausserhalb_des_Regegfalls
    }
}
