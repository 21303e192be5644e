/*
 * Validates a client certificate in two steps. First, the chain must build under a policy that
 * checks revocation online for every certificate except the root. Second, the issuer's
 * distinguished name must exactly match one entry of the semicolon-separated
 * IssuerDistinguishedNames setting. A CryptographicException becomes a security token failure that
 * carries the original exception. Any other exception becomes fault 1000 with only its message.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.IdentityModel.Selectors;

using sytevel.Config.Service.Core.Xpo;

using NLog;

namespace sytevel.Service.Core.Security
{
   /// <summary>
   /// Validiert ein Client Zertifikat gegen eine vertrauensvollen Zertifikatsaussteller mit der Möglichkeit die CRL mit einzubeziehen
   /// in Zertifikaten: include in CRL / include offline release in CRL auf true setzen
   /// </summary>
   /// <remarks>Checks if the client certificate is dervied from a specified certificate authority (CA).</remarks>
   public class X509CertificateValidator : System.IdentityModel.Selectors.X509CertificateValidator
   {
      #region member
      protected static Logger logger = LogManager.GetCurrentClassLogger();
      #endregion

      public override void Validate(X509Certificate2 certificate)
      {
         if (certificate == null)
         {
            throw new ArgumentNullException("certificate");
         }

         // Online mode has the chain build consult revocation information from the network.
         // ExcludeRoot leaves the root certificate itself unchecked.
         X509ChainPolicy policy = new X509ChainPolicy();
         policy.RevocationMode = X509RevocationMode.Online;
         policy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
         X509Chain chain = new X509Chain();
         chain.ChainPolicy = policy;

         try
         {
            var settings = new Settings();
            logger.Trace("validate certificate '{0}'", certificate.SubjectName.Name);
            // Build returns false, rather than throwing, when the chain cannot be validated under
            // this policy.
            bool isValidChain = chain.Build(certificate);
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(!isValidChain, "Die Zertifikatskette des Client-Zertifikats ist ungültig.");

            logger.Trace("validate certificate Issuer: '{0}' with required Issuer: '{1}'", certificate.IssuerName.Name, settings.IssuerDistinguishedNames);

            bool isValidIssuer = false;
            // An empty setting leaves isValidIssuer false, so no certificate passes. With
            // 'CN=CA1;CN=CA2', only an issuer named exactly 'CN=CA2' or 'CN=CA1' passes, compared
            // case-sensitively and without trimming.
            if (!String.IsNullOrEmpty(settings.IssuerDistinguishedNames))
            {
               if (!String.IsNullOrEmpty(settings.IssuerDistinguishedNames.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                  .Where(issuerDN => issuerDN == certificate.IssuerName.Name)
                  .FirstOrDefault()))
               {
                  isValidIssuer = true;
               }
            }

            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(!isValidIssuer, "Das angegebene Client-Zertifikat wurde nicht von der erwarteten Zertifizierungsstelle ausgestellt.");

            logger.Trace("validation successfull for certificate '{0}'", certificate.SubjectName.Name);
         }
         catch (CryptographicException exception)
         {
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(true, exception, "Client authenticated failed. See inner exception for details.");
         }
         catch (Exception ex)
         {
            ExceptionFactory.ThrowFaultException(1000, "Validate", ex.Message);
         }
      }
   }
}
