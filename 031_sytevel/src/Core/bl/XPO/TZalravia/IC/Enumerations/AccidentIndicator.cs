/*
 * Codes the accident indicator as one-digit strings "0" to "3" that match the enum numbers, with
 * None as the zero default captioned "kein".
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Unfallkennzeichen
    /// </summary>
    public enum AccidentIndicator {
        [ValueAndCaption("0", "kein")]
        None = 0,
        [ValueAndCaption("1", "Arbeitsunfall")]
        WorkAccident = 1,
        [ValueAndCaption("2", "Unfallfolgen")]
        Crashworthiness = 2,
        [ValueAndCaption("3", "Sonstiges")]
        Miscellaneous = 3
    }
}
