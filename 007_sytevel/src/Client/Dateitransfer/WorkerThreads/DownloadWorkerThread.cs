/*
 * Runs a timer-driven download pass. Each pass asks the file-transfer service for the list of
 * pending files, then downloads them one at a time and reports each success back to the service.
 * Both service steps build a fresh client from a certificate in the current user's store and the
 * configured user name and password. They read that client back through the shared cached-client
 * accessors and close its channel afterwards. A pass creates the cancellation token source that
 * these client creations use. The IsWorking flag stops a second timer tick from starting a pass
 * while one is still running.
 */
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Worker;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Components.Dateitransfer.bl.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace sytevel.Client.Dateitransfer.WorkerThreads
{
    using sytevel.Config.Client.Dateitransfer;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Timer-driven worker; the constructor hands the configured download frequency and a name
    /// string to the base.
    /// </summary>
    public class DownloadWorkerThread : TimerControlledWorker
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region static Properties
        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it, so
        /// with several instances only the last one is reachable here.
        /// </summary>
        public static DownloadWorkerThread ThreadObject { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Created at the start of each pass and reset to null only when a pass finishes without an
        /// exception; its token is passed to every client creation in that pass.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; protected set; }
        #endregion

        #region Constructor
        public DownloadWorkerThread() : base(Settings.Default.DownloadFrequency, "DownloadWorkerThread")
        {
            ThreadObject = this;
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Being async void, the timer cannot await this method, so exceptions are caught and
        /// logged here instead of escaping. It returns at once if a previous pass is still running,
        /// so overlapping ticks are skipped rather than queued.
        /// </summary>
        public override async void Work(object stateinfo)
        {
            if (IsWorking)
            {
                logger.Debug("{0} worker thread is already working", Caption);
                return;
            }
            IsWorking = true;
            try
            {
                logger.Info("{0} worker thread start working", Caption);
                Settings settings = new Settings();
                CancellationTokenSource = new CancellationTokenSource();
                // get all documents to download
                IEnumerable<string> filesToDownload = await Task.Run(() => GetFilesToDownloadAsync());
                foreach (string fileToDownload in filesToDownload)
                {
                    // download all documents async
                    await Task.Run(() => DownloadFileAsync(fileToDownload));
                }
                CancellationTokenSource = null;
            }
            catch (Exception ex)
            {
                // An exception from any single file ends the loop here, so the remaining files are
                // left for a later pass.
                logger.Error(ex);
            }
            finally
            {
                logger.Info("{0} worker thread end working", Caption);
                IsWorking = false;
            }
        }

        /// <summary>
        /// Opens a client, downloads one file, then marks it as downloaded on the service. The
        /// success report is sent only after DownloadV4 returns without throwing, so a failed
        /// download is never reported as successful. Exceptions are not caught here; they reach
        /// Work after the channel has been closed.
        /// </summary>
        private async Task DownloadFileAsync(string fileName)
        {
            try
            {
                Settings settings = new Settings();
                X509Certificate2 clientCertificate = GetClientCertificate();
                string clientUserName = settings.ClientUserName;
                string clientPassword = settings.ClientPassword;
                logger.Debug("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer");
                // Registers the client for the process; the cached client read below must
                // be the one created by this call.
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, clientUserName, clientPassword, CancellationTokenSource.Token);
                // access the service if possible
                if (CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.Client.ClientChannel.State == CommunicationState.Opened)
                {
                    logger.Debug("try to Download file '{0}'", fileName);
                    CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.GetClient<DateitransferServiceClient>().DownloadV4(fileName);
                    logger.Debug("set Download file '{0}' successful", fileName);
                    CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.GetClient<DateitransferServiceClient>().SetDownloadSuccessful(fileName);
                }
            }
            finally
            {
                // close connection to service
                if (CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.Client?.ClientChannel.State == CommunicationState.Opened)
                {
                    ((ICommunicationObject)CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.Client.ClientChannel).Close();
                }
            }
        }

        /// <summary>
        /// Returns the service's pending file names. It returns an empty list when the channel is
        /// not open or the service reports no files. Exceptions from client creation or from the
        /// call propagate to Work after the channel is closed.
        /// </summary>
        private async Task<IEnumerable<string>> GetFilesToDownloadAsync()
        {
            IEnumerable<string> result = new List<string>();
            try
            {
                Settings settings = new Settings();
                X509Certificate2 clientCertificate = GetClientCertificate();
                string clientUserName = settings.ClientUserName;
                string clientPassword = settings.ClientPassword;
                logger.Debug("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer");
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, clientUserName, clientPassword, CancellationTokenSource.Token);
                // access the service if possible
                if (CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.Client.ClientChannel.State == CommunicationState.Opened)
                {
                    FilesToDownloadResult filesToDownloadResult = CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.GetClient<DateitransferServiceClient>().GetFilesToDownload();
                    logger.Debug("filesToDownloadResult: '{0}', {1}", filesToDownloadResult.HasFiles, filesToDownloadResult.Files.Count());
                    // Both HasFiles and a non-zero count are required; if either fails, the empty
                    // list set at the start is returned.
                    if (filesToDownloadResult.HasFiles && filesToDownloadResult.Files.Count > 0)
                    {
                        result = filesToDownloadResult.Files;
                    }
                }
            }
            finally
            {
                // close connection to service
                if (CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.Client?.ClientChannel.State == CommunicationState.Opened)
                {
                    ((ICommunicationObject)CachedObjectServiceClient<sytevel.Common.Dateitransfer.Contract.IDateitransferCachedService>.Client.ClientChannel).Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the login certificate from the current user's personal store. Candidates must have
        /// an issuer DN equal to the configured issuer and must pass validity checks, because the
        /// last Find argument is true. Zero candidates throws, and exactly one is used as is.
        /// Several candidates require the configured common name, and the first case-insensitive
        /// match wins. If several candidates exist and none matches that name, the method returns
        /// null.
        /// </summary>
        private X509Certificate2 GetClientCertificate()
        {
            X509Certificate2 result = null;
            try
            {
                sytevel.Config.Client.Core.CloudService.Settings cloudServiceSettings = new sytevel.Config.Client.Core.CloudService.Settings();
                Settings dateitransferSettings = new Settings();
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, cloudServiceSettings.CertficateIssuerDistinguishedName, true);
                store.Close();
                if (certificates.Count > 1)
                {
                    // Example: two certificates from the issuer with common names 'A' and 'b' and
                    // the setting 'B' give the second certificate; with no setting at all the
                    // method throws.
                    if (!string.IsNullOrEmpty(dateitransferSettings.ClientCertificateCommonName))
                    {
                        foreach (X509Certificate2 item in certificates)
                        {
                            string commonName = item.GetCommonName();
                            if (!string.IsNullOrEmpty(commonName) && commonName.Equals(dateitransferSettings.ClientCertificateCommonName, StringComparison.OrdinalIgnoreCase))
                            {
                                result = item;
                                break;
                            }
                        }
                    }
                    else
                        throw new InvalidOperationException(string.Format("Es wurde mehr als ein gültiges Zertifikat für die Anmeldung gefunden."));
                }
                else if (certificates.Count == 1)
                {
                    result = certificates[0];
                }
                else
                    throw new InvalidOperationException(string.Format("Sie benötigen ein gültiges Zertifikat für die Anwendung."));
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Führt anwendungsspezifische Aufgaben durch, die mit der Freigabe, der Zurückgabe oder dem Zurücksetzen von nicht verwalteten Ressourcen zusammenhängen.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

    }
}
