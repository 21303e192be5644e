/*
 * Lists marking modes with captions and no code strings.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Kennzeichnungsmodus (Muster 16, § 302)
    /// </summary>
    public enum MarkMode16 {

        [ValueAndCaption(Caption = "§ 302")]
        Paragraph_302 = 0,

        [ValueAndCaption(Caption = "Optica")]
        Optica = 1,

        [ValueAndCaption(Caption = "AZH")]
        AZH = 2,

        /// <summary>
        /// Labeldrucker is 99 here as in MarkMode, but the two are separate types and need an
        /// explicit cast between them.
        /// </summary>
        [ValueAndCaption(Caption = "Labeldrucker")]
        Labeldrucker = 99,
    }
}
