using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Abrechnungsgrund (Linear, Generali, VBG, Allianz)
    /// </summary>
    public enum InvoiceReasonLinear {
        /// <summary>
        /// Zwischenrechnung
        /// </summary>
        [ValueAndCaption("01", "Zwischenrechnung")]
        IntermediateInvoice = 1,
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
        Voucher = 4,
    }
}
