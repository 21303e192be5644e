namespace Interop.CERTENROLLLib
{
    /// <summary>
    /// X509RequestInheritOptions
    /// </summary>
    public enum X509RequestInheritOptions
    {
        /// <summary>
        /// InheritDefault
        /// </summary>
        InheritDefault = 0x00000000,
        /// <summary>
        /// InheritNewDefaultKey
        /// </summary>
        InheritNewDefaultKey = 0x00000001,
        /// <summary>
        /// InheritNewSimilarKey
        /// </summary>
        InheritNewSimilarKey = 0x00000002,
        /// <summary>
        /// InheritPrivateKey
        /// </summary>
        InheritPrivateKey = 0x00000003,
        /// <summary>
        /// InheritPublicKey
        /// </summary>
        InheritPublicKey = 0x00000004,
        /// <summary>
        /// InheritKeyMask
        /// </summary>
        InheritKeyMask = 0x0000000F,
        /// <summary>
        /// InheritNone
        /// </summary>
        InheritNone = 0x00000010,
        /// <summary>
        /// InheritRenewalCertificateFlag
        /// </summary>
        InheritRenewalCertificateFlag = 0x00000020,
        /// <summary>
        /// InheritTemplateFlag
        /// </summary>
        InheritTemplateFlag = 0x00000040,
        /// <summary>
        /// InheritSubjectFlag
        /// </summary>
        InheritSubjectFlag = 0x00000080,
        /// <summary>
        /// InheritExtensionsFlag
        /// </summary>
        InheritExtensionsFlag = 0x00000100,
        /// <summary>
        /// InheritSubjectAltNameFlag
        /// </summary>
        InheritSubjectAltNameFlag = 0x00000200,
        /// <summary>
        /// InheritValidityPeriodFlag
        /// </summary>
        InheritValidityPeriodFlag = 0x00000400,
    }
}
