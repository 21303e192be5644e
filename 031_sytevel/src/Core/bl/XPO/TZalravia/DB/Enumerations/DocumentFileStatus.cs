/*
 * Document file states new, complete, incomplete and incorrect, numbered 0 to 3, each with a
 * German caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB.Enumerations {
    public enum DocumentFileStatus {
        [ValueAndCaption(Caption = "Neu")]
        New = 0,
        [ValueAndCaption(Caption = "Vollständig")]
        Complete = 1,
        [ValueAndCaption(Caption = "Nich vollständig")]
        InComplete = 2,
        [ValueAndCaption(Caption = "Fehlerhaft")]
        InCorrect = 3
    }
}
