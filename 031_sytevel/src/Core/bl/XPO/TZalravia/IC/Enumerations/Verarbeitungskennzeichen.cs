/*
 * Each processing indicator's code is one above its enum number, so Regelabrechnung = 0 carries
 * "01" and Korrekturrechnung = 3 carries "04".
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Verarbeitungskennzeichen
    /// </summary>
    public enum Verarbeitungskennzeichen {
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
