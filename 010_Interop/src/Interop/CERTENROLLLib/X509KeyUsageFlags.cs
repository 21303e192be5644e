namespace Interop.CERTENROLLLib
{
    /// <summary>
    /// X509KeyUsageFlags
    /// </summary>
    public enum X509KeyUsageFlags
    {
        /// <summary>
        /// XCN_CERT_NO_KEY_USAGE
        /// </summary>
        XCN_CERT_NO_KEY_USAGE = 0x0,
        /// <summary>
        /// XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE
        /// </summary>
        XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE = 0x80,
        /// <summary>
        /// XCN_CERT_NON_REPUDIATION_KEY_USAGE
        /// </summary>
        XCN_CERT_NON_REPUDIATION_KEY_USAGE = 0x40,
        /// <summary>
        /// XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE
        /// </summary>
        XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE = 0x20,
        /// <summary>
        /// XCN_CERT_DATA_ENCIPHERMENT_KEY_USAGE
        /// </summary>
        XCN_CERT_DATA_ENCIPHERMENT_KEY_USAGE = 0x10,
        /// <summary>
        /// XCN_CERT_KEY_AGREEMENT_KEY_USAGE
        /// </summary>
        XCN_CERT_KEY_AGREEMENT_KEY_USAGE = 0x8,
        /// <summary>
        /// XCN_CERT_KEY_CERT_SIGN_KEY_USAGE
        /// </summary>
        XCN_CERT_KEY_CERT_SIGN_KEY_USAGE = 0x4,
        /// <summary>
        /// XCN_CERT_OFFLINE_CRL_SIGN_KEY_USAGE
        /// </summary>
        XCN_CERT_OFFLINE_CRL_SIGN_KEY_USAGE = 0x2,
        /// <summary>
        /// XCN_CERT_CRL_SIGN_KEY_USAGE
        /// </summary>
        XCN_CERT_CRL_SIGN_KEY_USAGE = 0x2,
        /// <summary>
        /// XCN_CERT_ENCIPHER_ONLY_KEY_USAGE
        /// </summary>
        XCN_CERT_ENCIPHER_ONLY_KEY_USAGE = 0x1,
        /// <summary>
        /// XCN_CERT_DECIPHER_ONLY_KEY_USAGE
        /// </summary>
        XCN_CERT_DECIPHER_ONLY_KEY_USAGE = 0x8000
    }
}
