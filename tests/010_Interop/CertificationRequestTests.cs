using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Xml.Linq;
using DevExpress.Xpo;
using sytevel.Common.Core.Extensions;
using sytevel.Management.CloudService.Tools.CertService.bl.Client;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model.Enumerations;
using sytevel.Service.Core.Host;
using Xunit;
using X509NameType = sytevel.Common.Core.Extensions.X509NameType;

namespace sytevel.Tests.CertService
{
    public class CertificationRequestTests
    {
        private static CertificationRequest NewRequest(Session session)
        {
            return new CertificationRequest(session)
            {
                Register = "12345", FirstName = "Erika", LastName = "Muster", Organisation = "Praxis Muster",
                Locality = "Berlin", Street = "Hauptstr 1", Telephone = "030 1234"
            };
        }

        [Theory]
        [InlineData(nameof(CertificationRequest.LastName), "", null, "LastName")]
        [InlineData(nameof(CertificationRequest.Telephone), null, null, "Telephone")]
        [InlineData(nameof(CertificationRequest.Organisation), "Praxis Muster, Berlin", "Die Praxisbezeichnung enthält ein ungültiges Zeichen.", null)]
        [InlineData(nameof(CertificationRequest.Street), "Hauptstr. 1", "Die Strasse enthält ein ungültiges Zeichen.", null)]
        [InlineData(nameof(CertificationRequest.Register), "1234+", "Die Registriernummer enthält ein ungültiges Zeichen.", null)]
        public void Request_fields_must_be_given_and_free_of_distinguished_name_characters(string property, string value, string message, string missing)
        {
            var request = NewRequest(new Session());
            typeof(CertificationRequest).GetProperty(property).SetValue(request, value);

            var error = Assert.ThrowsAny<ArgumentException>(() => request.CreateRequest("12345001", "geheim"));

            if (missing != null)
                Assert.Equal(missing, Assert.IsType<ArgumentNullException>(error).ParamName);
            else
                Assert.Equal(message, error.Message);
            Assert.Equal(RequestStatus.None, request.Status);
        }

        [Fact]
        public void Renewal_takes_the_request_fields_from_the_certificate_subject()
        {
            // Subject "CN=12345, G=Erika, SN=Muster, O=Praxis Muster, L=Berlin, STREET=Hauptstr 1", as CreateRequest asks for it.
            var certificate = new X509Certificate2(Convert.FromBase64String(Certificate));
            var request = new CertificationRequest(new Session());

            // The certificate is not in this user's store, so building the renewal request itself fails. The store is
            // opened by its Windows name "MY", which Mono keeps as a folder beside "My" (and MONO_IOMAP then mixes the
            // two up): the folder is removed again if this made it.
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "MY");
            bool existed = Directory.Exists(store);
            Assert.ThrowsAny<Exception>(() => request.CreateRenewRequest(certificate));
            if (!existed && Directory.Exists(store) && !Directory.EnumerateFileSystemEntries(store).Any())
                Directory.Delete(store);

            Assert.Equal(new[] { "12345", "Erika", "Muster", "Praxis Muster", "Berlin" },
                new[] { request.Register, request.FirstName, request.LastName, request.Organisation, request.Locality });
            Assert.Equal(RequestStatus.None, request.Status);
        }

