/*
 * Lists marking modes with captions only. The numbers are 10 and 99, so the zero default matches
 * no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Kennzeichnungsmodus (§ 302 Papier, Allgemein)
    /// </summary>
    public enum MarkMode {
        [ValueAndCaption(Caption = "Original-Beleg")]
        Original_Beleg = 10,
        [ValueAndCaption(Caption = "Labeldrucker")]
        Labeldrucker = 99,
    }
}
