/*
 * Lists the real, test, mixed and trial operating modes plus the takeover from the association,
 * each with a German caption and no code string.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {

    /// <summary>
    /// Testkennzeichen
    /// </summary>
    public enum TestIndicator {
        /// <summary>
        /// None is the zero default with an empty caption, and the real modes start at 1.
        /// </summary>
        [ValueAndCaption(Caption = "")]
        None = 0,
        [ValueAndCaption(Caption = "Echtbetrieb")]
        RealMode = 1,
        [ValueAndCaption(Caption = "Testbetrieb")]
        TestMode = 2,
        [ValueAndCaption(Caption = "Übernahme von Verband")]
        InheritFromOrganisation = 3,
        [ValueAndCaption(Caption = "Mischbetrieb")]
        MixedMode = 4,
        [ValueAndCaption(Caption = "Erprobungsbetrieb")]
        DevelopmentMode = 5,
    }
}
