using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using sytevel.Common.Dateitransfer.Helpers;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using sytevel.Common.Dateitransfer.Model.FileTypes;
using sytevel.Components.Dateitransfer.bl.Client;
using sytevel.Service.Core.Host;
using sytevel.Stubs.Dateitransfer;
using Xunit;

namespace sytevel.Tests.Dateitransfer
{
    public class FileTypeTests
    {
        [Fact]
        public void File_types_names_and_relative_paths()
        {
            Assert.StartsWith("Alle gültigen Dateitypen|*.", FileTypeHelper.GetFileTypesString());
            Assert.Contains(".HL7;", FileTypeHelper.GetAllowedFileTypes());

            // Whole extensions only: no extension and ".D" (part of ".ODT;") are not allowed.
            var names = new[] { "Befund.pdf", "Befund", "Befund.D" };
            var task = new UploadTask(null, new Stream[] { Stream.Null, Stream.Null, Stream.Null }, names, 100);
            Assert.Equal("Befund" + Environment.NewLine + "Befund.D" + Environment.NewLine, task.GetFilesNotAllowed());

            Assert.Equal("4711", new FileTransferFileInfoV4 { SourceFileName = "4711-Befund.HL7" }.GetPatientUserKey());

            // The folder is named like the file; only the file name itself is cut off.
            char separator = Path.DirectorySeparatorChar;
            string root = Path.Combine(Path.GetTempPath(), "Schnittstelle");
            string relative = PathHelper.GetRelativePath(root, Path.Combine(root, "Befund.HL7", "Befund.HL7"));
            Assert.Equal("Befund.HL7" + separator, relative.TrimStart(separator));
        }
    }

    public class TransferTests
    {
        [Fact]
        public void Client_uploads_to_and_downloads_from_the_service()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(folder);
                TransferDomain.Create<Transfer>(folder).Run(folder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Runs in an application domain whose config file holds the client's folder settings.
        /// </summary>
        public class Transfer : MarshalByRefObject
        {
            public void Run(string folder)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                DateitransferService.Folder = Path.Combine(folder, "Server");
                ServiceHost host = ObjectServiceHost.Open(typeof(DateitransferService), port, null);
                try
                {
                    var address = new EndpointAddress($"net.tcp://127.0.0.1:{port}/DateitransferService/IDateitransferCachedService");
                    using (var client = new DateitransferServiceClient(ObjectServiceHost.CreateBinding(), address))
                    {
                        // Signs in as CreateServiceClient does, with the Windows user of the settings.
                        client.ClientCredentials.Windows.ClientCredential = new NetworkCredential("12345001", "geheim");
                        Assert.Equal(DateitransferService.MaxFileSize, client.GetMaxFileSize());

                        // Upload (job 1): an interface file keeps its path below the upload folder.
                        string upload = Path.Combine(folder, "Upload", "Labor", "4711-Befund.HL7");
                        Directory.CreateDirectory(Path.GetDirectoryName(upload));
                        File.WriteAllText(upload, "MSH|^~\\&|");
                        long reported = 0;
                        var result = client.UploadV4(upload, "", DestinationTypeV4.Interface, e => reported = e.BytesRead);
                        Assert.Equal(FileTransferStatus.Imported, result.FileTransferStatus);
                        Assert.Equal(9, reported);
                        Assert.Equal("MSH|^~\\&|", File.ReadAllText(Path.Combine(DateitransferService.Folder, "Upload", "Interface", "Labor", "4711-Befund.HL7")));

                        // Download (job 2): a waiting file lands in the download folder and is confirmed.
                        string waiting = Path.Combine(DateitransferService.Folder, "Download", "Befunde", "4711-Brief.HL7");
                        Directory.CreateDirectory(Path.GetDirectoryName(waiting));
                        File.WriteAllText(waiting, "ORU");
                        string name = Assert.Single(client.GetFilesToDownload().Files);
                        Assert.Throws<InvalidOperationException>(() => client.DownloadV4(Path.Combine("..", "4711-Brief.HL7")));
                        client.DownloadV4(name);
                        client.SetDownloadSuccessful(name);
                        Assert.Equal("ORU", File.ReadAllText(Path.Combine(folder, "Download", "Befunde", "4711-Brief.HL7")));
                        Assert.False(client.GetFilesToDownload().HasFiles);
                    }
                }
                finally
                {
                    host.Abort();
                }
            }
        }
    }

    internal static class TransferDomain
    {
        public static T Create<T>(string folder) where T : MarshalByRefObject
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string current = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var config = File.Exists(current) ? XDocument.Load(current) : new XDocument(new XElement("configuration"));
            var appSettings = new XElement("appSettings");
            foreach (var setting in new[] { ("InterfaceUploadDirectory", "Upload"), ("InterfaceDownloadDirectory", "Download"), ("TempDirectory", "Temp") })
            {
                Directory.CreateDirectory(Path.Combine(folder, setting.Item2));
                appSettings.Add(new XElement("add", new XAttribute("key", "Client.Dateitransfer." + setting.Item1), new XAttribute("value", Path.Combine(folder, setting.Item2))));
            }
            config.Root.AddFirst(appSettings);
            string configFile = Path.Combine(folder, "client.config");
            config.Save(configFile);
            AppDomain domain = AppDomain.CreateDomain("Dateitransfer client", null, new AppDomainSetup { ApplicationBase = baseDirectory, ConfigurationFile = configFile });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
