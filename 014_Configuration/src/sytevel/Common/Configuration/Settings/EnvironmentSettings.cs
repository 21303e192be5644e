namespace sytevel.Common.Configuration.Settings
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Extensions.Configuration;

    /// <summary>
    /// An object model to add environment variables
    /// </summary>
    public class EnvironmentSettings
    {
        /// <summary>
        /// Set the environment variables
        /// </summary>
        public static void SetEnvironmentVariables()
        {
            // The JSON file is required, so a missing file in the working directory throws here.
            // Variables starting with the prefix are added after it and override its keys, with
            // the prefix stripped.
            var config = new ConfigurationBuilder()
                .SetBasePath(Environment.CurrentDirectory)
                .AddJsonFile(ConfigurationDefaults.ConfigurationFile, optional: false, reloadOnChange: true)
                .AddEnvironmentVariables(ConfigurationDefaults.EnvironmentVariablesPrefix)
                .Build();

            var settings = new EnvironmentSettings();
            // Binding fills the default list; with no section the list stays empty and nothing is
            // set.
            config.GetSection(nameof(EnvironmentSettings)).Bind(settings);

            foreach (EnvironmentVariableEntry entry in settings.Variables)
            {
                // Each entry applies its own scope.
                System.Environment.SetEnvironmentVariable(entry.Name, entry.Value, entry.Scope);
            }
        }

        /// <summary>
        /// The list of environment variables to add
        /// </summary>
        public List<EnvironmentVariableEntry> Variables { get; set; } = new List<EnvironmentVariableEntry>();
    }
}
