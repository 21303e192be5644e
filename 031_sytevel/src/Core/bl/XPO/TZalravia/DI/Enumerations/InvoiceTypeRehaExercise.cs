/*
 * Machine-readable or paper invoice form, after None at 0; it has the same numbers and captions as
 * EAPDocumentType.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum InvoiceTypeRehaExercise {
        [ValueAndCaption(Caption = "")]
        None = 0,
        [ValueAndCaption(Caption = "maschinenlesbar")]
        MaschineReadable = 1,
        [ValueAndCaption(Caption = "Papier")]
        Paper = 2
    }
}
