/*
 * Four number ranges numbered 0 to 3, each tagged with a short code and an English caption;
 * Invoice is 0 and so is the default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum NumberRange {
        [ValueAndCaption("IN", "Invoice")]
        Invoice = 0,
        [ValueAndCaption("CR", "Receipt")]
        Receipt = 1,
        [ValueAndCaption("CRC", "ReceiptClosing")]
        ReceiptClosing = 2,
        [ValueAndCaption("CS", "Salary")]
        Salary = 3
    }
}
