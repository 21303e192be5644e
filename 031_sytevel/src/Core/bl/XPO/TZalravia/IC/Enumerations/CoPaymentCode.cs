/*
 * Lists co-payment states with a one-digit code equal to the enum number and a caption that
 * repeats the code, as in "3 - pflichtig".
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {
    /// <summary>
    /// Zuzahlung
    /// </summary>
    public enum CoPaymentCode {
        [ValueAndCaption("0", "0 - frei")]
        Unnecessary = 0,
        [ValueAndCaption("1", "1 - befreit")]
        Freed = 1,
        [ValueAndCaption("2", "2 - verweigert")]
        Denied = 2,
        [ValueAndCaption("3", "3 - pflichtig")]
        Obligatory = 3
    }
}
