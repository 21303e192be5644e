namespace Interop.CERTENROLLLib
{
    /// <summary>
    /// X509PrivateKeyUsageFlags
    /// </summary>
    public enum X509PrivateKeyUsageFlags
    {
        /// <summary>
        /// XCN_NCRYPT_ALLOW_USAGES_NONE
        /// </summary>
        XCN_NCRYPT_ALLOW_USAGES_NONE = 0x00000000,
        /// <summary>
        /// XCN_NCRYPT_ALLOW_DECRYPT_FLAG
        /// </summary>
        XCN_NCRYPT_ALLOW_DECRYPT_FLAG = 0x00000001,
        /// <summary>
        /// XCN_NCRYPT_ALLOW_SIGNING_FLAG
        /// </summary>
        XCN_NCRYPT_ALLOW_SIGNING_FLAG = 0x00000002,
        /// <summary>
        /// XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG
        /// </summary>
        XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG = 0x00000004,
        /// <summary>
        /// XCN_NCRYPT_ALLOW_ALL_USAGES
        /// </summary>
        XCN_NCRYPT_ALLOW_ALL_USAGES = 0x00ffffff,
    }
}
