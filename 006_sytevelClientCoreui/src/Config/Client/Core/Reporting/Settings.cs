namespace sytevel.Config.Client.Core.Reporting
{
    /// <summary>
    /// Settings of the report centre (appSettings key "Client.Core.Reporting.&lt;property&gt;").
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Paths of the assemblies holding the reports, separated by ';'.
        /// </summary>
        public string ReportAssemblies { get; set; } = "";
    }
}
