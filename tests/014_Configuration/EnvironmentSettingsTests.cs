using System;
using System.IO;
using sytevel.Common.Configuration.Settings;
using Xunit;

namespace sytevel.Tests.Configuration
{
    public class EnvironmentSettingsTests
    {
        [Fact]
        public void SetEnvironmentVariables_sets_the_variables_from_appsettings()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            var previous = Environment.CurrentDirectory;
            File.WriteAllText(Path.Combine(directory.FullName, "appsettings.json"),
                "{ \"EnvironmentSettings\": { \"Variables\": [ { \"Name\": \"SYTEVEL_TEST_VAR\", \"Value\": \"42\", \"Scope\": \"Process\" } ] } }");
            try
            {
                Environment.CurrentDirectory = directory.FullName;
                EnvironmentSettings.SetEnvironmentVariables();
                Assert.Equal("42", Environment.GetEnvironmentVariable("SYTEVEL_TEST_VAR"));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Environment.SetEnvironmentVariable("SYTEVEL_TEST_VAR", null);
            }
        }
    }
}
