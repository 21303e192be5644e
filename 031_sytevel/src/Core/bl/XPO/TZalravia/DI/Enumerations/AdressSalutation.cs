/*
 * Salutations are numbered 1 to 3 with German captions; 0, which a zero-initialised field holds,
 * names no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum AdressSalutation {
        [ValueAndCaption(Caption="")]
        None = 1,
        [ValueAndCaption(Caption="Frau")]
        Female = 2,
        [ValueAndCaption(Caption="Herr")]
        Male = 3
    }
}
