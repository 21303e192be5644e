using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Belegart (MediCare)
    /// </summary>
    public enum DocumentTypeMediCare {

        /// <summary>
        /// Einzelrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single = 7,

        /// <summary>
        /// Kassenrechnung für § 302 Test
        /// </summary>
        [ValueAndCaption("01", "Kassenrechnung Testbetrieb")]
        II_302T = 1,

        /// <summary>
        /// Kassenrechnung für § 302 Echt
        /// </summary>
        [ValueAndCaption("02", "Kassenrechnung Echtbetrieb")]
        II_302E = 2,

        /// <summary>
        /// Kassenrechnung für § 302 Mischbetrieb
        /// </summary>
        [ValueAndCaption("03", "Kassenrechnung Mischbetrieb")]
        II_302E_EXT = 3,
    }
}
