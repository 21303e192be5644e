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

            // Lazy creation is unsynchronised; concurrent first calls may each build a dictionary
            // and lose entries.
            if (userInfos == null)
            {
                userInfos = new Dictionary<string, IUserInfo>();
            }

            if (!userInfos.TryGetValue(userName, out result))
            {
                // Keyed by result.UserName; if that differs from the argument, the lookup misses
                // and Add can throw on a duplicate key.
                result = new Model.UserInfo(userName);
                lock (userInfos)
                {
                    userInfos.Add(result.UserName, result);
                }
            }

            return result;
        }
    }
}
