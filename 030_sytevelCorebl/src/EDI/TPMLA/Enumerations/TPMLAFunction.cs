/*
 * Lists two function identifiers, each tagged with an identical value string and an empty caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.EDI.TPMLA.Enumerations
{
    public enum TPMLAFunction
    {
        [ValueAndCaption("SYNTAXCHECK60", "")]
        SYNTAXCHECK60,
        [ValueAndCaption("GENERATE60", "")]
        GENERATE60
    }
}
