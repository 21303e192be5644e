/*
 * Maps each sex value to a German display caption, with no code string.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {

    /// <summary>
    /// Geschlecht
    /// </summary>
    public enum Sex {
        /// <summary>
        /// None is 1, not 0, so a default-initialised Sex of 0 matches no named member.
        /// </summary>
        [ValueAndCaption(Caption = "")]
        None = 1,
        [ValueAndCaption(Caption = "weiblich")]
        Female = 2,
        [ValueAndCaption(Caption = "männlich")]
        Male = 3,
        [ValueAndCaption(Caption = "divers")]
        Divers = 4,
    }
}
