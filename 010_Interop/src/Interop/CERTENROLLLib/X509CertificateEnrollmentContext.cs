namespace Interop.CERTENROLLLib
{
    /// <summary>
    /// X509CertificateEnrollmentContext
    /// </summary>
    public enum X509CertificateEnrollmentContext
    {
        /// <summary>
        /// ContextUser
        /// </summary>
        ContextUser = 0x1,
        /// <summary>
        /// ContextMachine
        /// </summary>
        ContextMachine = 0x2,
        /// <summary>
        /// ContextAdministratorForceMachine
        /// </summary>
        ContextAdministratorForceMachine = 0x3,
    }
}
