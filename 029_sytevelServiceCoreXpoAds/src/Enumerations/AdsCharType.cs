/*
 * Character set choices, each tagged with a matching value and caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Service.Core.Xpo.Ads.Enumerations
{
    public enum AdsCharType
    {
        [ValueAndCaption("ANSI", "ANSI")] ANSI,
        [ValueAndCaption("OEM",  "OEM")]  OEM
    }
}
