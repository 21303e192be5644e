using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using sytevel.Client.Dateitransfer.WorkerThreads;
using sytevel.Common.Core.Worker;
using sytevel.Common.Dateitransfer.Helpers;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Common.Dateitransfer.Model.FileTypes;
using sytevel.Components.Dateitransfer.bl.Client;
using sytevel.Components.Dateitransfer.bl.Client.WorkerThreads;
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
        public void Upload_worker_sends_allowed_files_and_moves_refused_and_imported_ones()
        {
            WorkerDomain.Run((workers, folder, port) => workers.Upload(folder, port), folder =>
            {
                Assert.Equal(new[] { "4711-Befund.HL7", "Befund.pdf" }, Names(folder, "Verarbeitet"));
                Assert.Equal(new[] { "Befund.exe", "Gross.pdf" }, Names(folder, "Abgelehnt"));
                Assert.Equal("%PDF", File.ReadAllText(Path.Combine(folder, "Server", "Upload", "Dateisystem", "Befund.pdf")));
                Assert.Equal("MSH|", File.ReadAllText(Path.Combine(folder, "Server", "Upload", "Interface", "Labor", "4711-Befund.HL7")));
            });
        }

        [Fact]
        public void Download_worker_saves_each_waiting_file_and_confirms_it()
        {
            WorkerDomain.Run((workers, folder, port) => workers.Download(folder, port), folder =>
            {
                Assert.Equal("ORU", File.ReadAllText(Path.Combine(folder, "Download", "Befunde", "4711-Brief.HL7")));
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Temp")));
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Server", "Download"), "*", SearchOption.AllDirectories));
            });
        }

        [Fact]
        public void Upload_and_download_worker_run_together_in_one_process()
        {
            WorkerDomain.Run((workers, folder, port) => workers.Both(folder, port), folder =>
            {
                Assert.Equal(new[] { "A.pdf", "B.pdf" }, Names(folder, "Verarbeitet"));
                Assert.Equal(new[] { "A.HL7", "B.HL7" }, Names(folder, Path.Combine("Download", "Befunde")));
            });
        }

        [Fact]
        public void Download_refuses_a_file_name_leaving_the_download_folder()
        {
            // The guard runs before the service is asked for the file.
            var client = new DateitransferServiceClient(ObjectServiceHost.CreateBinding(), new EndpointAddress("net.tcp://127.0.0.1:1/DateitransferService/IDateitransferCachedService"));
            var refusal = Assert.Throws<InvalidOperationException>(() => client.DownloadV4(Path.Combine("..", "4711-Brief.HL7")));
            Assert.Contains("liegt außerhalb des Ordners", refusal.Message);
        }

        private static string[] Names(string folder, string name)
        {
            return Directory.GetFiles(Path.Combine(folder, name)).Select(Path.GetFileName).OrderBy(file => file, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Runs in an application domain whose config file is the client program's, with the folders of the test:
        /// opens the stand-in service, starts the workers as the program does and waits for their outcome.
        /// </summary>
        public class Workers : MarshalByRefObject
        {
            public void Upload(string folder, int port)
            {
                DateitransferService.MaxFileSize = 100;
                Write(folder, Path.Combine("Dateisystem", "Befund.pdf"), "%PDF");
                Write(folder, Path.Combine("Dateisystem", "Befund.exe"), "MZ");
                Write(folder, Path.Combine("Dateisystem", "Gross.pdf"), new string('x', 200));
                Write(folder, Path.Combine("Schnittstelle", "Labor", "4711-Befund.HL7"), "MSH|");
                Run(folder, port, () => Directory.GetFiles(Path.Combine(folder, "Verarbeitet")).Length + Directory.GetFiles(Path.Combine(folder, "Abgelehnt")).Length == 4,
                    () => new UploadWorkerThread());
            }

            public void Download(string folder, int port)
            {
                Write(folder, Path.Combine("Server", "Download", "Befunde", "4711-Brief.HL7"), "ORU");
                Run(folder, port, () => File.Exists(Path.Combine(folder, "Server", "Downloaded", "Befunde", "4711-Brief.HL7")), () => new DownloadWorkerThread());
            }

            public void Both(string folder, int port)
            {
                foreach (string name in new[] { "A", "B" })
                {
                    Write(folder, Path.Combine("Dateisystem", name + ".pdf"), "%PDF");
                    Write(folder, Path.Combine("Server", "Download", "Befunde", name + ".HL7"), "ORU");
                }
                Run(folder, port, () => Directory.GetFiles(Path.Combine(folder, "Verarbeitet")).Length + Directory.GetFiles(Path.Combine(folder, "Download"), "*", SearchOption.AllDirectories).Length == 4,
                    () => new UploadWorkerThread(), () => new DownloadWorkerThread());
            }

            private static void Run(string folder, int port, Func<bool> done, params Func<TimerControlledWorker>[] start)
            {
                DateitransferService.Folder = Path.Combine(folder, "Server");
                ServiceHost host = ObjectServiceHost.Open(typeof(DateitransferService), port, null);
                try
                {
                    TimerControlledWorker[] workers = start.Select(worker => worker()).ToArray();
                    try
                    {
                        // Runs at the same time would close each other's cached client.
                        Wait(() => workers.Count(worker => worker.IsWorking) < 2 ? done() : throw new InvalidOperationException("Two runs overlap."));
                    }
                    finally
                    {
                        Array.ForEach(workers, worker => worker.Dispose());
                    }
                    Wait(() => workers.All(worker => !worker.IsWorking));
                }
                finally
                {
                    host.Abort();
                }
            }

            private static void Wait(Func<bool> condition)
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (!condition())
                {
                    if (watch.Elapsed > TimeSpan.FromSeconds(60))
                    {
                        throw new TimeoutException("The worker did not finish in time.");
                    }
                    Thread.Sleep(100);
                }
            }

            private static void Write(string folder, string name, string text)
            {
                string file = Path.Combine(folder, name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }
        }
    }

    /// <summary>
    /// The workers sign in only with a valid client certificate of the configured issuer in CurrentUser\My; on Mono
    /// that check builds the chain against the trusted roots of the user's new-format store (PEM files named by
    /// the OpenSSL subject hash in ~/.config/.mono/new-certs/Trust). For the time of a test a throwaway CA is put
    /// there and a client certificate of it into CurrentUser\My, and both are removed again. The client program's
    /// config file gets the test's folders, one-second frequencies, the CA as issuer and a free port.
    /// </summary>
    internal static class WorkerDomain
    {
        public static void Run(Action<TransferTests.Workers, string, int> run, Action<string> check)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string caName = "dateitransfer test ca " + Guid.NewGuid().ToString("N");
            var name = new X500DistinguishedName("CN=" + caName);
            DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1), to = DateTimeOffset.UtcNow.AddDays(1);
            X509Certificate2 root, client;
            using (RSA caKey = new RSACryptoServiceProvider(2048))
            using (RSA key = new RSACryptoServiceProvider(2048))
            {
                // Basic constraints: certificate authority.
                byte[] authority = Der(0xA3, Der(0x30, Der(0x30, Der(0x06, new byte[] { 0x55, 0x1D, 0x13 }), Der(0x01, new byte[] { 0xFF }), Der(0x04, Der(0x30, Der(0x01, new byte[] { 0xFF }))))));
                root = new X509Certificate2(Signed(caKey, Der(0x30, Der(0xA0, Der(0x02, new byte[] { 2 })), Der(0x02, new byte[] { 1 }), Algorithm, name.RawData,
                    Der(0x30, Time(from), Time(to)), name.RawData, PublicKey(caKey), authority)));
                client = new X509Certificate2(Signed(caKey, Der(0x30, Der(0xA0, Der(0x02, new byte[] { 2 })), Der(0x02, new byte[] { 2 }), Algorithm, name.RawData,
                    Der(0x30, Time(from), Time(to)), new X500DistinguishedName("CN=12345001").RawData, PublicKey(key))));
            }

            // OpenSSL subject hash: SHA-1 of the canonical name (UTF8String, lower case), first four bytes little-endian.
            byte[] hash = SHA1.Create().ComputeHash(Der(0x31, Der(0x30, Der(0x06, new byte[] { 0x55, 0x04, 0x03 }), Der(0x0C, Encoding.UTF8.GetBytes(caName)))));
            string trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust", BitConverter.ToUInt32(hash, 0).ToString("x8") + ".0");
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(trusted));
                File.WriteAllText(trusted, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(root.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
                store.Add(client);

                int port = FreePort.Get();

                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                var config = XDocument.Load(Path.Combine(baseDirectory, "sytevel.Dateitransfer.exe.config"));
                var settings = new Dictionary<string, string>
                {
                    ["Client.Dateitransfer.UploadFrequency"] = "1", ["Client.Dateitransfer.DownloadFrequency"] = "1",
                    ["Client.Dateitransfer.ClientUserName"] = "12345001", ["Client.Core.CloudService.CertficateIssuerDistinguishedName"] = root.Subject,
                };
                foreach (var setting in new[] { ("DateisystemVerzeichnis", "Dateisystem"), ("InterfaceUploadDirectory", "Schnittstelle"), ("AbgelehntVerzeichnis", "Abgelehnt"),
                    ("VerarbeitetVerzeichnis", "Verarbeitet"), ("InterfaceDownloadDirectory", "Download"), ("TempDirectory", "Temp") })
                {
                    Directory.CreateDirectory(Path.Combine(folder, setting.Item2));
                    settings["Client.Dateitransfer." + setting.Item1] = Path.Combine(folder, setting.Item2);
                }
                foreach (XElement add in config.Descendants("appSettings").Elements("add").Where(add => settings.ContainsKey((string)add.Attribute("key"))))
                {
                    add.SetAttributeValue("value", settings[(string)add.Attribute("key")]);
                }
                XAttribute address = config.Descendants("endpoint").Single(endpoint => (string)endpoint.Attribute("name") == "wsHttpDateitransfer").Attribute("address");
                address.Value = address.Value.Replace(":8740/", $":{port}/");
                string configFile = Path.Combine(folder, "client.config");
                config.Save(configFile);

                // The domain is not unloaded: Mono crashed unloading it after the worker's service calls.
                AppDomain domain = AppDomain.CreateDomain("Dateitransfer client", null, new AppDomainSetup { ApplicationBase = baseDirectory, ConfigurationFile = configFile });
                run((TransferTests.Workers)domain.CreateInstanceAndUnwrap(typeof(TransferTests.Workers).Assembly.FullName, typeof(TransferTests.Workers).FullName), folder, port);
                check(folder);
            }
            finally
            {
                store.Remove(client);
                store.Close();
                File.Delete(trusted);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// sha256WithRSAEncryption
        /// </summary>
        private static readonly byte[] Algorithm = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B }), Der(0x05));

        private static byte[] Signed(RSA key, byte[] content)
        {
            return Der(0x30, content, Algorithm, Der(0x03, new byte[] { 0 }, key.SignData(content, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
        }

        private static byte[] PublicKey(RSA key)
        {
            RSAParameters parameters = key.ExportParameters(false);
            byte[] rsaEncryption = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(0x05));
            return Der(0x30, rsaEncryption, Der(0x03, new byte[] { 0 }, Der(0x30, Der(0x02, new byte[] { 0 }, parameters.Modulus), Der(0x02, parameters.Exponent))));
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(part => part).ToArray();
            int length = content.Length;
            byte[] head = length < 0x80 ? new[] { tag, (byte)length } : length < 0x100 ? new byte[] { tag, 0x81, (byte)length } : new byte[] { tag, 0x82, (byte)(length >> 8), (byte)length };
            return head.Concat(content).ToArray();
        }

        private static byte[] Time(DateTimeOffset time)
        {
            return Der(0x17, Encoding.ASCII.GetBytes(time.UtcDateTime.ToString("yyMMddHHmmss'Z'", CultureInfo.InvariantCulture)));
        }
    }
}
