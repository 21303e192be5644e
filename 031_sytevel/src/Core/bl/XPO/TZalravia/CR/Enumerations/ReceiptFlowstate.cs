/*
 * Receipt states in order Opened, Payed and Booked, numbered 0 to 2, with Opened as the default.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR.Enumerations {
    public enum ReceiptFlowstate {
        Opened = 0,
        Payed = 1,
        Booked = 2
    }
}
