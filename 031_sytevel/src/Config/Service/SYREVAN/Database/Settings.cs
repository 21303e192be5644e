namespace sytevel.Config.Service.SYREVAN.Database
{
    /// <summary>
    /// Settings of the practice database: the data dictionary versions the application expects
    /// (major.minor with '.' as separator, e.g. "7.28") and whether the entities also write the
    /// columns of the legacy layout.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string DB_VERSION_TPBCL { get; set; } = "7.28";

        public string DB_VERSION_XMIG { get; set; } = "7.28";

        public bool? UseCompatibilityMode { get; set; } = true;
    }
}
