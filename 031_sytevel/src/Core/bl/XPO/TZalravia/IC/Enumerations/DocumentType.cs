/*
 * Lists prescription types. Each code string is the enum number written with two digits, so
 * Kassenverordnung = 0 carries "00" and MusterZ13 = 17 carries "17". Numbers are grouped with gaps
 * (0–2, 10–17, 20, 23–24, 30, 80–81, 89, 98), so the values in between match no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Verordnungsart
    /// </summary>
    public enum DocumentType {
        /// <summary>
        /// Kassenverordnung is the zero default.
        /// </summary>
        [ValueAndCaption("00", "Kassenverordnung")]
        Kassenverordnung = 0,
        [ValueAndCaption("01", "BG/GUV-Verordnung")]
        BG_GUV = 1,
        [ValueAndCaption("02", "Privatverordnung")]
        Privat = 2,
        [ValueAndCaption("10", "Muster 16")]
        Muster16 = 10,
        [ValueAndCaption("11", "Muster 13")]
        Muster13 = 11,
        [ValueAndCaption("12", "Muster 14")]
        Muster14 = 12,
        [ValueAndCaption("13", "Muster 18")]
        Muster18 = 13,
        [ValueAndCaption("14", "Kurverordnung")]
        Kurverordnung = 14,
        [ValueAndCaption("15", "Muster 13/E (A4)")]
        Muster13E = 15,
        [ValueAndCaption("16", "Muster 18/E (A4)")]
        Muster18E = 16,
        [ValueAndCaption("17", "Zahnarzt (A4)")]
        MusterZ13 = 17,
        [ValueAndCaption("20", "Quittung über Eigenanteil")]
        CoPaymentReceipt = 20,
        /// <summary>
        /// The 2020 forms get their own numbers, 23 and 24, instead of reusing Muster13 (11) and
        /// MusterZ13 (17), so both versions remain distinct members.
        /// </summary>
        [ValueAndCaption("23", "Muster 13 (2020)")]
        Muster13_2020 = 23,
        [ValueAndCaption("24", "Zahnarzt A4 (2020)")]
        MusterZ13_2020 = 24,
        [ValueAndCaption("30", "Verordnungs-Laufzettel")]
        RoutingSlip = 30,
        [ValueAndCaption("80", "Muster 56")]
        Muster56 = 80,
        [ValueAndCaption("81", "Muster G850")]
        MusterG850 = 81,
        [ValueAndCaption("89", "Abrechnungsdienst ScanCode")]
        ScanCode = 89, //Service PDS
        [ValueAndCaption("98", "Eigenanteilsrechnung")]
        Eigenanteilsrechnung = 98, //Service PDS
    }
}
