/*
 * Five commission types numbered 0 to 4, with None at 0 and Storno at 4.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS.Enumerations {
    public enum Provisionstyp {
        None = 0,
        Standardsatz = 1,
        Sondersatz = 2,
        Festbetrag = 3,
        Storno = 4
    }
}
