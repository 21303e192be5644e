namespace sytevel.Common.Configuration.Settings
{
    using System;

    /// <summary>
    /// One environment variable to set, as listed in the configuration
    /// (EnvironmentSettings:Variables)
    /// </summary>
    public class EnvironmentVariableEntry
    {
        /// <summary>
        /// The name of the variable
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value of the variable
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Where the variable is stored (Process, User or Machine)
        /// </summary>
        public EnvironmentVariableTarget Scope { get; set; }
    }
}
