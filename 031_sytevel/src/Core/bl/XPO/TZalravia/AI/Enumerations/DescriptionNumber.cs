/*
 * Kinds of booking description, numbered 0 to 5 without gaps, each tagged with a German caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum DescriptionNumber {        
        /// <summary>
        /// Because it is 0, Cancellation is also what a zero-initialised field or
        /// default(DescriptionNumber) holds.
        /// </summary>
        [ValueAndCaption(Caption="<Storno>")]
        Cancellation = 0,
        [ValueAndCaption(Caption="Ausgangsrechnung")]
        Invoice = 1,
        [ValueAndCaption(Caption="Zahlungsbetrag")]
        PaymentAmount = 2,
        [ValueAndCaption(Caption="Absetzung")]
        Deduction = 3,        
        [ValueAndCaption(Caption="Kassenbeleg")]
        Receipt = 4,        
        [ValueAndCaption(Caption="Kassenabschluss")]
        ReceiptClosing = 5        
    }
}
