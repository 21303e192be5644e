using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using sytevel.Applications.CloudService.Launcher.app;
using sytevel.Applications.CloudService.Launcher.app.Model;
using sytevel.Common.Core.CommandLineParser.Model;
using Xunit;

namespace sytevel.Tests.CloudService
{
    public class LauncherTests
    {
        [Theory]
        [InlineData("Launch -r 01234", typeof(LaunchOptions), false)]
        [InlineData("Update -s -r 01234", typeof(UpdateOptions), true)]
        [InlineData("Upload", typeof(UploadOptions), false)]
        public void Verbs_are_read_with_register_and_silent_switch(string arguments, Type verb, bool silent)
        {
            Assert.True(new ClientOptions().ParseArguments(arguments.Split(' '), out CommandOptions<string> options));

            Assert.IsType(verb, options);
            Assert.Equal(verb == typeof(UploadOptions) ? null : "01234", (options as LaunchOptions)?.Register);
            Assert.Equal(silent, (options as UpdateOptions)?.Silent == true);
        }

        [Theory]
        [InlineData("1234")]
        [InlineData("0123a")]
        public void Launch_refuses_a_register_that_is_not_five_digits(string register)
        {
            Assert.True(new ClientOptions().ParseArguments(new[] { "Launch", "-r", register }, out CommandOptions<string> options));
            Assert.Throws<ArgumentException>(() => options.Execute());
        }

        [Fact]
        public void Edge_from_the_registry_is_used_from_version_78()
        {
            const string REGKEY = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{56EB18F8-B008-4CBD-B6D2-8C97FE7E9062}";
            string location = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(location);
            File.WriteAllText(Path.Combine(location, "msedge.exe"), "");
            var getEdgeExecutable = typeof(CloudServiceLauncher).GetMethod("GetEdgeExecutable", BindingFlags.NonPublic | BindingFlags.Instance);
            var launcher = new CloudServiceLauncher(null, null);
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(REGKEY))
                {
                    key.SetValue("location", location);
                    key.SetValue("pv", "77.0.235.9");
                }
                Assert.Null(getEdgeExecutable.Invoke(launcher, null));

                using (var key = Registry.LocalMachine.CreateSubKey(REGKEY))
                {
                    key.SetValue("pv", "120.0.2210.91");
                }
                Assert.Equal(Path.Combine(location, "msedge.exe"), getEdgeExecutable.Invoke(launcher, null));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(REGKEY, false);
                Directory.Delete(location, true);
            }
        }
    }
}
