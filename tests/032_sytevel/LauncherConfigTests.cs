using System;
using System.IO;
using sytevel.Common.Core.Xml;
using sytevel.Common.SYREVAN.Launcher.Model;
using Xunit;

namespace sytevel.Tests.Launcher
{
    public class LauncherConfigTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));

        public LauncherConfigTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private LauncherConfig Config() => new LauncherConfig { ApplicationDirectory = folder, WorkingDirectory = folder };

        [Fact]
        public void The_launcher_configuration_is_read_from_XML_and_validated()
        {
            string file = Path.Combine(folder, "Launcher.xml");
            XmlHelper.XmlSerialize(Config(), file);
            LauncherConfig config = XmlHelper.XmlUnSerialize<LauncherConfig>(file);
            Assert.Equal("TZalravia.Application.1", config.ProgId);
            Assert.Equal(folder, config.WorkingDirectory);

            File.WriteAllText(Path.Combine(folder, config.Executeable), string.Empty);
            config.Validate(null);
            config.Executeable = "FEHLT.EXE";
            Assert.Throws<DirectoryNotFoundException>(() => config.Validate(null));
        }

        [Theory]
        [InlineData(nameof(LauncherConfig.ProductName))]
        [InlineData(nameof(LauncherConfig.ProgId))]
        [InlineData(nameof(LauncherConfig.ApplicationDirectory))]
        [InlineData(nameof(LauncherConfig.WorkingDirectory))]
        public void A_required_field_left_empty_is_named(string property)
        {
            LauncherConfig config = Config();
            typeof(LauncherConfig).GetProperty(property).SetValue(config, string.Empty);
            Assert.Equal(property, Assert.Throws<ArgumentNullException>(() => config.Validate(null)).ParamName);
        }
    }
}
