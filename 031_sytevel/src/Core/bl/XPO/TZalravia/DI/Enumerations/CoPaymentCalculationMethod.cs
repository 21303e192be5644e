/*
 * Ways to calculate co-payments, per case, per service or day, per line or per prescription,
 * numbered 1 to 4 after None at 0, which has an empty caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum CoPaymentCalculationMethod {
        [ValueAndCaption(Caption = "")]
        None = 0,
        [ValueAndCaption(Caption = "Einzelfallweise")]
        IndividualCase = 1,
        [ValueAndCaption(Caption = "Leistungs-/Tageweise")]
        DayOrService = 2,
        [ValueAndCaption(Caption = "Zeilenweise")]
        Line = 3,
        [ValueAndCaption(Caption = "Verordnungsweise")]
        Prescription = 4
    }
}
