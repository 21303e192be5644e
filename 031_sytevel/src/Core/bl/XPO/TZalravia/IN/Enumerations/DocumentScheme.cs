/*
 * Two document schemes: Modern at 0, coded "003", and the other at 1, coded "004".
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {
    public enum DocumentScheme {
        [ValueAndCaption("003", "Modern (neu)")]
        Modern = 0,
        [ValueAndCaption("004", "YouCASH")]
        YouCASH = 1,
    }
}
