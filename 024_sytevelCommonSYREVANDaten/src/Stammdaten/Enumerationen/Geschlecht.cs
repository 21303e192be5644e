/*
 * Lists Geschlecht values; Keine_Angabe is declared first, so it is value 0 and the enum's
 * default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten.Enumerationen
{
    public enum Geschlecht
    {
        Keine_Angabe,
        Maennlich,
        Weiblich,
        Divers
    }
}
