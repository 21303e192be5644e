/*
 * Looks up users and groups in Active Directory through
 * System.DirectoryServices.AccountManagement. Most operations come in pairs. The overload without
 * a domain asks GetComputerDomainName for the machine's domain, returns an empty or false result
 * if that name is empty, and otherwise calls the overload that takes the domain explicitly. Every
 * lookup opens a fresh PrincipalContext or Domain object, so nothing is cached between calls. The
 * home-directory and e-mail lookups swallow every exception and return an empty string. Every
 * other method lets exceptions reach the caller.
 */
namespace sytevel.Common.Core.DirectoryServices
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;
    using NLog;
    using sytevel.Common.Core.Collections;
    using sytevel.Common.Core.Extensions;
    using sytevel.Common.Extensions;


    /// <summary>
    ///  Zentrale Klasse für den Zugriff auf das Active Directory
    /// </summary>
    public static class ActiveDirectoryHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Prüft, ob ein Benutzername ein Domänen-Benutzer ist, auch wenn er deaktiviert ist.
        /// </summary>
        /// <param name="domainName">The domain name.</param>
        /// <param name="userName">The user name.</param>
        /// <returns></returns>
        public static bool IsDomainUser(string domainName, string userName)
        {
            // Any account found under that sAMAccountName counts, enabled or not. A missing
            // account gives a null user and the result false, while connection or lookup errors
            // are rethrown.
            var isDomainUser = false;
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, domainName))
                {
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
                    {
                        isDomainUser = user != null;
                        logger.Trace("username: '{0}' is user of domain '{1}'", domainName, userName);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return isDomainUser;
        }

        /// <summary>
        /// Prüft, ob ein Benutzername ein aktiver Domänen-Benutzer ist, also nicht deaktiviert ist.
        /// </summary>
        /// <param name="domainName">The domain name.</param>
        /// <param name="userName">The user name.</param>
        /// <returns></returns>
        public static bool IsActiveDomainUser(string domainName, string userName)
        {
            var isDomainUserAndEnabled = false;
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, domainName))
                {
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
                    {
                        // Enabled is a nullable bool, so an unknown state (null) counts as
                        // enabled; only an explicit false is rejected. If the user is not found,
                        // user is null and the result stays false.
                        if (user != null && user.Enabled != false)
                        {
                            isDomainUserAndEnabled = true;
                        }
                        logger.Trace("username: '{0}' is user of domain '{1}', enabled: '{2}'", domainName, userName, isDomainUserAndEnabled);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return isDomainUserAndEnabled;
        }


        /// <summary>
        /// Uses the machine's own domain. An empty domain name returns an empty string without
        /// contacting a directory.
        /// </summary>
        public static string GetHomeDirectory(string userName)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return string.Empty;
            }

            return GetHomeDirectory(domainName, userName);
        }

        /// <summary>
        /// Holt die Homedirectory für den Benutzer.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static string GetHomeDirectory(string domainName, string userName)
        {
            var homeDirectory = string.Empty;
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, domainName))
                {
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
                    {
                        // A user that isn't found leaves user null, so reading HomeDirectory
                        // throws. The empty catch below turns that, like any directory error, into
                        // the empty-string result.
                        homeDirectory = user.HomeDirectory;
                    }
                }
            }
            catch (Exception)
            {
            }
            return homeDirectory;
        }

        public static string GetEmailAddress(string userName)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return string.Empty;
            }

            return GetEmailAddress(domainName, userName);
        }

        /// <summary>
        /// Holt die Email-Adresse für den Benutzer.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static string GetEmailAddress(string domainName, string userName)
        {
            var email = string.Empty;
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, domainName))
                {
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
                    {
                        // As in GetHomeDirectory, a missing user or any directory error ends in
                        // the empty catch and leaves the empty string.
                        email = user.EmailAddress;
                    }
                }
            }
            catch (Exception)
            {
            }
            return email;
        }

        /// <summary>
        /// A qualified name such as "EXAMPLE\svc01" is split at the backslash: "EXAMPLE" replaces
        /// the machine's domain and "svc01" is the account looked up. An unqualified name keeps the
        /// machine's domain. The machine's domain is read first on every call, even when the name
        /// supplies its own.
        /// </summary>
        public static bool IsMemberOfAny(string userOrGroupName, string[] groupNames)
        {
            var domainName = GetComputerDomainName();
            if (!string.IsNullOrEmpty(userOrGroupName))
            {
                if (userOrGroupName.Contains(@"\"))
                {
                    domainName = userOrGroupName.SubstringBefore(@"\", StringComparison.Ordinal);
                    userOrGroupName = userOrGroupName.SubstringAfter(@"\", StringComparison.Ordinal);
                }
            }
            if (string.IsNullOrEmpty(domainName))
            {
                return false;
            }

            return IsMemberOfAny(domainName, userOrGroupName, groupNames);
        }

        /// <summary>
        /// Group names are trimmed and blank entries are skipped, and an empty array returns false.
        /// The loop stops at the first group that matches, so later groups are never queried. Each
        /// group checked runs a full IsMemberOf lookup with a new context, and a principal that
        /// isn't found throws at the first non-blank group.
        /// </summary>
        public static bool IsMemberOfAny(string domainName, string userOrGroupName, string[] groupNames)
        {
            var isMemberOf = false;
            foreach (var groupName in groupNames)
            {
                if (!string.IsNullOrEmpty(groupName.Trim()))
                {
                    isMemberOf = IsMemberOf(domainName, userOrGroupName, groupName.Trim());
                }
                if (isMemberOf)
                {
                    break;
                }
            }
            return isMemberOf;
        }

        /// <summary>
        /// Liefert zurück, ob der Benutzer in der angegebenen Gruppe ist.
        /// </summary>
        /// <param name="userOrGroupName"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public static bool IsMemberOf(string userOrGroupName, string groupName)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return false;
            }

            return IsMemberOf(domainName, userOrGroupName, groupName);
        }

        /// <summary>
        /// Liefert zurück, ob der Benutzer in der angegebenen Gruppe ist.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="userOrGroupName"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public static bool IsMemberOf(string domainName, string userOrGroupName, string groupName)
        {
            // Principal.FindByIdentity matches users and groups alike, so a group can be tested
            // for membership in another group.
            var isMemberOf = false;
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                using (var user = Principal.FindByIdentity(context, IdentityType.SamAccountName, userOrGroupName))
                {
                    // A missing principal is an error here rather than a false result, so false
                    // always means the principal exists and isn't in the group.
                    if (user == null)
                    {
                        throw new InvalidOperationException($"Der Benutzer oder die Gruppe '{userOrGroupName}' wurde nicht in der Domäne '{domainName}' gefunden.");
                    }
                    // The groups arrive as a DisposableList, so every Principal in it is disposed
                    // when this block ends, after the name test.
                    using (DisposableList<Principal> list = user.GetGroups(true))
                    {
                        // Only each group's Name is compared, ordinal and case-insensitive:
                        // "Admins" matches "ADMINS".
                        if (list.Where(group => string.Equals(group.Name, groupName, StringComparison.OrdinalIgnoreCase)).Count() > 0)
                        {
                            isMemberOf = true;
                        }
                        if (isMemberOf)
                        {
                            logger.Trace("user or group: '{0}' is a member of group '{1}' in domain '{2}' (AlternateMode)", userOrGroupName, groupName, domainName);
                        }
                        else
                        {
                            logger.Trace("user or group: '{0}' is not a member of group '{1}' in domain '{2}' (AlternateMode)", userOrGroupName, groupName, domainName);
                        }
                    }
                }
            }
            return isMemberOf;
        }

        /// <summary>
        /// Gibt die Namen der Gruppen zurück, zu denen der Benutzer gehört.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static List<string> GetGroupsOfMember(string userName)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return new List<string>();
            }

            return GetGroupsOfMember(domainName, userName);
        }

        /// <summary>
        /// Gibt die Namen der Gruppen zurück, zu denen der Benutzer gehört.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static List<string> GetGroupsOfMember(string domainName, string userName)
        {
            // Only each group's Name is copied out, so the returned list doesn't depend on the
            // Principal objects that the DisposableList disposes when its block ends.
            var groupNames = new List<string>();
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain, domainName))
                {
                    using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
                    {
                        // A user that is not found has no groups.
                        if (user == null)
                        {
                            return groupNames;
                        }

                        using (DisposableList<Principal> list = user.GetGroups(true))
                        {
                            foreach (var group in list)
                            {
                                groupNames.Add(group.Name);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return groupNames;
        }

        public static List<Principal> GetGroupMembers(string groupName)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return new List<Principal>();
            }

            return GetGroupMembers(domainName, groupName);
        }

        public static List<Principal> GetGroupMembers(string domainName, string groupName)
        {
            List<Principal> principals = null;
            try
            {
                var context = new PrincipalContext(ContextType.Domain, domainName);
                // With no IdentityType given, FindByIdentity accepts any identity form for the
                // group name, unlike the sAMAccountName-only lookups elsewhere in this class.
                var group = GroupPrincipal.FindByIdentity(context, groupName);
                if (group == null)
                {
                    // A missing group raises ArgumentException, which the catch below passes on
                    // unchanged; a successful call therefore never returns null.
                    throw new ArgumentException($"Die Gruppe '{groupName}' existiert nicht in der Domäne '{domainName}'.");
                }

                // GetMembers(true) walks nested groups and returns their members instead of the
                // nested groups themselves. ToList runs the whole search now. The returned
                // Principals are not disposed here and are left to the caller.
                principals = group.GetMembers(true).ToList();

            }
            catch (Exception)
            {
                throw;
            }
            return principals;
        }

        /// <summary>
        /// Passes "*" as the search pattern along with the machine's domain.
        /// </summary>
        public static List<string> GetUsersOfContainer(string container)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return new List<string>();
            }

            return GetUsersOfContainer(domainName, container, "*");
        }

        public static List<string> GetUsersOfContainer(string container, string searchPattern)
        {
            var domainName = GetComputerDomainName();
            if (string.IsNullOrEmpty(domainName))
            {
                return new List<string>();
            }

            return GetUsersOfContainer(domainName, container, searchPattern);
        }

        /// <summary>
        /// The container, for example an OU distinguished name like "OU=Staff,DC=example,DC=com",
        /// becomes the root of the context, so only accounts below it are searched. The empty
        /// UserPrincipal acts as a query by example that matches every user there. searchPattern is
        /// then applied in memory to each SamAccountName through MatchPattern.
        /// </summary>
        public static List<string> GetUsersOfContainer(string domainName, string container, string searchPattern)
        {
            var list = new List<string>();
            using (var ctx = new PrincipalContext(ContextType.Domain, domainName, container))
            {
                using (var qryUser = new UserPrincipal(ctx))
                {
                    using (var polymorphicSearcher = new PrincipalSearcher(qryUser))
                    {
                        foreach (var result in polymorphicSearcher.FindAll())
                        {
                            if (result.SamAccountName.MatchPattern(searchPattern))
                            {
                                list.Add(result.SamAccountName);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Ermittelt den Domänennamen, der verwendet wurde, um den angemeldeten Benutzer zu authentifizieren.
        /// </summary>
        /// <returns></returns>
        public static string GetComputerDomainName()
        {
            // Domain.GetComputerDomain reports the domain the machine is joined to, not the
            // signed-in user's, and throws if the machine belongs to no domain. Only the name is
            // kept before the Domain object is disposed.
            var domainName = string.Empty;
            using (var d = Domain.GetComputerDomain())
            {
                domainName = d.Name;
            }
            return domainName;
        }

        /// <summary>
        /// Holt den Anzeigenamen des Benutzers aus dem Active Directory anhand der windows identity.
        /// </summary>
        /// <param name="identity">Die windows identity.</param>
        /// <returns>Gibt den Anzeigenamen des Benutzers aus dem Active Directory zurück.</returns>
        public static string GetUserDisplayNameByIdentity(System.Security.Principal.IIdentity identity)
        {
            // An identity name such as "EXAMPLE\svc01" is split at the backslash into domain and
            // account. A name without a backslash leaves the domain as an empty string.
            var principal = identity.Name;
            var domainName = string.Empty;

            if (principal.Contains(@"\", StringComparison.Ordinal))
            {
                domainName = principal.SubstringBefore(@"\", StringComparison.OrdinalIgnoreCase);
                principal = principal.SubstringAfter(@"\", StringComparison.OrdinalIgnoreCase);
            }

            var displayName = string.Empty;

            using (var principalContext = new PrincipalContext(ContextType.Domain, domainName))
            {
                using (var userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, principal))
                {
                    // A missing account is passed to ExceptionFactory.ThrowIf with the account and
                    // domain for the message. DisplayName is read only after that check.
                    ExceptionFactory.ThrowIf(userPrincipal == null, "Der Benutzer '{0}' wurde nicht in der Domäne '{1}' gefunden.", principal, domainName);
                    displayName = userPrincipal.DisplayName;
                }
            }

            return displayName;
        }
    }
}
