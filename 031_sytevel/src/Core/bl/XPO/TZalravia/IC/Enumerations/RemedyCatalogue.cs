/*
 * Each catalogue is numbered by its year, while the code string holds only the last two digits, so
 * 2011 carries "11".
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Heilmittel-Katalog
    /// </summary>
    public enum RemedyCatalogue {
        [ValueAndCaption("04", "2004")]
        Catalogue_2004 = 2004,
        [ValueAndCaption("11", "2011")]
        Catalogue_2011 = 2011
    }
}
