/*
 * Each interval's number is its length in months: Monthly 1, Quarterly 3 and Annual 12, with
 * Unlimited as 0.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Rechnungsintervall
    /// </summary>
    public enum InvoiceIntervall {

        [ValueAndCaption(Caption = "Unbegrenzt")]
        Unlimited = 0,

        [ValueAndCaption(Caption = "Monatlich")]
        Monthly = 1,

        [ValueAndCaption(Caption = "Quartalsweise")]
        Quarterly = 3,

        [ValueAndCaption(Caption = "Jährlich")]
        Annual = 12
    }
}
