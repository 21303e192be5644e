/*
 * Lists int-backed transaction kinds, each tagged with a ValueAndCaption attribute whose Caption
 * gives display text, spelling out umlauts the identifiers replace.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Abrechnungsdienst.Model.Enumerations
{
    public enum Transaktionstyp:int
    {
        [ValueAndCaption(Caption = "Rechnung")]
        Rechnung = 1,
        [ValueAndCaption(Caption = "Nachberechnung")]
        Nachberechnung = 2,
        [ValueAndCaption(Caption = "Storno")]
        Storno = 10,
        [ValueAndCaption(Caption = "Korrektur")]
        Korrektur = 20,
        [ValueAndCaption(Caption = "Rückgabe")]
        Rueckgabe = 30,
        [ValueAndCaption(Caption = "Nachzahlung")]
        Nachzahlung = 40,
        /// <summary>
        /// Values are not contiguous (1, 2, 10, 20, 30, 40, 112, 113), so casting an arbitrary int
        /// can yield an unnamed value.
        /// </summary>
        [ValueAndCaption(Caption = "Rückbehalt")]
        Rueckbehalt = 112,
        [ValueAndCaption(Caption = "Sonstige Buchungen")]
        Sonstige_Buchungen = 113,
    }
}
