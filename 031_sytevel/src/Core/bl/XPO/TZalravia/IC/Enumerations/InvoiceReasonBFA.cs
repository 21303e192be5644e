using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Abrechnungsgrund (Deutsche BFA)
    /// </summary>
    public enum InvoiceReasonBFA {
        /// <summary>
        /// Schlussrechnung
        /// </summary>
        [ValueAndCaption("02", "Schlussrechnung")]
        FinalInvoice = 2,
        /// <summary>
        /// Nachtragsrechnung
        /// </summary>
        [ValueAndCaption("03", "Nachtragsrechnung")]
        SupplementInvoice = 3,
        /// <summary>
        /// Gutschrift
        /// </summary>
        [ValueAndCaption("04", "Gutschrift")]
        Voucher = 4
    }
}
