/*
 * Public-key flags for object-ID lookups: the two flags are the top bits 0x80000000 and
 * 0x40000000, and CreateRequest passes the zero value.
 */
using System.Runtime.InteropServices;

namespace Interop.CERTENROLLLib
{
    [TypeIdentifier("728AB348-217D-11DA-B2A4-000E7BBB2B09", "Interop.CERTENROLLLib.ObjectIdPublicKeyFlags")]
    public enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY,
        XCN_CRYPT_OID_INFO_PUBKEY_SIGN_KEY_FLAG = int.MinValue,
        XCN_CRYPT_OID_INFO_PUBKEY_ENCRYPT_KEY_FLAG = 1073741824
    }
}
