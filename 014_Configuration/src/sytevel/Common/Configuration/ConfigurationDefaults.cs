namespace sytevel.Common.Configuration
{
    /// <summary>
    /// Some common configuration referring to the config files
    /// </summary>
    public static class ConfigurationDefaults
    {
        /// <summary>
        /// The common prefix of  environment variables
        /// </summary>
        public const string EnvironmentVariablesPrefix = "sytevel_";

        /// <summary>
        /// The common configuration file name
        /// </summary>
        public const string ConfigurationFile = "appsettings.json";
    }
}
