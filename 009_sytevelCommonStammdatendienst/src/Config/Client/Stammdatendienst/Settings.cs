namespace sytevel.Config.Client.Stammdatendienst
{
    /// <summary>
    /// Settings of the master data service client.
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Name of the client endpoint in the program's system.serviceModel section.
        /// </summary>
        public string ConfigurationName { get; set; } = "StammdatendienstService";
    }
}
