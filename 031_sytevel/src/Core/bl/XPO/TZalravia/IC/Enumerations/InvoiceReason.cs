/*
 * Lists invoice reasons coded "01" and "02". No member is 0, so a default-initialised value
 * matches neither.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Abrechnungsgrund (§ 302, von MediCare-Rechnung)
    /// </summary>
    public enum InvoiceReason {
        [ValueAndCaption("01", "Zwischenrechnung")]
        IntermediateInvoice = 1,
        [ValueAndCaption("02", "Schlussrechnung")]
        FinalInvoice = 2,
    }
}
