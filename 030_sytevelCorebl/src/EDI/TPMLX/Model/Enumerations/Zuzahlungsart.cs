/*
 * Co-payment kinds with explicit codes 1 to 4; a default value of 0 matches no member.
 */
namespace sytevel.Core.bl.EDI.TPMLX.Model.Enumerations
{
    public enum Zuzahlungsart
    {
        Prozentual = 1,
        Grenzbetrag = 2,
        Prozentual_Verbrauchszeitraum = 3,
        Maximal_Verbrauchszeitraum = 4,
    }
}
