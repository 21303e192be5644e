namespace sytevel.Config.Service.Core.Xpo
{
    /// <summary>
    /// Settings of the object services and their security checks. Lists are separated by ';'.
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Domain against which user names and passwords are checked.
        /// </summary>
        public string Domain { get; set; } = "";

        /// <summary>
        /// Groups of which a user must belong to one.
        /// </summary>
        public string DomainUserGroups { get; set; } = "";

        /// <summary>
        /// Distinguished names of the accepted issuers of client certificates; empty accepts none.
        /// </summary>
        public string IssuerDistinguishedNames { get; set; } = "";

        /// <summary>
        /// Reach account data as the calling Windows user when the caller allows impersonation.
        /// </summary>
        public bool UseImpersonationWhenAvailable { get; set; }
    }
}
