namespace sytevel.Config.Service.SYREVAN.Reporting
{
    /// <summary>
    /// Settings of the reports: tables report scripts may name besides their own (separated by ';').
    /// </summary>
    public class Settings : SettingsBase
    {
        public string ValidReportScriptTables { get; set; } = "";
    }
}
