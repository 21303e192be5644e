/*
 * Describes one Windows user for the cloud service. The constructor uses the environment type and
 * Active Directory to decide whether the user is a cloud-service user. If so, it sets a five-digit
 * Registration from the user name and loads the accounts the user may open from groups ending in
 * -USERS. Role checks query Active Directory once per instance and cache the answer in nullable
 * fields. VerifyAccountPermissions combines these results, but its admin check and
 * IsMemberOfAbrechnungsdienstOperator consult CurrentUserInfo.Current rather than this instance.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using sytevel.Common.Extensions;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.DirectoryServices;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.RemoteDesktopServices;

namespace sytevel.Service.Core.CloudService.Model
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class UserInfo : Common.Core.CloudService.Interfaces.IUserInfo
    {
        #region Private Fields

        // Logger
        private readonly static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null means not yet evaluated. Each role check fills its field on the first call and
        /// returns the cached value afterwards, so directory changes during the instance's lifetime
        /// are not seen.
        /// </summary>
        private bool? isCloudServiceUser;
        private bool? isCloudServiceAdminUser;
        private bool? isMemberOfAbrechnungsdienstOperator;

        #endregion Private Fields

        #region Constructors

        public UserInfo(string userName)
        {
            Init(userName);
        }

        #endregion Constructors

        #region Public Properties

        public string UserName { get; private set; }

        /// <summary>
        /// Evaluated on every read through RemoteDesktopServicesHelper and not tied to UserName.
        /// </summary>
        public string ClientName => RemoteDesktopServicesHelper.GetClientMachineName(includeSessionId: false);

        public int SessionId => RemoteDesktopServicesHelper.GetClientSessionID();

        public string Registration { get; private set; }

        /// <summary>
        /// Keyed by account SamAccountName, with '(code) display name' as the value. Stays null
        /// when the constructor takes the non-cloud branch.
        /// </summary>
        public Dictionary<string, string> AvailableAccounts { get; private set; }

        #endregion Public Properties

        #region Private Methods

        private void Init(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName), $"Der Wert für den Benutzernamen darf nicht leer sein.");

            UserName = userName;
            logger.Trace("init UserInfo for User: {0}", this.UserName);

            // CloudService?
            if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService && IsCloudServiceUser())
            {
                // Info for a cloud-service user can be built only for the account running this
                // process, compared case-insensitively.
                ExceptionFactory.ThrowIf(!string.Equals(userName, Environment.UserName, StringComparison.OrdinalIgnoreCase), $"Der aktuelle Benutzer '{Environment.UserName}' hat keinen Zugriff auf die Benutzerinformationen für den Benutzer '{userName}'.");

                if (this.UserName.Length >= 5 && this.UserName.Left(5).IsNumeric())
                    Registration = this.UserName.Left(5);

                // Benutzer- und Account-Informationen lesen
                AvailableAccounts = GetAvailableAccounts();
            }
            else
            {
                // Non-cloud users, and every user outside the CloudService environment, share the
                // DEFAULT marker and get no account list.
                Registration = LicenceInfo.DEFAULT;
            }
        }

        public bool IsCloudServiceUser()
        {
            if (!isCloudServiceUser.HasValue)
            {
                isCloudServiceUser = false;

                string userName = UserName;

                // A cloud-service user is a domain user whose name starts with five digits, such
                // as 12345x.
                if (ActiveDirectoryHelper.IsDomainUser(CurrentEnvironment.GetDomainName(), userName) &&
                    userName.Length >= 5 && userName.Left(5).IsNumeric())
                {
                    isCloudServiceUser = true;
                }

                logger.Debug("username: '{0}' IsCloudServiceUser: '{1}'", userName, isCloudServiceUser.Value);
            }

            return isCloudServiceUser.Value;
        }

        public bool IsCloudServiceAdminUser()
        {
            if (!isCloudServiceAdminUser.HasValue)
            {
                isCloudServiceAdminUser = false;

                string userName = UserName;
                var settings = new Config.Service.Core.CloudService.Settings();

                // DomainAdminGroup may list several groups separated by semicolons, and membership
                // in any one of them is enough.
                if (ActiveDirectoryHelper.IsMemberOfAny(CurrentEnvironment.GetDomainName(), userName, settings.DomainAdminGroup.Split(';')))
                {
                    isCloudServiceAdminUser = true;
                }

                logger.Debug("username: '{0}' IsCloudServiceAdminUser: '{1}'", userName, isCloudServiceAdminUser.Value);
            }

            return isCloudServiceAdminUser.Value;
        }

        public bool IsMemberOfAbrechnungsdienstOperator()
        {
            if (!isMemberOfAbrechnungsdienstOperator.HasValue)
            {
                isMemberOfAbrechnungsdienstOperator = false;

                string userName = UserName;

                // Queried only in the CloudService environment and only when the process's current
                // user is not a cloud-service user; otherwise the cached answer stays false.
                if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService && !CurrentUserInfo.Current.IsCloudServiceUser())
                {
                    var settings = new Config.Service.Core.CloudService.Settings();

                    if (ActiveDirectoryHelper.IsMemberOf(CurrentEnvironment.GetDomainName(), userName, settings.AbrechnungsdienstOperatorGroup))
                    {
                        isMemberOfAbrechnungsdienstOperator = true;
                    }
                }
                logger.Debug("username: '{0}' IsMemberOfAbrechnungsdienstOperator: '{1}'", userName, isMemberOfAbrechnungsdienstOperator.Value);
            }

            return isMemberOfAbrechnungsdienstOperator.Value;
        }

        /// <summary>
        /// The order of checks matters. The argument and environment checks throw regardless of
        /// throwOnException. Admin users and public database aliases are then allowed for any
        /// registration, and only after that is AvailableAccounts consulted. With throwOnException
        /// false, a missing account returns false instead of throwing.
        /// </summary>
        public bool VerifyAccountPermissions(string registration, bool throwOnException = true)
        {
            bool hasAccount = false;

            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));
            registration.IsValidRegistrationNo(throwOnException: true);
            ExceptionFactory.ThrowIf(CurrentEnvironment.EnvironmentType != EnvironmentType.CloudService, $"Der Benutzer '{UserName}' hat keine Zugriffsrechte für den Account '{registration}'.");

            if (CurrentUserInfo.Current.IsCloudServiceAdminUser()) return true;

            // Alle Prüfnummern berechtigen immer auf öffentliche Datenbanken
            if (CurrentEnvironment.IsPublicDatabaseAlias(registration)) return true;

            string account = null;
            if (AvailableAccounts != null && AvailableAccounts.TryGetValue(registration, out account))
            {
                hasAccount = true;
            }

            // prüfe darauf, dass der User Zugriff auf Account hat
            ExceptionFactory.ThrowIf(!hasAccount && throwOnException, $"Der Benutzer '{UserName}' hat keine Zugriffsrechte für den Account '{registration}'.");

            return hasAccount;
        }

        private Dictionary<string, string> GetAvailableAccounts()
        {
            var accounts = new Dictionary<string, string>();
            var domainName = CurrentEnvironment.GetDomainName();

            logger.Trace("get available Accounts for User '{0}'.", UserName);
            var memberGroups = ActiveDirectoryHelper.GetGroupsOfMember(userName: UserName);
            // Only groups ending in -USERS name accounts. Stripping that six-character suffix, so
            // 12345-USERS gives 12345, yields the SamAccountName looked up below.
            var userMemberGroups = memberGroups.Where(group => group.EndsWith("-USERS", StringComparison.OrdinalIgnoreCase));

            foreach (var userMemberGroup in userMemberGroups.OrderBy(x => x))
            {
                var registration = userMemberGroup.Left(userMemberGroup.Length - 6); // -USERS wir abgezogen

                using (var pCtx = new PrincipalContext(ContextType.Domain, domainName))
                {
                    using (var usr = UserPrincipal.FindByIdentity(pCtx, IdentityType.SamAccountName, registration))
                    {
                        string userCode = usr.SamAccountName;
                        string userName = usr.DisplayName;

                        string accountText = $"({userCode}) {userName}".Trim();

                        // nur Pruefnummern zulassen
                        userCode.IsValidRegistrationNo(true);
                        // Groups are processed in sorted order, and a duplicate code keeps its
                        // first entry.
                        if (!accounts.ContainsKey(userCode))
                        {
                            accounts.Add(userCode, accountText);
                        }

                        logger.Trace("added '{0}' to available Accounts.", userCode);
                    }
                }
            }

            return accounts;
        }

        #endregion Private Methods
    }
}
