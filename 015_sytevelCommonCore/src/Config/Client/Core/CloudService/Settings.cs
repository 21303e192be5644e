namespace sytevel.Config.Client.Core.CloudService
{
    /// <summary>
    /// Settings of the cloud-service clients: the endpoint configurations of the certificate services,
    /// the issuer of the client certificates and the login page.
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Name of the endpoint configuration of the certificate request service.
        /// </summary>
        public string CertRequestServiceConfiguration { get; set; } = "";

        /// <summary>
        /// Name of the endpoint configuration of the certificate renewal service.
        /// </summary>
        public string CertRenewServiceConfiguration { get; set; } = "";

        /// <summary>
        /// Issuer whose certificates in the user's store are the client certificates.
        /// </summary>
        public string CertficateIssuerDistinguishedName { get; set; } = "";

        /// <summary>
        /// Days before expiry from which a client certificate is renewed.
        /// </summary>
        public int RenewPeriod { get; set; }

        public string LoginLocationName { get; set; } = "";

        public string LoginUrl { get; set; } = "";
    }
}
