/*
 * String encodings for certificate and request data: 0 through 12 are formats, while NOCRLF
 * (0x40000000) and NOCR (0x80000000) are high-bit options OR-ed onto a format.
 */
using System.Runtime.InteropServices;

namespace Interop.CERTENROLLLib
{
    [TypeIdentifier("728AB348-217D-11DA-B2A4-000E7BBB2B09", "Interop.CERTENROLLLib.EncodingType")]
    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64HEADER,
        /// <summary>
        /// Value 1, the default wherever an encoding argument is omitted and the one the helper
        /// uses throughout.
        /// </summary>
        XCN_CRYPT_STRING_BASE64,
        XCN_CRYPT_STRING_BINARY,
        XCN_CRYPT_STRING_BASE64REQUESTHEADER,
        XCN_CRYPT_STRING_HEX,
        XCN_CRYPT_STRING_HEXASCII,
        XCN_CRYPT_STRING_BASE64_ANY,
        XCN_CRYPT_STRING_ANY,
        XCN_CRYPT_STRING_HEX_ANY,
        XCN_CRYPT_STRING_BASE64X509CRLHEADER,
        XCN_CRYPT_STRING_HEXADDR,
        XCN_CRYPT_STRING_HEXASCIIADDR,
        XCN_CRYPT_STRING_HEXRAW,
        XCN_CRYPT_STRING_NOCRLF = 1073741824,
        XCN_CRYPT_STRING_NOCR = int.MinValue
    }
}
