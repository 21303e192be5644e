/*
 * A WCF authorization policy that requires a client to present both a certificate identity and a
 * user identity, and checks that the two belong together. Evaluate runs Validate first, then
 * replaces the context's Identities list with the user identity alone, so later code sees only
 * that one. Validate takes the certificate's CN value and strips any domain prefix from the user
 * name. If the name starts with five digits, it shortens the name to those digits, then requires
 * the name and the CN to be equal. Depending on the hosting service type and its login name, it
 * may then check Active Directory group membership. Each failed check is reported through
 * ExceptionFactory.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;

using sytevel.Common.Core.DirectoryServices;
using sytevel.Common.Extensions;
using sytevel.Config.Service.Core.Xpo;

using NLog;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Service.Core.Security
{
   public class CertificateAndUserNameAuthorizationPolicy : IAuthorizationPolicy
   {
      #region member
      protected static Logger logger = LogManager.GetCurrentClassLogger();
      #endregion

      /// <summary>
      /// A new GUID is generated once for each policy instance, when the instance is created.
      /// </summary>
      public string Id { get; } = Guid.NewGuid().ToString();
      
      /// <summary>
      /// Issuer
      /// </summary>
      public ClaimSet Issuer => ClaimSet.System;

      /// <summary>
      /// Evaluate
      /// </summary>
      public bool Evaluate(EvaluationContext evaluationContext, ref object state)
      {
         this.Validate(evaluationContext);
         IIdentity clientIdentity = this.GetClientIdenity(evaluationContext);
         // The incoming identity list is replaced by a one-element list holding the user identity.
         // Returning true tells WCF that this policy needs no further evaluation.
         evaluationContext.Properties["Identities"] = new List<IIdentity> { clientIdentity };
         
         return true;
      }

      /// <summary>
      /// Reads the identity list WCF placed in the evaluation context. Any of these stops
      /// validation through ExceptionFactory: a missing Identities entry, a missing certificate or
      /// user identity, an empty CN, or an empty user name.
      /// </summary>
      private void Validate(EvaluationContext evaluationContext)
      {
         logger.Trace("validate username and certificate combination");

         var customEvaluationContext = evaluationContext;
         ExceptionFactory.ThrowIf(!customEvaluationContext.Properties.ContainsKey("Identities"), "Es wurden keine Identitäten gefunden.");
         
         List<IIdentity> identities = (List<IIdentity>)customEvaluationContext.Properties["Identities"];
         foreach (IIdentity identity in identities)
         {
            logger.Trace("Identity '{0}', AuthenticationType '{1}', isAuthenticated: '{2}'", identity.Name, identity.AuthenticationType, identity.IsAuthenticated);
         }

         // UserNamePasswordValidator, Basic and NTLM identities count as the user identity, and an
         // X509 identity as the certificate identity. In both cases the first match in list order
         // wins.
         IIdentity secureIdentity = identities.Find(x => x.AuthenticationType == "UserNamePasswordValidator" || x.AuthenticationType == "Basic" || x.AuthenticationType == "NTLM");
         IIdentity insecureIdentity = identities.Find(x => x.AuthenticationType == "X509");

         ExceptionFactory.ThrowIf(insecureIdentity == null, "Es wurde keine gültige Zertifikats Identität gefunden.");
         ExceptionFactory.ThrowIf(secureIdentity == null, "Es wurde keine gültige Benutzer Identität gefunden.");

         // For example, 'CN=12345, OU=Users' splits into 'CN=12345' and ' OU=Users'. The first
         // part containing 'CN=' gives '12345'.
         string certificateName = insecureIdentity.Name.Split(new[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries).Where(i => i.Contains("CN=")).Select(i => i.Replace("CN=", "")).FirstOrDefault();
        
         ExceptionFactory.ThrowIf(String.IsNullOrEmpty(certificateName), "Das Zertifikat enthält keinen CommonName Wert.");

         string userName = secureIdentity.Name;
         // Only the text after the backslash is kept, so 'corp\12345' becomes '12345'.
         if (!String.IsNullOrEmpty(userName) && userName.Contains("\\"))
         {
            userName = userName.SubstringAfter("\\");
         }

         ExceptionFactory.ThrowIf(String.IsNullOrEmpty(userName), "Der Benutzername ist ungültig.");

         // entfernt die lfd Nummer, die dem Benutzernamen angehängt wird
         if (userName.Length >= 5 && userName.Left(5).IsNumeric())
         {
            // When the first five characters are digits, only those digits are compared with the
            // CN, so '1234501' is checked as '12345'. Otherwise the whole stripped name must equal
            // the CN. Both comparisons are exact and case-sensitive.
            userName = userName.Left(5);

            logger.Trace("validate username '{0}' against certificate '{1}', commonname: '{2}'", userName, insecureIdentity.Name, certificateName);
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(!userName.Equals(certificateName), "Das Zertifikat passt nicht zum Benutzer '{0}'. ", userName);
         }
         else
         {
            logger.Trace("validate username '{0}' against certificate '{1}', commonname: '{2}'", secureIdentity.Name, insecureIdentity.Name, certificateName);
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(!userName.Equals(certificateName), "Das Zertifikat passt nicht zum Benutzer '{0}'. ", secureIdentity.Name);
         }

         // prüft die Gruppenzugehörigkeit NUR beim Anmelden
         string loginName = String.Empty;
         // The service type of the current WCF host decides where the login name comes from. Any
         // other service type leaves it empty.
         Type serviceType = OperationContext.Current.InstanceContext.Host.Description.ServiceType;
         
         if (serviceType.IsInstanceOf(typeof(ObjectService)))
         {
            loginName = ObjectService.LoginFullname;
         }
         else if (serviceType.IsInstanceOf(typeof(CachedObjectServiceBase)))
         {
            loginName = CachedObjectServiceBase.GetLoginFullName();
         }
         // Group membership is checked only when no login name was found. The groups come from the
         // semicolon-separated DomainUserGroups setting, with empty entries dropped, and the check
         // goes to ActiveDirectoryHelper.IsMemberOfAny with the configured domain.
         if (String.IsNullOrEmpty(loginName))
         {
            logger.Trace("verify Membership for '{0}' ...", loginName);
            var settings = new Settings();

            string[] editorGroups = settings.DomainUserGroups.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            ExceptionFactory.ThrowIfSecurityTokenIsInvalid(!ActiveDirectoryHelper.IsMemberOfAny(settings.Domain, userName, editorGroups), "Der Benutzer '{0}' hat nicht die erforderlichen Berechtigungen.", userName);
         }
      }

      /// <summary>
      /// gibt die Identität zurück, die mit dem gewählten Authentifizierungsverfahren angemeldet wurde
      /// </summary>
      private IIdentity GetClientIdenity(EvaluationContext evaluationContext)
      {
         ExceptionFactory.ThrowIf(!evaluationContext.Properties.ContainsKey("Identities"), "Es wurden keine Identitäten gefunden.");

         List<IIdentity> identities = (List<IIdentity>)evaluationContext.Properties["Identities"];

         // This uses the same authentication-type test as Validate, so it returns the identity
         // that Validate compared with the certificate.
         IIdentity clientIdentity = identities.Find(x => x.AuthenticationType == "UserNamePasswordValidator" || x.AuthenticationType == "Basic" || x.AuthenticationType == "NTLM");
         ExceptionFactory.ThrowIf(clientIdentity == null, "Es wurde keine gültige Identität gefunden.");

         return clientIdentity;
      }
   }
}
