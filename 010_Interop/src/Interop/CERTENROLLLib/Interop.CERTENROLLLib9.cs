/*
 * Object-ID group ids and lookup flags. Values 0 to 9 are groups, and the FIRST/LAST aliases
 * bracket the algorithm groups 1 to 4. GROUP_ID_MASK keeps the low 16 bits that hold the group,
 * and the higher bits carry flags.
 */
using System.Runtime.InteropServices;

namespace Interop.CERTENROLLLib
{
    [TypeIdentifier("728AB348-217D-11DA-B2A4-000E7BBB2B09", "Interop.CERTENROLLLib.ObjectIdGroupId")]
    public enum ObjectIdGroupId
    {
        XCN_CRYPT_ANY_GROUP_ID,
        XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
        XCN_CRYPT_ENCRYPT_ALG_OID_GROUP_ID,
        XCN_CRYPT_PUBKEY_ALG_OID_GROUP_ID,
        XCN_CRYPT_SIGN_ALG_OID_GROUP_ID,
        XCN_CRYPT_RDN_ATTR_OID_GROUP_ID,
        XCN_CRYPT_EXT_OR_ATTR_OID_GROUP_ID,
        XCN_CRYPT_ENHKEY_USAGE_OID_GROUP_ID,
        XCN_CRYPT_POLICY_OID_GROUP_ID,
        XCN_CRYPT_TEMPLATE_OID_GROUP_ID,
        XCN_CRYPT_LAST_OID_GROUP_ID = 9,
        XCN_CRYPT_FIRST_ALG_OID_GROUP_ID = 1,
        XCN_CRYPT_LAST_ALG_OID_GROUP_ID = 4,
        XCN_CRYPT_GROUP_ID_MASK = 65535,
        XCN_CRYPT_OID_PREFER_CNG_ALGID_FLAG = 1073741824,
        XCN_CRYPT_OID_DISABLE_SEARCH_DS_FLAG = int.MinValue,
        /// <summary>
        /// 0x0FFF0000 covers bits 16 to 27 and pairs with the shift of 16; KEY_LENGTH_MASK has the
        /// same value.
        /// </summary>
        XCN_CRYPT_OID_INFO_OID_GROUP_BIT_LEN_MASK = 268369920,
        XCN_CRYPT_OID_INFO_OID_GROUP_BIT_LEN_SHIFT = 16,
        XCN_CRYPT_KEY_LENGTH_MASK = 268369920
    }
}
