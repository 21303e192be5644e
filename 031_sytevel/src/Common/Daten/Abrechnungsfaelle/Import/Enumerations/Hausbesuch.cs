/*
 * Three-state home-visit flag: KeineAngabe (0) stores an empty value but shows a caption, which
 * keeps "not stated" apart from an explicit Nein.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Attributes;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    public enum Hausbesuch
    {
        [ValueAndCaption("", "Keine Angabe")] KeineAngabe = 0,

        [ValueAndCaption("Nein", "Nein")] Nein = 1,

        [ValueAndCaption("Ja", "Ja")] Ja = 2
    }
}
