/*
 * Lists the two currencies, each using its three-letter code as both value and caption; EUR is the
 * zero default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Enumerations {

    /// <summary>
    /// Währung
    /// </summary>
    public enum Currency {
        [ValueAndCaption("EUR", "EUR")]
        EUR = 0,
        [ValueAndCaption("DEM", "DEM")]
        DEM = 1,
    }
}
