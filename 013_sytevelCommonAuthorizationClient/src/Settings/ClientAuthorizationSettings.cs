namespace sytevel.Common.Authorization.Client.Settings
{
    /// <summary>
    /// Bound from the configuration section named ClientAuthorizationSettings.
    /// </summary>
    public class ClientAuthorizationSettings
    {
        /// <summary>Client (account) name this client signs in with.</summary>
        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// Minutes before expiry at which a token counts as about to expire.
        /// </summary>
        public int TokenExpirationLimit { get; set; } = 1;
    }
}