        [Fact]
        public void Street_is_read_from_the_certificate_subject()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(Certificate));

            Assert.Equal("Hauptstr 1", certificate.GetDistinguishedNameInfo(X509NameType.Street));
        }

        [Fact]
        public void A_request_in_a_plain_session_can_be_deleted()
        {
            Assert.True(NewRequest(new Session()).CanBeDeleted());
        }

        [Fact]
        public void Request_info_file_round_trip_keeps_the_identity()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                string identity = Guid.NewGuid().ToString();
                new CertificationRequestInfo { Identity = identity }.Serialize(file);

                Assert.Equal(identity, CertificationRequestInfo.UnSerialize(file).Identity);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Request_and_renew_clients_reach_the_object_service()
        {
            int port = FreePort.Get();

            // The host program as built, in a process of its own: this part's classes are not in its reach.
            string folder = Path.Combine(Path.GetTempPath(), "host010-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sytevel.Service.Core.exe");
            File.Copy(exe, Path.Combine(folder, Path.GetFileName(exe)));
            var config = XDocument.Load(exe + ".config");
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "Service.Core.Host.Port").SetAttributeValue("value", port);
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "Service.Core.Host.Services").SetAttributeValue("value", typeof(HostObjectService).AssemblyQualifiedName);
            config.Save(Path.Combine(folder, Path.GetFileName(exe) + ".config"));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, Path.GetFileName(exe)) + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
            Process host = Process.Start(start);
            try
            {
                while (host.StandardOutput.ReadLine() is string line && line != "Press Enter to stop.") { }

                var address = new EndpointAddress($"net.tcp://127.0.0.1:{port}/HostObjectService/IObjectService");
                using (var client = new CertRequestServiceClient(ObjectServiceHost.CreateBinding(), address))
                {
                    client.ClientCredentials.UserName.UserName = "12345001";
                    client.ClientCredentials.UserName.Password = "geheim";
                    Assert.Contains("12345001", client.GetChannel().Hello().Result);

                    string identity;
                    using (var unitOfWork = client.GetClientUnitOfWork())
                    {
                        var request = NewRequest(unitOfWork);
                        request.ClientMachineName = Environment.MachineName;
                        identity = request.Identity;
                        unitOfWork.CommitChanges();
                    }

                    using (var unitOfWork = client.GetClientUnitOfWork())
                    {
                        var stored = new XPQuery<CertificationRequest>(unitOfWork)
                            .Where(r => r.Identity == identity && r.ClientMachineName == Environment.MachineName)
                            .FirstOrDefault();
                        Assert.Equal("Praxis Muster", stored?.Organisation);
                    }
                }

                // The renewal client signs in with its certificate alone; Mono's WCF does not send it, so the host finds no
                // caller ("Der Benutzername für die Identität '' konnte nicht ermittelt werden." in its log) and answers
                // with a fault instead of a session.
                var renewClient = new CertRenewServiceClient(ObjectServiceHost.CreateBinding(), address);
                renewClient.ClientCredentials.ClientCertificate.Certificate = new X509Certificate2(Convert.FromBase64String(Certificate));
                Assert.IsType<FaultException>(Record.Exception(() => renewClient.GetChannel().Hello()));
                renewClient.Abort();
            }
            finally
            {
                host.StandardInput.WriteLine();
                host.WaitForExit();
                Directory.Delete(folder, true);
            }
        }

        private const string Certificate =
            "MIICvDCCAiWgAwIBAgIUWEAZBps8O/0SC0oJVNq4si4HB4swDQYJKoZIhvcNAQELBQAwbzEOMAwGA1UEAwwFMTIzNDUxDjAMBgNVBCoMBUVyaWthMQ8wDQYDVQQEDAZNdXN0ZXIxFjAUBgNVBAoMDVByYXhpcyBNdXN0ZXIxDzANBgNVBAcMBkJlcmxpbjETMBEGA1UECQwKSGF1cHRzdHIgMTAgFw0yNjEyMTMyMjUxMDJaGA8yMTI2MTExOTIyNTEwMlowbzEOMAwGA1UEAwwFMTIzNDUxDjAMBgNVBCoMBUVyaWthMQ8wDQYDVQQEDAZNdXN0ZXIxFjAUBgNVBAoMDVByYXhpcyBNdXN0ZXIxDzANBgNVBAcMBkJlcmxpbjETMBEGA1UECQwKSGF1cHRzdHIgMTCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEA062RqTdRZENUu7e+zDx4wzUnl6V+d2yZ7ittjlfmL3GAhZtNKMusnhmoz9p4tpEnxMhb+bdYOSiAmgg/VZHITVvnG48dBLCkcVdJwP161WIdEjdl2HHufFzbf+GSWBb132qXESyPmtLJtv8MfXHz4E71yj9CSeTgJCdCZwEI720CAwEAAaNTMFEwHQYDVR0OBBYEFIrOoGq2yPpKKmQ8tweRVo7IR7HdMB8GA1UdIwQYMBaAFIrOoGq2yPpKKmQ8tweRVo7IR7HdMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAB2vvwkYWhXwosewBy2T6lNQWsayWi6Z7VrVhxVFdHdwk4L8Bgc/C9WRockcbNDTVnkGCgUN2sF5uigafO3UxMx2uVhiSaL2KfEkT2qK/4Zj9En2cx+M7vmAwF6kHBunSlkl9A7fDahsZQYpGx/LMbO9LfUxSLhQP3yOaqlNwocw=";
    }
}
