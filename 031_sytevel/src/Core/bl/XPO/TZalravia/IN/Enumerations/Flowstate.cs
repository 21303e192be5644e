/*
 * With implicit numbering, New is 0, Invoiced 1 and Canceled 2, so reordering the members
 * renumbers them.
 */
namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Bearbeitungszustand
    /// </summary>
    public enum Flowstate {
        New,
        Invoiced,
        Canceled,
    }
}
