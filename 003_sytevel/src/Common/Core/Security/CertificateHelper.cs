using System.Security.Cryptography.X509Certificates;

namespace sytevel.Common.Core.Security
{
    public static class CertificateHelper
    {
        /// <summary>
        /// The certificates of the store issued by the given issuer, expired ones included (callers check
        /// validity and expiry themselves).
        /// </summary>
        public static X509Certificate2Collection GetCertificatesByIssuer(string issuerDistinguishedName, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, issuerDistinguishedName, false);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
