/*
 * Three company types numbered 1 to 3 after None at 0; the member names repeat their German
 * captions.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum CompanyType {
        [ValueAndCaption(Caption = "")]
        None = 0,
        [ValueAndCaption(Caption = "Abrechnungsbetrieb")]
        Abrechnungsbetrieb = 1,
        [ValueAndCaption(Caption = "Statistikbetrieb")]
        Statistikbetrieb = 2,
        [ValueAndCaption(Caption = "Mitarbeiterbetrieb")]
        Mitarbeiterbetrieb = 3
    }
}
