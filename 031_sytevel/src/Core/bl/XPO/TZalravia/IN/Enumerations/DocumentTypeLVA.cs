using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Belegart (LVA)
    /// </summary>
    public enum DocumentTypeLVA {

        /// <summary>
        /// LVA-Rechnung
        /// </summary>
        [ValueAndCaption("05", "Sammelrechnung LVA")]
        II_LVA = 5,

        /// <summary>
        /// Einzelrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single = 7
    }
}
