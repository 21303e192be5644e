using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Belegart (Deutsche BFA)
    /// </summary>
    public enum DocumentTypeBFA {

        /// <summary>
        /// BFA-Rechnung
        /// </summary>
        [ValueAndCaption("06", "Sammelrechnung BFA")]
        II_BFA = 6,

        /// <summary>
        /// Einzelrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single = 7
    }
}
