/*
 * Machine-readable or paper, after None at 0; values and captions match InvoiceTypeRehaExercise,
 * though the two are separate types.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum EAPDocumentType {
        [ValueAndCaption(Caption = "")]
        None = 0,
        [ValueAndCaption(Caption = "maschinenlesbar")]
        MaschineReadable = 1,
        [ValueAndCaption(Caption = "Papier")]
        Paper = 2        
    }
}
