/*
 * Checks a WCF user name and password against the domain named in Settings, then requires
 * membership in one of the configured user groups. A wrong password and missing group membership
 * both raise fault 1001, so the client cannot tell them apart. An unreachable domain controller
 * raises fault 1002. Any other exception is wrapped as fault 1004 with its message, and a
 * FaultException already raised passes through unchanged.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.IdentityModel.Selectors;
using System.ServiceModel;

using sytevel.Common.Core.DirectoryServices;
using sytevel.Config.Service.Core.Xpo;

using NLog;

namespace sytevel.Service.Core.Security
{
   /// <summary>
   /// validiert Benutzername und Kennwort gegen den lokalen Computer oder Domänen Controller
   /// </summary>
   public class UserNamePasswordValidator : System.IdentityModel.Selectors.UserNamePasswordValidator
   {
      #region member
      protected static Logger logger = LogManager.GetCurrentClassLogger();
      #endregion

      public override void Validate(string userName, string password)
      {
         try
         {
            logger.Debug("validate username and password for username '{0}'", userName);
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(userName, "userName", "Bitte geben Sie einen Benutzernamen an.");
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(password, "password", "Bitte geben Sie ein Kennwort an.");

            var settings = new Settings();

            bool isValid1 = false;
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain, settings.Domain))
            {
               // The domain validates the credentials, and the context is disposed as soon as this
               // check returns.
               isValid1 = context.ValidateCredentials(userName, password);
            }

            if (isValid1)
            {
               // DomainUserGroups is a semicolon-separated list with empty entries dropped, so
               // 'A;;B;' gives A and B. The group check runs only after the password was accepted.
               string[] editorGroups = settings.DomainUserGroups.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
               bool isValid2 = ActiveDirectoryHelper.IsMemberOfAny(settings.Domain, userName, editorGroups);

               if (!isValid2)
               {
                  isValid1 = false;
               }
            }

            if (!isValid1)
            {
               ExceptionFactory.ThrowFaultException(1001, "Validate", "Der Benutzername oder das Kennwort sind ungültig.");
            }

            logger.Debug("validation successfull for username '{0}'", userName);
         }
         catch (PrincipalServerDownException domainDownEx)
         {
            ExceptionFactory.ThrowFaultException(1002, "Validate", "Der Domänenserver ist nicht verfügbar.", domainDownEx);
         }
         catch (FaultException)
         {
            // Rethrows any FaultException unchanged, so the general handler below does not wrap it
            // again as 1004.
            throw;
         }
         catch (Exception ex)
         {
            ExceptionFactory.ThrowFaultException(1004, "Validate", ex.Message, ex);
         }
      }
   }
}
