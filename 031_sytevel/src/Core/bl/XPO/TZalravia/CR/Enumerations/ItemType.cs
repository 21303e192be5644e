/*
 * Payment item kinds, each tagged with a two-digit code and a German caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.CR.Enumerations {
    public enum ItemType {
        [ValueAndCaption("00", "")]
        None = 0,        
        [ValueAndCaption("01", "bar")]
        Cash = 1,
        [ValueAndCaption("03", "Electronic Cash")]
        ElectronicCash = 3,
        [ValueAndCaption("04", "Lastschrift")]
        Debit = 4,
        /// <summary>
        /// Each value equals its code read as a number, e.g. "10" is 10; 2, 5 to 9 and 11 to 98 are
        /// unnamed.
        /// </summary>
        [ValueAndCaption("10", "Kreditkarte")]
        CreditCard = 10,
        [ValueAndCaption("99", "Sonstiges")]
        Miscellaneous = 99
    }
}
