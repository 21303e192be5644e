namespace sytevel.Config.Common.Zertifikatsdienst
{
    /// <summary>
    /// Settings of the certificate service (appSettings key "Common.Zertifikatsdienst.&lt;property&gt;").
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Certificate template of the CA that submitted requests ask for ("CertificateTemplate:&lt;name&gt;").
        /// </summary>
        public string TemplateName { get; set; } = "";
    }
}
