/*
 * Zero-based processing flags, each paired through ValueAndCaption with a two-digit string and a
 * caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Abrechnungsdienst.Model.Enumerations
{
    public enum Verarbeitungskennzeichen : int
    {
        /// <summary>
        /// The attribute string runs one ahead of the int value, e.g. Korrekturrechnung is 3 but
        /// carries "04".
        /// </summary>
        [ValueAndCaption("01", "Regelabrechnung")]
        Regelabrechnung = 0,
        [ValueAndCaption("02", "Nachforderung")]
        Nachforderung = 1,
        [ValueAndCaption("03", "Zuzahlungsforderung")]
        Zuzahlungsforderung = 2,
        [ValueAndCaption("04", "Korrekturrechnung")]
        Korrekturrechnung = 3,
    }
}
