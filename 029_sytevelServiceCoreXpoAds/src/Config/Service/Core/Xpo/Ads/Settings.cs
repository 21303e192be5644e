namespace sytevel.Config.Service.Core.Xpo.Ads
{
    /// <summary>
    /// Settings of the Advantage connections.
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// TCP port of the Advantage servers, appended to server names that carry none; 0 appends none.
        /// </summary>
        public int LAN_PORT { get; set; }
    }
}
