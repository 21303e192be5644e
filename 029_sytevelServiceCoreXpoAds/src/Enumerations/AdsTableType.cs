/*
 * Table format choices, each tagged with a matching value and caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Service.Core.Xpo.Ads.Enumerations
{
    public enum AdsTableType
    {
        [ValueAndCaption("ADT", "ADT")] ADT,
        [ValueAndCaption("CDX", "CDX")] CDX
    }
}
