/*
 * WCF client for the file-transfer service. A static factory builds a client from a named endpoint
 * configuration and attaches Windows credentials, a client certificate and chain-trust checking of
 * the service certificate. It then makes a first call to open the channel and registers the client
 * with the cached base class, where callers read it back. Downloads stream a file into the temp
 * folder, then move it below the interface download folder after checking that the target stays
 * inside that folder. Uploads wrap the local file in a progress-reporting stream and send it
 * through a version-specific contract call.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core;
using sytevel.Common.Dateitransfer;
using sytevel.Common.Dateitransfer.Contract;
using sytevel.Common.Dateitransfer.Helpers;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using sytevel.Config.Client.Dateitransfer;
using sytevel.Core.bl.XPO.TZalravia.Database;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;

namespace sytevel.Components.Dateitransfer.bl.Client
{
    using sytevel.Common.Core.Xpo.Service.Contract;
    using sytevel.Core.bl.XPO.TZalravia.DB;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// WCF client for the file-transfer service; the client created last is kept by the cached base
    /// class and reached through the static Client and GetClient accessors.
    /// </summary>
    public class DateitransferServiceClient : CachedObjectServiceClient<IDateitransferCachedService>
    {
        #region Static Methods

        public static async Task CreateServiceClientAsync(string confName, X509Certificate2 clientCertificate, string userName, string password, CancellationToken cancellationToken)
        {
            // The token only matters before the work starts; once CreateServiceClient is running
            // it completes regardless of cancellation. A token cancelled in time makes the awaited
            // task throw TaskCanceledException.
            await Task.Run(() => CreateServiceClient(confName, clientCertificate, userName, password), cancellationToken);
        }

        public static void CreateServiceClient(string confName, X509Certificate2 clientCertificate, string userName, string password)
        {
            DateitransferServiceClient client = new DateitransferServiceClient(confName);
            #region Client credentials
            //set client credentials
            client.ClientCredentials.Windows.ClientCredential = new NetworkCredential(userName, password);
            // Delegation lets the service use the supplied Windows identity for calls to further
            // machines, not only on the service itself.
            client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
            //set client certificate
            client.ClientCredentials.ClientCertificate.Certificate = clientCertificate;
            // ChainTrust accepts the service certificate only if it chains to a trusted root. The
            // Hello call below is the first operation, so a failure to connect or authenticate
            // throws there, before the client is registered.
            client.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.ChainTrust;
            #endregion
            // access client channel
            client.GetChannel().Hello();
            // register the client for the process
            RegisterClient(client);
        }
        #endregion

        #region Constructors

        public DateitransferServiceClient(string confName) : base(confName)
        {
        }

        /// <summary>
        /// Builds a client from an explicit binding and address instead of a named configuration;
        /// CreateServiceClient does not use this path.
        /// </summary>
        public DateitransferServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        #endregion

        #region Public Members

        #region V4

        public bool IsLegacyMode()
        {
            return Channel.IsLegacyMode();
        }

        /// <summary>
        /// Tells the service the file has been received; the worker calls this only after
        /// DownloadV4 has returned.
        /// </summary>
        public void SetDownloadSuccessful(string fileName)
        {
            Settings settings = new Settings();
            Channel.SetDownloadSuccessful(new FileToDownloadRequest { File = fileName });
        }

        /// <summary>
        /// The destination is resolved and checked before the service is contacted, so a name
        /// pointing outside the download folder throws without transferring anything. The file
        /// lands in the temp folder first and is moved only if that copy exists. MoveTo throws if a
        /// file already exists at the destination, which leaves the temp copy in place.
        /// </summary>
        public void DownloadV4(string fileName)
        {
            Settings settings = new Settings();
            string destFileName = GetPathInsideDirectory(settings.InterfaceDownloadDirectory, fileName);
            FileTransferFileInfoV4 result = Channel.DownloadV4(new FileToDownloadRequest { File = fileName });
            // tranfer file
            FileInfo fileInfo = TranferFileV4(result);
            if (fileInfo.Exists)
            {
                string destFileDirectory = Path.GetDirectoryName(destFileName);
                // check if destination directory exists
                if (!Directory.Exists(destFileDirectory))
                {
                    // Creates any missing parent folders, for example for a file name such as
                    // 'sub\a.txt'.
                    Directory.CreateDirectory(destFileDirectory);
                }
                // move file
                fileInfo.MoveTo(destFileName);
            }
        }

        /// <summary>
        /// Resolves relativePath against baseDirectory and rejects results outside it. With base
        /// C:\In, 'sub\a.txt' gives C:\In\sub\a.txt and passes, while '..\x.txt' gives C:\x.txt and
        /// throws. An empty base means the current directory.
        /// </summary>
        private static string GetPathInsideDirectory(string baseDirectory, string relativePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            // The trailing separator stops sibling folders from passing: C:\Inbox\a.txt does not
            // start with C:\In\. It also means the base folder itself never passes; only paths
            // below it do.
            string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            // The comparison ignores case. An absolute relativePath replaces the base in
            // Path.Combine and passes only if it still points inside the folder.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(string.Format("Die Datei '{0}' liegt außerhalb des Ordners '{1}'.", relativePath, basePath));
            return fullPath;
        }

        /// <summary>
        /// Streams the service's file into the temp folder under the name derived from the transfer
        /// info and returns the written file. The temp folder must already exist, otherwise
        /// DirectoryNotFoundException is thrown.
        /// </summary>
        private FileInfo TranferFileV4(FileTransferFileInfoV4 fileInfo)
        {
            FileInfo result = null;
            try
            {
                Settings settings = new Settings();
                if (!Directory.Exists(settings.TempDirectory))
                    throw new DirectoryNotFoundException(string.Format("Der angegebene Ordner '{0}' existiert nicht.", settings.TempDirectory));
                string destinationDirectory = Path.Combine(settings.TempDirectory);
                if (!Directory.Exists(destinationDirectory))
                    Directory.CreateDirectory(destinationDirectory);
                string destinationFileName = Path.Combine(destinationDirectory, FileTransferFileInfoV4Extensions.GetDestinationFileName(fileInfo));
                // read byte 2KB
                int readFileBufferSize = 2048;
                byte[] buffer = new byte[readFileBufferSize];
                Logging.Write(string.Format("receiving document data for {0}", destinationFileName));
                // Both the incoming service stream and the output file are disposed when the block
                // ends, even on failure. CreateNew throws if the temp folder already holds a file
                // of that name, for example from an earlier pass whose move did not happen.
                using (fileInfo.FileByteStream)
                using (FileStream outStream = new FileStream(destinationFileName, FileMode.CreateNew, FileAccess.Write))
                {
                    while (true)
                    {
                        // Copies in 2 KB chunks until Read returns 0 at the end of the stream, and
                        // short reads are written as they come. A 5000-byte file, for example, is
                        // written as 2048, 2048 and 904 bytes.
                        int numBytesToRead = fileInfo.FileByteStream.Read(buffer, 0, readFileBufferSize);
                        if (numBytesToRead == 0)
                            break;
                        outStream.Write(buffer, 0, numBytesToRead);
                    }
                    Logging.Write(string.Format("{1} bytes written to {0}", destinationFileName, outStream.Length));
                    outStream.Close();
                }
                result = new FileInfo(destinationFileName);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Uploads a local file through the V4 contract. The file is opened read-only and wrapped
        /// in ProgressStream, whose ProgressChanged events are forwarded to the caller's callback.
        /// Both streams stay open until the service call returns.
        /// </summary>
        public FileTransferFileResult UploadV4(string sourceFileName, string parentFolder, DestinationTypeV4 destinationType, Action<ProgressChangedEventArgs> progressChangedCallBack)
        {
            FileTransferFileResult result = null;
            FileInfo fileInfo = new FileInfo(sourceFileName);
            // prepare uploading
            using (FileStream fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
            {
                using (ProgressStream progressStream = new ProgressStream(fileStream))
                {
                    progressStream.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
                    {
                        progressChangedCallBack.Invoke(args);
                    };
                    FileTransferFileInfoV4 transferFileInfo = new FileTransferFileInfoV4
                    {
                        Length = fileInfo.Length,
                        SourceFileName = fileInfo.Name,
                        FileByteStream = progressStream,
                        DestinationType = destinationType,
                        ParentFolder = parentFolder,
                    };
                    // set source path of interface
                    transferFileInfo.DestinationPath = string.Empty;
                    // Only interface uploads carry a path, computed relative to the configured
                    // interface upload folder; every other destination type sends an empty string.
                    if (destinationType == DestinationTypeV4.Interface)
                    {
                        Settings settings = new Settings();
                        transferFileInfo.DestinationPath = PathHelper.GetRelativePath(settings.InterfaceUploadDirectory, fileInfo.FullName);
                    };
                    // upload file
                    result = Channel.UploadV4(transferFileInfo);
                }
            }
            return result;
        }
        #endregion

        #region V3
        /// <summary>
        /// Follows the same flow as UploadV4 but uses the V3 contract type, which carries no
        /// destination path.
        /// </summary>
        public FileTransferFileResult UploadV3(string sourceFileName, string parentFolder, DestinationTypeV3 destinationType, Action<ProgressChangedEventArgs> progressChangedCallBack)
        {
            FileTransferFileResult result = null;
            FileInfo fileInfo = new FileInfo(sourceFileName);
            // prepare uploading
            using (FileStream fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
            {
                using (ProgressStream progressStream = new ProgressStream(fileStream))
                {
                    progressStream.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
                    {
                        progressChangedCallBack.Invoke(args);
                    };
                    FileTransferFileInfoV3 transferFileInfo = new FileTransferFileInfoV3
                    {
                        Length = fileInfo.Length,
                        SourceFileName = fileInfo.Name,
                        FileByteStream = progressStream,
                        DestinationType = destinationType,
                        ParentFolder = parentFolder
                    };
                    // upload file
                    result = Channel.UploadV3(transferFileInfo);
                }
            }
            return result;
        }

        /// <summary>
        /// Same as UploadV3, but sent through the legacy-mode contract operation; the catch only
        /// rethrows, so errors reach the caller unchanged after the streams are disposed.
        /// </summary>
        public FileTransferFileResult UploadLegacyMode(string sourceFileName, string parentFolder, DestinationTypeV3 destinationType, Action<ProgressChangedEventArgs> progressChangedCallBack)
        {
            FileTransferFileResult result = null;
            FileInfo fileInfo = new FileInfo(sourceFileName);
            // prepare uploading
            using (FileStream fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    using (ProgressStream progressStream = new ProgressStream(fileStream))
                    {
                        progressStream.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
                        {
                            progressChangedCallBack.Invoke(args);
                        };
                        FileTransferFileInfoV3 transferFileInfo = new FileTransferFileInfoV3
                        {
                            Length = fileInfo.Length,
                            SourceFileName = fileInfo.Name,
                            FileByteStream = progressStream,
                            DestinationType = destinationType,
                            ParentFolder = parentFolder
                        };
                        // upload file
                        result = Channel.UploadLegacyModeV3(transferFileInfo);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return result;
        }

        public double GetMaxFileSize()
        {
            return Channel.GetMaxFileSize();
        }

        public FilesToDownloadResult GetFilesToDownload()
        {
            return Channel.GetFilesToDownload();
        }
        #endregion
        #endregion

        #region Overriden Methods

        /// <summary>
        /// Returns the metadata dictionary for the base class. With an open channel it first asks
        /// the service whether it runs in legacy mode and throws NotSupportedException if so.
        /// Otherwise it builds the dictionary from the assembly that holds DBEntity. A channel in
        /// any other state gets an empty ReflectionDictionary.
        /// </summary>
        protected override XPDictionary GetDictionary()
        {
            if (this.State== CommunicationState.Opened)
            {
                if (IsLegacyMode()) throw new NotSupportedException(string.Format("Die Ausgabe abgeschlossen (Legacy Mode) wird nicht mehr unterstüzt."));
                return TZalraviaDataLayer.GetDictionary(new[] { typeof(DBEntity).Assembly });
            }
            return new ReflectionDictionary();
        }
        #endregion
    }
}
