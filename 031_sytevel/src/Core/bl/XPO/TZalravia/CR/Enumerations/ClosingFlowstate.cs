/*
 * Closing states are Opened at 0, which is also the default, and Closed at 1.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR.Enumerations {
    public enum ClosingFlowstate {
        Opened = 0,
        Closed = 1
    }
}
