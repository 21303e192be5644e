namespace sytevel.Config.Service.Core.CloudService
{
    /// <summary>
    /// Settings of the cloud environment: domain, licence and configuration files, release groups and
    /// folders. Lists are separated by ';'. Files may contain environment variables (%NAME%).
    /// </summary>
    public class Settings : SettingsBase
    {
        public string Domain { get; set; } = "";

        public string PublicDatabaseAliases { get; set; } = "";

        public string GlobalLicenceFile { get; set; } = "";

        public string LicenceFile { get; set; } = "";

        public string IniFile { get; set; } = "";

        public string ProgressiveRelease { get; set; } = "";

        public string DefaultRelease { get; set; } = "";

        public string LegacyRelease { get; set; } = "";

        public string ForceLegacyReleaseGroups { get; set; } = "";

        public string ProgressiveReleaseExcludeGroups { get; set; } = "";

        public string MailversandGroup { get; set; } = "";

        public string CodierbelegRechenzentrumGroup { get; set; } = "";

        public string AbrechnungsdienstGroup { get; set; } = "";

        public string AbrechnungsdienstOperatorGroup { get; set; } = "";

        public string DomainAdminGroup { get; set; } = "";

        public string DataDrive { get; set; } = "";

        public string GlobalDirectionCenterDirectory { get; set; } = "";

        /// <summary>
        /// JSON file with the section "CloudServiceMailSettings".
        /// </summary>
        public string MailSettings { get; set; } = "";

        /// <summary>
        /// Folder that holds the settings files of the web clients (e.g. hmr2020settings.json).
        /// </summary>
        public string Konfigurationsverzeichnis { get; set; } = "";
    }
}
