/*
 * Attribute kinds of an X.509 distinguished name. Each member carries its short key, such as CN or
 * SN, as the value and a display caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Core.Extensions
{
    public enum X509NameType
    {
        [ValueAndCaption("CN", "Common Name")]
        CommonName = 1,

        [ValueAndCaption("O", "Organisation")]
        Organisation = 2,

        [ValueAndCaption("L", "Locality")]
        Locality = 3,

        [ValueAndCaption("E", "E-Mail")]
        EMail = 4,

        [ValueAndCaption("STREET", "Street")]
        Street = 5,

        [ValueAndCaption("G", "FirstName")]
        FirstName = 6,

        [ValueAndCaption("SN", "LastName")]
        LastName = 7
    }
}
