namespace sytevel.Config.Client.CloudService.Launcher
{
    /// <summary>
    /// Settings of the CloudService Launcher (appSettings key "Client.CloudService.Launcher.&lt;property&gt;"):
    /// where the update information lies and which browser opens the login page.
    /// </summary>
    public class Settings : SettingsBase
    {
        public static Settings Default => new Settings();

        /// <summary>
        /// Address of the UpdateInfo XML of the launcher.
        /// </summary>
        public string UpdateInfoUrl { get; set; } = "";

        /// <summary>
        /// The login page opens in Microsoft Edge (version 78 or later) instead of Internet Explorer.
        /// </summary>
        public bool UseEdge { get; set; } = true;

        /// <summary>
        /// File name of the Edge program, looked for in its install folder.
        /// </summary>
        public string EdgeExecutable { get; set; } = "msedge.exe";
    }
}
