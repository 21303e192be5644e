/*
 * Factoring account types whose values are single letters. None is the zero default and carries an
 * empty value.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    public enum FactoringAccountType {

        [ValueAndCaption("")]
        None = 0,

        [ValueAndCaption("A")]
        A = 1,

        [ValueAndCaption("B")]
        B = 2
    }
}
