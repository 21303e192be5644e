namespace Interop.CERTENROLLLib
{
    /// <summary>
    /// X509KeySpec
    /// </summary>
    public enum X509KeySpec
    {
        /// <summary>
        /// XCN_AT_NONE
        /// </summary>
        XCN_AT_NONE = 0x0,
        /// <summary>
        /// XCN_AT_KEYEXCHANGE
        /// </summary>
        XCN_AT_KEYEXCHANGE = 0x1,
        /// <summary>
        /// XCN_AT_SIGNATURE
        /// </summary>
        XCN_AT_SIGNATURE = 0x2,
    }
}
