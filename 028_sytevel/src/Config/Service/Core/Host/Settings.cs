namespace sytevel.Config.Service.Core.Host
{
    /// <summary>
    /// Settings of the console service host (sytevel.Service.Core.exe).
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Port of the first service on 127.0.0.1; each further service takes the next port.
        /// </summary>
        public int Port { get; set; } = 8733;

        /// <summary>
        /// Assembly-qualified names of the service classes to open, separated by ';'.
        /// </summary>
        public string Services { get; set; } = "sytevel.Service.Core.Host.HostObjectService, sytevel.Service.Core; sytevel.Service.Core.Host.HostCachedObjectService, sytevel.Service.Core";

        /// <summary>
        /// Assembly-qualified name of the UserNamePasswordValidator that checks the callers' credentials, e.g.
        /// "sytevel.Service.Core.Security.UserNamePasswordValidator, sytevel.Service.Core" (needs the domain);
        /// empty takes the user name as sent.
        /// </summary>
        public string UserNamePasswordValidator { get; set; } = "";
    }
}
