using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Belegart (Linear)
    /// </summary>
    public enum DocumentTypeAccidentInsuranceLinear {

        /// <summary>
        /// Einzelrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single = 7
    }
}
