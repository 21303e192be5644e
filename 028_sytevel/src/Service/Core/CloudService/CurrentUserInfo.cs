using NLog;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;

using sytevel.Common.Core.CloudService.Interfaces;
namespace sytevel.Service.Core.CloudService
{
    /// <summary>
    /// Hilfsklasse zur Ermittlung diverser Informationen des aktuellen Anwenders
    /// </summary>
    public static class CurrentUserInfo
    {
        /// <summary>
        /// Per-process cache keyed by user name; entries are never removed.
        /// </summary>
        private static Dictionary<string, IUserInfo> userInfos;

        private static readonly object userInfosLock = new object();

        /// <summary>
        /// Liefert Information zum aktuellen Anwender
        /// </summary>
        public static IUserInfo Current
        {
            get 
            {
                // Resolves by Windows account name of the process, so impersonation or service
                // identities determine which entry is used.
                return GetUserInfo(Environment.UserName);
            }
        }

        /// <summary>
        /// Liefert zur angegebenen Benutzernamen die zugehörigen Informationen
        /// </summary>
        /// <param name="userName">Benutzername, zu dem die Informationen geliefert werden sollen</param>
        public static IUserInfo GetUserInfo(string userName)
        {
            IUserInfo result = null;

            // Creation, lookup and add run under one lock, so concurrent calls neither read the
            // dictionary while another adds nor add the same user twice.
            lock (userInfosLock)
            {
                if (userInfos == null)
                {
                    userInfos = new Dictionary<string, IUserInfo>();
                }

                if (!userInfos.TryGetValue(userName, out result))
                {
                    // Keyed by result.UserName, which UserInfo takes from the argument.
                    result = new Model.UserInfo(userName);
                    userInfos.Add(result.UserName, result);
                }
            }

            return result;
        }
    }
}
