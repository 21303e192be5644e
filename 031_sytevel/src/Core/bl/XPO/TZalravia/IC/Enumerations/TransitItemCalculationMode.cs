/*
 * Lists calculation modes with captions only, in two numbered groups. The own-share kinds are 1 to
 * 3, and the transfer, expense and travel-cost items are 20 to 22. Zero matches no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Berechnungsart für eine Eigenanteil-Rechnung
    /// </summary>
    public enum TransitItemCalculationMode {

        [ValueAndCaption(Caption = "Eigenanteil AHB")]
        Eigenanteil_AHB = 1,

        [ValueAndCaption(Caption = "Eigenanteil amb.")]
        Eigenanteil_ambulant = 2,

        [ValueAndCaption(Caption = "Eigenanteil HV")]
        Eigenanteil_HV = 3,

        [ValueAndCaption(Caption = "Übertrag")]
        Uebertrag = 20,

        [ValueAndCaption(Caption = "Auslagen")]
        Auslagen = 21,

        [ValueAndCaption(Caption = "Reisekosten")]
        Reisekosten = 22,
    }
}
