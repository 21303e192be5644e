/*
 * Yes/no error flag whose members store and show the same text: "Nein" for 0 and "Ja" for 1.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Attributes;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    public enum Fehlerstatus
    {
        [ValueAndCaption("Nein", "Nein")] No = 0,

        [ValueAndCaption("Ja", "Ja")] Yes = 1
    }
}
