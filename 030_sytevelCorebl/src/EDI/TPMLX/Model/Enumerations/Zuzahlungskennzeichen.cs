/*
 * Flag codes 0 to 5; zero is a named member, so a default value reads as
 * keine_gesetzliche_Zuzahlung.
 */
namespace sytevel.Core.bl.EDI.TPMLX.Model.Enumerations
{
    public enum Zuzahlungskennzeichen
    {
        keine_gesetzliche_Zuzahlung = 0,
        Zuzahlungsbefreit = 1,
        keine_Zuzahlung_trotz_Aufforderung = 2,
        Zuzahlungspflichtig = 3,
        Uebergang_von_pflichtig_zu_befreit = 4,
        Uebergang_von_befreit_zu_pflichtig = 5,
    }
}
