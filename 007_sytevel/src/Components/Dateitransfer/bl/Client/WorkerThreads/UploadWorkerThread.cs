/*
 * Scans up to three configured directories on a timer, uploads accepted files to the file transfer
 * service and moves rejected and imported files into separate folders. Work guards against
 * overlapping runs, creates the shared cancellation token source and processes the Ablage,
 * Dateisystem and interface directories one after another. Each scan queries the maximum file
 * size, splits files into upload and reject lists, moves the rejects, then passes the upload list
 * to the V3, legacy V3 or V4 upload helper. Each service call builds a client with the certificate
 * from GetClientCertificate and closes the shared static channel in its finally block.
 */
using NLog;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Worker;
using sytevel.Common.Dateitransfer.Contract;
using sytevel.Common.Dateitransfer.Model;
using sytevel.Common.Dateitransfer.Model.Enumerations;
using sytevel.Common.Dateitransfer.Model.FileTypes;
using sytevel.Common.Extensions;
using sytevel.Config.Client.Dateitransfer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace sytevel.Components.Dateitransfer.bl.Client.WorkerThreads
{
    public class UploadWorkerThread : TimerControlledWorker
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Public Properties
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed worker.
        /// </summary>
        public static UploadWorkerThread ThreadObject
        {
            get;
            private set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Passes the configured UploadFrequency and the caption used in the log messages to the
        /// timer base class.
        /// </summary>
        public UploadWorkerThread() :
            base(Settings.Default.UploadFrequency, "UploadWorkerThread")
        {
            ThreadObject = this;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Created anew at the start of each run and read by every service call below;
        /// ProcessDirectoryV3 and ProcessDirectoryV4 dereference it, so they must only run after
        /// Work has assigned it.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; protected set; }
        #endregion

        #region TimerControlledWorker overrides
        /// <summary>
        /// Timer callback declared async void, so no caller can observe its exceptions; the catch
        /// block below logs them instead, and the next tick starts a fresh run.
        /// </summary>
        public override async void Work(object stateinfo)
        {
            // A tick that arrives while an earlier run is still in progress returns here, so a new
            // scan does not start over the previous one.
            if (base.IsWorking)
            {
                logger.Debug("{0} worker thread is already working", Caption);
                return;
            }

            // Set before the try block so the finally block clears it on every exit path,
            // including exceptions.
            base.IsWorking = true;

            try
            {
                logger.Info("{0} worker thread start working", Caption);

                var config = new Settings();

                // Must exist before any directory is processed, because the scan and upload
                // helpers read its Token.
                CancellationTokenSource = new CancellationTokenSource();

                // Each directory runs only when configured and is awaited before the next starts;
                // an exception from one skips the remaining ones until the next tick.
                if (!string.IsNullOrEmpty(config.AblageVerzeichnis))
                {
                    #region Ablage-Verzeichnis
                    // Task.Run with a lambda returning a Task unwraps it, so the await waits for
                    // the whole directory scan and upload, not just its start.
                    await Task.Run(() =>
                    {
                        return ProcessDirectoryV3(config.AblageVerzeichnis, DestinationTypeV3.Ablage);
                    });
                    #endregion
                }

                if (!string.IsNullOrEmpty(config.DateisystemVerzeichnis))
                {
                    #region Dateisystemverzeichnis
                    await Task.Run(() =>
                    {
                        return ProcessDirectoryV3(config.DateisystemVerzeichnis, DestinationTypeV3.Dateisystem);
                    });
                    #endregion
                }

                // The interface directory goes through the V4 path, which searches subfolders for
                // HL7 files only.
                if (!string.IsNullOrEmpty(config.InterfaceUploadDirectory))
                {
                    #region Dateisystemverzeichnis
                    await Task.Run(() =>
                    {
                        return ProcessDirectoryV4(config.InterfaceUploadDirectory, DestinationTypeV4.Interface);
                    });
                    #endregion
                }

                // Reached only when all configured directories finished without an exception.
                CancellationTokenSource = null;

                return;
            }
            catch (Exception exc)
            {
                // Logged and dropped; files left in place are picked up again on a later tick.
                logger.Error(exc);
                // Wir sind neuer Thread, der nicht in den Main-Thread werfen kann, daher swallow.
                return;
            }
            finally
            {
                logger.Info("{0} worker thread end working", Caption);
                base.IsWorking = false;
            }
        }

        /// <summary>
        /// Scans one directory, sorts its files into upload and reject lists, moves the rejects to
        /// AbgelehntVerzeichnis and uploads the rest through UploadFilesAsyncV4. Nothing is fetched
        /// from the service when the directory holds no files.
        /// </summary>
        private async Task ProcessDirectoryV4(string directory, DestinationTypeV4 destinationType)
        {
            var config = new Settings();

            // Wenn das Verzeichnis nicht existiert, werfen wir eine Exception
            if (!Directory.Exists(directory))
            {
                // Propagates through Work, ending the current run and skipping any directories
                // after this one.
                throw new DirectoryNotFoundException(string.Format("The Directory '{0}' does not exist.", directory));
            }

            var directoryInfo = new DirectoryInfo(directory);
            // The top-level listing is kept for other destination types; for Interface it is
            // replaced below by a recursive search.
            var filesToProcess = directoryInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly).ToList();

            if(destinationType == DestinationTypeV4.Interface)
            {
                // Recursive and limited to the HL7 extension, so files in subfolders are included
                // and other extensions are neither uploaded nor rejected.
                filesToProcess = directoryInfo.GetFiles("*.HL7", SearchOption.AllDirectories).ToList();
            }

            // Both lists are filled during the scan and acted on afterwards, so no file is moved
            // while its lock probe is open.
            var filesToUpload = new List<FileInfo>();
            var filesToMove = new List<FileInfo>();

            // Wenn keine Dateien vorhanden sind machen wir nichts.
            if(filesToProcess.Count() > 0)
            {
                // Asked for only when there are files, which saves a service round trip on empty
                // scans. A result of 0.0 (channel not open) skips the size check for this run.
                var maxFileSize = await this.GetMaxFileSizeAsync();
                #region Load FileTransferFile
                // Only files whose last write time is earlier than the current UTC time pass; a
                // file stamped in the future is left untouched until the clock passes it.
                foreach (var fileToProcess in filesToProcess)
                {
                    // Nur Dateien mit einem Zeitstempel verarbeiten.
                    if (fileToProcess.LastWriteTimeUtc < DateTime.Now.ToUniversalTime())
                    {
                        // Opening with FileShare.None fails with an IOException while another
                        // process holds the file open, for example while it is still being
                        // written; the handle is released at the end of the using block, before
                        // any move or upload.
                        try
                        {
                            // Prüfen nach einem Lock.
                            // Falls eine Datei gelockt ist, wird eine IOException geworfen.
                            using (File.Open(fileToProcess.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                            {
                                // File is not locked
                                if (!(";" + FileTypeHelper.GetAllowedFileTypes()).Contains(";" + fileToProcess.Extension + ";", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Reached when the extension, which includes its dot, is not
                                    // found between semicolons in the allowed list; the added
                                    // leading semicolon lets the first entry match. For example,
                                    // with a list of .pdf;.hl7; the test string is ;.pdf;.hl7; and
                                    // a file report.HL7 searches for ;.HL7; and matches, ignoring
                                    // case, while report.doc does not.
                                    logger.Info("Die Datei: '{0}', Typ: '{1}' wurde abgelehnt.", fileToProcess.Name, fileToProcess.Extension);
                                    filesToMove.Add(fileToProcess);
                                    continue;
                                }
                                // Length is in bytes and the test is strictly greater, so with a
                                // limit of 1048576 a file of exactly 1048576 bytes is accepted and
                                // one of 1048577 is rejected.
                                if (maxFileSize > 0 && fileToProcess.Length > maxFileSize)
                                {
                                    logger.Info("Die Datei: '{0}', Dateigröße: '{1}', maximale Dateigröße: '{2}' wurde abgelehnt.", fileToProcess.Name, fileToProcess.Length, maxFileSize);
                                    filesToMove.Add(fileToProcess);
                                    continue;
                                }
                                // File does not have an invalid extension
                                filesToUpload.Add(fileToProcess);
                            }
                        }
                        catch (IOException)
                        {
                            // A locked file is neither uploaded nor moved and stays in the
                            // directory for the next tick; FileNotFoundException also derives from
                            // IOException, so a file removed after the listing is skipped the same
                            // way.
                            logger.Debug("{0} file skipped, file is in use.", fileToProcess.Name);
                        }
                        catch (Exception)
                        {
                            // Any other failure, such as an UnauthorizedAccessException, leaves
                            // the scan and ends the current run in Work.
                            throw;
                        }
                    }
                }
                #endregion

                foreach (var fileToMove in filesToMove)
                {
                    // Rejected files keep their name inside the AbgelehntVerzeichnis folder.
                    fileToMove.Move(Path.Combine(config.AbgelehntVerzeichnis, fileToMove.Name));
                }

                // Runs even when every file was skipped or rejected; the helper then opens and
                // closes a client without uploading anything.
                await UploadFilesAsyncV4(filesToUpload, destinationType, CancellationTokenSource.Token);

                // The rejected count is everything that was not accepted: with 5 files found, 1
                // locked, 1 with a disallowed extension and 3 accepted, it logs 3 processed and 2
                // rejected.
                logger.Info("Directory: '{0}', DestinationType: '{1}', '{2}' files processed, '{3}' files rejected.", directory, destinationType, filesToUpload.Count, filesToProcess.Count - filesToUpload.Count);
            }
        }

        /// <summary>
        /// Same scan as ProcessDirectoryV4 but always top-level with all extensions, and after
        /// moving rejects it asks the service whether to upload in legacy mode.
        /// </summary>
        private async Task ProcessDirectoryV3(string directory, DestinationTypeV3 destinationType)
        {
            var config = new Settings();

            // Wenn das Verzeichnis nicht existiert, werfen wir eine Exception
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException(string.Format("The Directory '{0}' does not exist.", directory));
            }

            var directoryInfo = new DirectoryInfo(directory);
            var filesToProcess = directoryInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly).ToList();

            var filesToUpload = new List<FileInfo>();
            var filesToMove = new List<FileInfo>();

            // Wenn keine Dateien vorhanden sind machen wir nichts.
            if (filesToProcess.Count() > 0)
            {
                // Queried only when files exist, with the same zero meaning as in
                // ProcessDirectoryV4.
                var maxFileSize = await this.GetMaxFileSizeAsync();
                #region Load FileTransferFile
                foreach (var fileToProcess in filesToProcess)
                {
                    // Nur Dateien mit einem Zeitstempel verarbeiten.
                    if (fileToProcess.LastWriteTimeUtc < DateTime.Now.ToUniversalTime())
                    {
                        try
                        {
                            // Prüfen nach einem Lock.
                            // Falls eine Datei gelockt ist, wird eine IOException geworfen.
                            using (File.Open(fileToProcess.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                            {
                                // File is not locked
                                if (!(";" + FileTypeHelper.GetAllowedFileTypes()).Contains(";" + fileToProcess.Extension + ";", StringComparison.OrdinalIgnoreCase))
                                {
                                    logger.Info("Die Datei: '{0}', Typ: '{1}' wurde abgelehnt.", fileToProcess.Name, fileToProcess.Extension);
                                    filesToMove.Add(fileToProcess);
                                    continue;
                                }
                                if (maxFileSize > 0 && fileToProcess.Length > maxFileSize)
                                {
                                    logger.Info("Die Datei: '{0}', Dateigröße: '{1}', maximale Dateigröße: '{2}' wurde abgelehnt.", fileToProcess.Name, fileToProcess.Length, maxFileSize);
                                    filesToMove.Add(fileToProcess);
                                    continue;
                                }
                                // File does not have an invalid extension
                                filesToUpload.Add(fileToProcess);
                            }
                        }
                        catch (IOException)
                        {
                            logger.Debug("{0} file skipped, file is in use.", fileToProcess.Name);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                #endregion

                foreach (var fileToMove in filesToMove)
                {
                    fileToMove.Move(Path.Combine(config.AbgelehntVerzeichnis, fileToMove.Name));
                }

                // A second service round trip after the rejects are moved; if no channel opens it
                // returns false and the regular V3 upload is used.
                if (await this.IsLegacyModeAsync())
                {
                    await UploadFilesLegacyModeAsyncV3(filesToUpload, destinationType, CancellationTokenSource.Token);
                }
                else
                {
                    await UploadFilesAsyncV3(filesToUpload, destinationType, CancellationTokenSource.Token);
                }

                logger.Info("Directory: '{0}', DestinationType: '{1}', '{2}' files processed, '{3}' files rejected.", directory, destinationType, filesToUpload.Count, filesToProcess.Count - filesToUpload.Count);
            }
        }

        /// <summary>
        /// Opens a client, asks the service for its legacy flag and closes the channel again;
        /// returns false when the channel did not reach the Opened state.
        /// </summary>
        private async Task<bool> IsLegacyModeAsync()
        {
            var isLegacyMode = false;
            try
            {
                var config = new Settings();
                var clientCertificate = this.GetClientCertificate();
                var username = config.ClientUserName;
                var password = config.ClientPassword;

                Logging.Write(string.Format("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer"), LoggingSeverity.Data);
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, username, password, CancellationTokenSource.Token);
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    isLegacyMode = CachedObjectServiceClient<IDateitransferCachedService>.Client.GetChannel<IDateitransferCachedService>().IsLegacyMode();
                }
                return isLegacyMode;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The null-conditional makes the comparison false when no client exists, so
                // nothing is closed in that case.
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client?.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.Close();
                }
            }
        }

        /// <summary>
        /// Returns the service's size limit, or 0.0 when the channel is not Opened after creation;
        /// failures propagate to the scan and end the current run.
        /// </summary>
        private async Task<double> GetMaxFileSizeAsync()
        {
            var result = 0.0;
            try
            {
                var config = new Settings();
                var clientCertificate = this.GetClientCertificate();
                var username = config.ClientUserName;
                var password = config.ClientPassword;

                Logging.Write(string.Format("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer"), LoggingSeverity.Data);
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, username, password, CancellationTokenSource.Token);
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    result = CachedObjectServiceClient<IDateitransferCachedService>.Client.GetChannel<IDateitransferCachedService>().GetMaxFileSize();
                }
            }
            finally
            {
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client?.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Uploads the accepted interface files one by one over a single client, moving each
        /// imported file to VerarbeitetVerzeichnis; stops at the first result with status Error.
        /// </summary>
        private async Task UploadFilesAsyncV4(List<FileInfo> filesToUpload, DestinationTypeV4 destinationType, CancellationToken cancellationToken)
        {
            try
            {
                var config = new Settings();
                var clientCertificate = this.GetClientCertificate();
                var username = config.ClientUserName;
                var password = config.ClientPassword;

                Logging.Write(string.Format("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer"), LoggingSeverity.Data);
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, username, password, CancellationTokenSource.Token);
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    foreach (var fileToUpload in filesToUpload)
                    {
                        Logging.Write(string.Format("start upload for File: '{0}'", fileToUpload.Name), LoggingSeverity.Debug);

                        // The V4 path sends an empty destination folder for every file.
                        var fileDest = string.Empty;

                        // The token passed to Task.Run only prevents the upload from starting if
                        // it is already cancelled; it does not interrupt a running upload.
                        var fileTransferFileResult = await Task.Run<FileTransferFileResult>(() =>
                        {
                            return CachedObjectServiceClient<IDateitransferCachedService>.GetClient<DateitransferServiceClient>().UploadV4(fileToUpload.FullName, fileDest, destinationType, this.ProgressChangedCallBack);
                        }, cancellationToken);

                        // Rethrowing the service-side exception leaves the failing file and every
                        // later file in the list in place; Work logs it and they are retried on
                        // the next tick.
                        if (fileTransferFileResult.FileTransferStatus == FileTransferStatus.Error)
                        {
                            throw fileTransferFileResult.Exception;
                        }

                        Logging.Write(string.Format("upload for File: '{0}', FileTransferStatus: '{1}'", fileToUpload.Name, fileTransferFileResult.FileTransferStatus), LoggingSeverity.Debug);
                        // Only Imported files leave the directory; files reported as New or Denied
                        // stay and are sent again on the next scan.
                        if (fileTransferFileResult.FileTransferStatus == FileTransferStatus.Imported)
                        {
                            fileToUpload.Move(Path.Combine(config.VerarbeitetVerzeichnis, fileToUpload.Name));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client?.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.Close();
                }
            }
        }

        /// <summary>
        /// Same loop as UploadFilesAsyncV4 through UploadV3, with a destination folder that depends
        /// on the destination type.
        /// </summary>
        private async Task UploadFilesAsyncV3(List<FileInfo> filesToUpload, DestinationTypeV3 destinationType, CancellationToken cancellationToken)
        {
            Settings config;
            try
            {
                config = new Settings();
                var clientCertificate = this.GetClientCertificate();
                var username = config.ClientUserName;
                var password = config.ClientPassword;

                Logging.Write(string.Format("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer"), LoggingSeverity.Data);
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, username, password, CancellationTokenSource.Token);
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    foreach (var fileToUpload in filesToUpload)
                    {
                        Logging.Write(string.Format("start upload for File: '{0}'", fileToUpload.Name), LoggingSeverity.Debug);

                        var fileDest = string.Empty;

                        // Only Ablage uploads carry a folder: with destinationType Ablage the
                        // configured AblageOrdner is sent, while Dateisystem uploads send an empty
                        // string.
                        if (destinationType == DestinationTypeV3.Ablage)
                        {
                            fileDest = config.AblageOrdner;
                        }

                        var fileTransferFileResult = await Task.Run<FileTransferFileResult>(() =>
                        {
                            return CachedObjectServiceClient<IDateitransferCachedService>.GetClient<DateitransferServiceClient>().UploadV3(fileToUpload.FullName, fileDest, destinationType, this.ProgressChangedCallBack);
                        }, cancellationToken);

                        if (fileTransferFileResult.FileTransferStatus == FileTransferStatus.Error)
                        {
                            throw fileTransferFileResult.Exception;
                        }

                        Logging.Write(string.Format("upload for File: '{0}', FileTransferStatus: '{1}'", fileToUpload.Name, fileTransferFileResult.FileTransferStatus), LoggingSeverity.Debug);
                        if (fileTransferFileResult.FileTransferStatus == FileTransferStatus.Imported)
                        {
                            fileToUpload.Move(Path.Combine(config.VerarbeitetVerzeichnis, fileToUpload.Name));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client?.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.Close();
                }
            }
        }

        /// <summary>
        /// Same as UploadFilesAsyncV3 but through UploadLegacyMode, used when IsLegacyModeAsync
        /// returned true.
        /// </summary>
        private async Task UploadFilesLegacyModeAsyncV3(List<FileInfo> filesToUpload, DestinationTypeV3 destinationType, CancellationToken cancellationToken)
        {
            Settings config;
            try
            {
                config = new Settings();
                var clientCertificate = this.GetClientCertificate();
                var username = config.ClientUserName;
                var password = config.ClientPassword;

                Logging.Write(string.Format("create DateitransferServiceClient: '{0}'", "wsHttpDateitransfer"), LoggingSeverity.Data);
                await DateitransferServiceClient.CreateServiceClientAsync("wsHttpDateitransfer", clientCertificate, username, password, CancellationTokenSource.Token);
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    foreach (var fileToUpload in filesToUpload)
                    {
                        // Logged at Data severity here, where the non-legacy helpers use Debug.
                        Logging.Write(string.Format("start upload for File: '{0}'", fileToUpload.Name), LoggingSeverity.Data);

                        var fileDest = string.Empty;

                        if (destinationType == DestinationTypeV3.Ablage)
                        {
                            fileDest = config.AblageOrdner;
                        }

                        var fileTransferFileResult = await Task.Run<FileTransferFileResult>(() =>
                        {
                            return CachedObjectServiceClient<IDateitransferCachedService>.GetClient<DateitransferServiceClient>().UploadLegacyMode(fileToUpload.FullName, fileDest, destinationType, this.ProgressChangedCallBack);
                        }, cancellationToken);

                        if (fileTransferFileResult.FileTransferStatus == FileTransferStatus.Error)
                        {
                            throw fileTransferFileResult.Exception;
                        }

                        Logging.Write(string.Format("upload for File: '{0}', FileTransferStatus: '{1}'", fileToUpload.Name, fileTransferFileResult.FileTransferStatus), LoggingSeverity.Data);
                        if (fileTransferFileResult.FileTransferStatus == FileTransferStatus.Imported)
                        {
                            fileToUpload.Move(Path.Combine(config.VerarbeitetVerzeichnis, fileToUpload.Name));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (CachedObjectServiceClient<IDateitransferCachedService>.Client?.ClientChannel.State == System.ServiceModel.CommunicationState.Opened)
                {
                    CachedObjectServiceClient<IDateitransferCachedService>.Client.ClientChannel.Close();
                }
            }
        }

        /// <summary>
        /// Passed as the progress callback to every upload call; it takes no action on the reports.
        /// </summary>
        private void ProgressChangedCallBack(ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Picks the client certificate from the current user's personal store by the issuer name
        /// in the cloud service settings, narrowing by the configured common name when several
        /// match.
        /// </summary>
        private X509Certificate2 GetClientCertificate()
        {
            X509Certificate2 clientCertificate = null;
            var cloudServiceConfig = new sytevel.Config.Client.Core.CloudService.Settings();
            var dateitransferConfig = new Settings();
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // The true argument keeps only certificates that pass validation, so ones with the
            // right issuer that fail validation are not counted.
            var certificates = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, cloudServiceConfig.CertficateIssuerDistinguishedName, true);
            store.Close();

            if (certificates.Count > 1)
            {
                if (!string.IsNullOrEmpty(dateitransferConfig.ClientCertificateCommonName))
                {
                    foreach (X509Certificate2 certificate in certificates)
                    {
                        var commonName = certificate.GetCommonName();
                        // The first certificate whose common name equals the configured one,
                        // ignoring case, wins; if none matches, the loop ends with
                        // clientCertificate still null and null is returned.
                        if (!string.IsNullOrEmpty(commonName) && commonName.Equals(dateitransferConfig.ClientCertificateCommonName, StringComparison.OrdinalIgnoreCase))
                        {
                            clientCertificate = certificate;
                            break;
                        }
                    }
                }
                else
                {
                    // Several matching certificates with no configured common name cannot be told
                    // apart.
                    throw new InvalidOperationException(string.Format("Es wurde mehr als ein gültiges Zertifikat für die Anmeldung gefunden."));
                }
            }
            else if (certificates.Count == 1)
            {
                // A single match is used without checking the configured common name.
                clientCertificate = certificates[0];
            }
            else
            {
                throw new InvalidOperationException(string.Format("Sie benötigen ein gültiges Zertifikat für die Anwendung."));
            }

            return clientCertificate;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
