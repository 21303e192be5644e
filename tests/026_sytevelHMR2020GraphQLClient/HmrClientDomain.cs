using System;
using System.IO;
using System.Xml.Linq;

namespace sytevel.Tests.HMR
{
    /// <summary>
    /// Runs HMR client checks in an application domain whose config file names the configuration folder
    /// (appSettings "Service.Core.CloudService.Konfigurationsverzeichnis"), as a program's .exe.config does:
    /// the folder is this test run's output folder, which holds hmr2011settings.json and hmr2020settings.json.
    /// </summary>
    public static class HmrClientDomain
    {
        private static readonly Lazy<AppDomain> Domain = new Lazy<AppDomain>(() =>
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var current = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var config = File.Exists(current) ? XDocument.Load(current) : new XDocument(new XElement("configuration"));
            var appSettings = new XElement("appSettings", new XElement("add",
                new XAttribute("key", "Service.Core.CloudService.Konfigurationsverzeichnis"), new XAttribute("value", baseDirectory)));
            config.Root.AddFirst(appSettings);
            var configFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            config.Save(configFile);
            return AppDomain.CreateDomain("HMR clients", null, new AppDomainSetup { ApplicationBase = baseDirectory, ConfigurationFile = configFile });
        });

        /// <summary>Creates <typeparamref name="T"/> in that domain; its methods run there.</summary>
        public static T Create<T>() where T : MarshalByRefObject
            => (T)Domain.Value.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
    }
}
