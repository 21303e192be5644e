/*
 * Currency codes whose value string and caption are the same three-letter code; EUR is 0 and thus
 * the default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum Currency
    {
        [ValueAndCaption("EUR", "EUR")]
        EUR = 0,

        [ValueAndCaption("DEM", "DEM")]
        DEM = 1,
    }
}
