using System.Configuration;

namespace sytevel.Asello.Client.Properties
{
    /// <summary>
    /// Where the Asello API and the Asello application are reached (applicationSettings section of the program's .config).
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// Base address of the Asello API, ending in "/".
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string ApiAddress
        {
            get => (string)this[nameof(ApiAddress)];
            set => this[nameof(ApiAddress)] = value;
        }

        /// <summary>
        /// Address (URL or program) of the Asello application opened when no API key is stored.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string GuiAddress
        {
            get => (string)this[nameof(GuiAddress)];
            set => this[nameof(GuiAddress)] = value;
        }
    }
}
