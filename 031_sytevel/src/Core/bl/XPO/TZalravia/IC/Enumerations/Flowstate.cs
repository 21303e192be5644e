/*
 * Processing states numbered 0 to 2: not cleared, cleared and invoiced.
 */
namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Bearbeitungszustand
    /// </summary>
    public enum Flowstate {
        Not_Cleared = 0,
        Cleared = 1,
        Invoiced = 2,
    }
}
