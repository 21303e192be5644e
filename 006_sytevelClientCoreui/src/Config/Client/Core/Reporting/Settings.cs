using System.Configuration;

namespace sytevel.Config.Client.Core.Reporting
{
    /// <summary>
    /// Settings of the report centre, from the program's appSettings.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Paths of the assemblies holding the reports, separated by ';'
        /// (appSettings key "Client.Core.Reporting.ReportAssemblies").
        /// </summary>
        public string ReportAssemblies { get; set; } = ConfigurationManager.AppSettings["Client.Core.Reporting.ReportAssemblies"] ?? "";
    }
}
