using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using sytevel.Service.Core.Security;
using Xunit;

namespace sytevel.Tests.ServiceCore
{
    public class CertificateValidatorTests
    {
        /// <summary>
        /// Runs the validator in an application domain of its own: its config file holds the issuer setting,
        /// and Mono reads the certificate stores (cached per domain) afresh there.
        /// </summary>
        public class Validation : MarshalByRefObject
        {
            public string Validate(byte[] certificate)
            {
                try
                {
                    new X509CertificateValidator().Validate(new X509Certificate2(certificate));
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.GetType().Name + ": " + ex.Message;
                }
            }
        }

        private static string DataFolder([CallerFilePath] string file = null) => Path.Combine(Path.GetDirectoryName(file), "Certificates");

        /// <summary>
        /// Certificates/ holds a test CA "CN=Test CA, O=Praxis", its client certificate "CN=12345, O=Praxis" and
        /// its empty CRL (valid 2000-2099). The online revocation check needs the CA among the trusted roots and
        /// its CRL in reach: Mono reads a store's CRLs from the *.crl files in the store's folder.
        /// </summary>
        [Theory]
        [InlineData("CN=Test CA, O=Praxis", true)]
        [InlineData("CN=Other CA, O=Praxis;CN=Test CA, O=Praxis", true)]
        [InlineData("CN=Other CA, O=Praxis", false)]
        [InlineData("", false)]
        public void Validator_accepts_only_client_certificates_of_the_configured_issuers(string issuers, bool accepted)
        {
            string folder = Path.Combine(Path.GetTempPath(), "validator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string current = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var config = File.Exists(current) ? XDocument.Load(current) : new XDocument(new XElement("configuration"));
            config.Root.AddFirst(new XElement("appSettings", new XElement("add", new XAttribute("key", "Service.Core.Xpo.IssuerDistinguishedNames"), new XAttribute("value", issuers))));
            string configFile = Path.Combine(folder, "service.config");
            config.Save(configFile);

            var root = new X509Certificate2(Path.Combine(DataFolder(), "ca.cer"));
            string crl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "Trust", "sytevel-test-ca.crl");
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(root);
            AppDomain domain = null;
            try
            {
                File.Copy(Path.Combine(DataFolder(), "ca.crl"), crl, true);
                domain = AppDomain.CreateDomain("Service", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
                var validation = (Validation)domain.CreateInstanceAndUnwrap(typeof(Validation).Assembly.FullName, typeof(Validation).FullName);

                string refusal = validation.Validate(File.ReadAllBytes(Path.Combine(DataFolder(), "client.cer")));

                if (accepted)
                {
                    Assert.Null(refusal);
                }
                else
                {
                    Assert.Contains("nicht von der erwarteten Zertifizierungsstelle", refusal);
                }
            }
            finally
            {
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                }
                File.Delete(crl);
                store.Remove(root);
                store.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
