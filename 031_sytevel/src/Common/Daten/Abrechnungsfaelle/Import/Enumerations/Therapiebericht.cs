/*
 * Three-state therapy-report flag laid out like Hausbesuch: 0 is unstated with an empty stored
 * value, 1 is Nein, 2 is Ja.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Attributes;
namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    public enum Therapiebericht
    {
        [ValueAndCaption("", "Keine Angabe")]  KeineAngabe = 0,

        [ValueAndCaption("Nein", "Nein")]  Nein = 1,

        [ValueAndCaption("Ja", "Ja")]  Ja = 2

    }
}
