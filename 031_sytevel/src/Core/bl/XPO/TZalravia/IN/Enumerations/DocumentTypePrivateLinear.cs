using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Belegart (Privat)
    /// </summary>
    public enum DocumentTypePrivateLinear {

        /// <summary>
        /// Privatrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("23", "Privatrechnung stationär")]
        PI_Linear = 23
    }
}
