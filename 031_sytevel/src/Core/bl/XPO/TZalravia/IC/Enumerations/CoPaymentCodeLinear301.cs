/*
 * In this co-payment variant, Obligatory is the zero default with an empty code and the numbers
 * skip 2. Denied is therefore 4 here but 2 in CoPaymentCode.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Zuzahlung - Linear 301
    /// </summary>
    public enum CoPaymentCodeLinear301 {
        [ValueAndCaption("", "pflichtig")]
        Obligatory = 0,
        [ValueAndCaption("1", "befreit")]
        Freed = 1,
        [ValueAndCaption("3", "unvollständig")]
        InComplete = 3,
        [ValueAndCaption("4", "verweigert")]
        Denied = 4
    }
}
