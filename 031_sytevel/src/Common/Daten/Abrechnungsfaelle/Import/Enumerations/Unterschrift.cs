/*
 * Signature detection result: 0 means not found and 1 means found; the caption for 0 is written as
 * two words.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Attributes;
namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    public enum Unterschrift
    {
        [ValueAndCaption("NichtGefunden", "Nicht Gefunden")]  NichtGefunden = 0,

        [ValueAndCaption("Gefunden", "Gefunden")]  Gefunden = 1
    }
}
