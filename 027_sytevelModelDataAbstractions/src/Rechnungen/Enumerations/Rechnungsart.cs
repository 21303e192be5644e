/*
 * Lists the kinds of invoice issuing. ungueltig is 0, so an unassigned Rechnungsart reads as
 * invalid.
 */
namespace sytevel.Model.Data.Abstractions.Rechnungen.Enumerations
{
    public enum Rechnungsart
    {
        ungueltig = 0,
        [System.Obsolete("Wird von Beispielsoft nicht verwendet, stattdession Rechnungsart 2 benutzen.")]
        Leistungserbringer = 1,
        AbrechnungszentrumOhneInkasso = 2,
        AbrechnungszentrumMitInkasso = 3,
    }
}
