using System.Collections.Generic;

namespace sytevel.Common.Core.CloudService.Interfaces
{
    /// <summary>
    /// Identity of the current Windows session user together with cloud role checks.
    /// </summary>
    public interface IUserInfo
    {
        string UserName { get; }
        string ClientName { get; }
        /// <summary>
        /// Identifies the terminal session the user works in.
        /// </summary>
        int SessionId { get; }

        /// <summary>
        /// Name des Logins
        /// </summary>
        /// <remarks>
        /// Login-Name des Users am Windows ist immer UserName.
        /// Registration darf man nie leer ist bzw. immer mit entsprechende Wert belegt ist.
        /// </remarks>
        string Registration { get; }

        /// <summary>
        /// Prüft ob der User ein gültiger Cloud-Service-User ist.
        /// </summary>
        bool IsCloudServiceUser();

        /// <summary>
        /// Prüft ob der User ein gültiger Cloud-Service-Admin-User ist.
        /// </summary>
        bool IsCloudServiceAdminUser();

        /// <summary>
        /// Checks membership in the operator group of the billing service.
        /// </summary>
        bool IsMemberOfAbrechnungsdienstOperator();

        /// <summary>
        /// Prüft ob der User berechtigt ist für den Zugriff auf Account in der gesamten Client-Data.
        /// </summary>
        /// <param name="register">Registration des Accounts in dem sich File befindet.</param>
        bool VerifyAccountPermissions(string register, bool throwOnException = true);

        /// <summary>
        /// Accounts the user may access; the dictionary key is expected to be the account
        /// registration.
        /// </summary>
        Dictionary<string, string> AvailableAccounts { get; }
    }
}
