/*
 * Checks a server for a newer version before startup, downloads the installer and hands over to
 * it. CheckForUpdateAsync drives the flow: GetOnlineUpdateInfoAsync fetches and deserializes the
 * update description, and the user is prompted unless a silent update already runs elevated. A
 * non-elevated instance relaunches the entry executable elevated with "Update -s"; otherwise the
 * installer is downloaded to the temp folder, optionally copied with its description into a local
 * update directory, and started by RunUpdate. The splash screen service is hidden before the
 * prompts and reused for status text and download progress, which download_DownloadProgressChanged
 * feeds. A proxy 407 reply sends control through ProxyAuthentication, which stores credentials on
 * the shared default proxy before the request is repeated.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using sytevel.Common.Core;
using sytevel.Common.Core.Xml;
using sytevel.Client.Core.ui.MessageBox;
using sytevel.Client.Core.ui.MessageBox.ViewModel;
using sytevel.Client.Core.ui.Services;
using sytevel.Client.Core.Win32;

namespace sytevel.Client.Core.ui.Launcher
{
    /// <summary>
    /// Subclasses supply CurrentVersion and Start; the update methods rely only on the caption, the
    /// two services and the URL given to the constructor.
    /// </summary>
    public abstract class AppLauncher : IAppLauncher
    {
        /// <summary>
        /// Address the update description XML is downloaded from; assigned once in the constructor
        /// and used unchanged by every request.
        /// </summary>
        string updateInfoUrl = null;

        /// <summary>
        /// Compared with the downloaded UpdateInfo through IsUpdateOf to decide whether an update
        /// is offered at all.
        /// </summary>
        public abstract string CurrentVersion { get; }

        public virtual IUIMessageBoxService MessageBoxService { get; private set; }

        public virtual ISplashScreenService SplashScreenService { get; private set; }

        public string Caption { get; private set; }

        public abstract void Start(string[] args);

        public AppLauncher(string caption, IUIMessageBoxService messageBoxService, ISplashScreenService splashScreenService, string updateInfoUrl)
        {
            this.Caption = caption;
            this.MessageBoxService = messageBoxService;
            this.SplashScreenService = splashScreenService;
            this.updateInfoUrl = updateInfoUrl;
        }

        #region Private Members

        #region Update
        /// <summary>
        /// Returns the deserialized UpdateInfo, or null when the server returns an empty body or
        /// the request fails with a WebException other than 407, which is only logged.
        /// CheckForUpdateAsync treats null as no update available, so a network failure lets the
        /// application start normally.
        /// </summary>
        protected async Task<UpdateInfo> GetOnlineUpdateInfoAsync()
        {
            UpdateInfo result = null;
            try
            {
                string updateInfoAsString = string.Empty;

                #region Update Info vom Server holen
                try
                {
                    using (WebClient download = new WebClient())
                    {
                        // The shared default proxy is used so credentials stored by
                        // ProxyAuthentication apply; the no-store cache policy and the no-cache
                        // header keep a local or intermediate cache from returning an outdated
                        // description.
                        download.Proxy = WebRequest.DefaultWebProxy;
                        download.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        download.Headers.Add("Cache-Control", "no-cache");
                        updateInfoAsString = await download.DownloadStringTaskAsync(this.updateInfoUrl);
                    }
                }
                catch (WebException wex)
                {
                    // A 407 Proxy Authentication Required status is detected from the message
                    // text. After credentials are entered the method calls itself and returns that
                    // result, so every further 407 shows the login dialog again; if the user
                    // cancels, ProxyAuthentication throws and the exception leaves this method.
                    if (wex.Message.Contains("(407)"))
                    {
                        //Login to Webserver for the Client
                        ProxyAuthentication();
                        //Call it self to start the Web-Request a second time
                        result = await GetOnlineUpdateInfoAsync();
                        return result;
                    }
                    else
                    {
                        Logging.WriteException(wex);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                #endregion

                #region String in Objekt deserialisieren.
                // Only non-empty content is parsed; the text is encoded back to UTF-8 bytes so
                // XmlHelper can read it from a stream.
                if (!string.IsNullOrEmpty(updateInfoAsString))
                {
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(updateInfoAsString)))
                    {
                        result = XmlHelper.XmlUnSerialize<UpdateInfo>(stream);
                        stream.Close();
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns true when an elevated copy was started or when the installer was downloaded and
        /// handed to RunUpdate. Returns false when no newer version is offered, the user declines
        /// an optional update, or elevation fails for an optional update. Cancelling a required
        /// update or failing to elevate for one throws InvalidOperationException, which is meant to
        /// end startup.
        /// </summary>
        protected async Task<bool> CheckForUpdateAsync(AppLauncher launcher, string localUpdateDirectory, bool isSilentUpdate /*Soll ohne User input in einem Admin-Process das Update ausgeführt werden*/)
        {
            bool result = false;
            try
            {
                this.SplashScreenService.SetSplashScreenState("Auf Updates prüfen ...");
                //Update Infos Holen
                UpdateInfo updateInfo = await this.GetOnlineUpdateInfoAsync();
                //Update vorhanden
                if (updateInfo != null && updateInfo.IsUpdateOf(this.CurrentVersion))
                {
                    // Starts as No so that when the prompts are skipped (silent and already
                    // elevated) only isSilentUpdate lets the update continue.
                    MessageBoxResult messageBoxResult = MessageBoxResult.No;
                    //Fragen nur stellen wenn es kein stiles Update ist oder man kein Admin ist.
                    if (!isSilentUpdate || !UACHelper.IsRunAsAdmin())
                    {
                        //Nur Fragen ob das Update ausgeführt werden soll.
                        if (!updateInfo.Required)
                        {
                            // The splash screen is hidden before each prompt and is shown again
                            // afterwards whatever the answer.
                            if (this.SplashScreenService.IsSplashScreenActive) this.SplashScreenService.HideSplashScreen();
                            messageBoxResult = this.MessageBoxService.Show(String.Format("Es steht ein Update für '{0}' zur Verfügung. Soll das Update jetzt heruntergeladen werden?", updateInfo.ProductName), this.Caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, true);
                        }
                        //Erforderliches Update welches ausgeführt werden muss
                        else
                        {
                            if (this.SplashScreenService.IsSplashScreenActive) this.SplashScreenService.HideSplashScreen();
                            messageBoxResult = this.MessageBoxService.Show(String.Format("Es steht ein Update für '{0}' zur Verfügung. Dieses Update ist erforderlich um weiter mit der Anwendung arbeiten zu können. Klick Sie auf OK um das Update jetzt herunterzuladen.", updateInfo.ProductName), this.Caption, MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK, true);
                            // Cancel on a required update throws instead of letting the old
                            // version continue.
                            if (messageBoxResult == MessageBoxResult.Cancel)
                            {
                                throw new InvalidOperationException(String.Format("Das Update für '{0}' ist erforderlich um weiter mit der Anwendung arbeiten zu können. Die Anwendung wird jetzt beendet.", updateInfo.ProductName));
                            }
                        }
                    }
                    //Fall nein wird es an der Stelle einfach nichts geben da das Update nicht ausgeführt wird und er die Anwendung normall weiter startet.
                    //Ausführen des Updates nach der Abfrage
                    this.SplashScreenService.ShowSplashScreen("UISplashScreenView");
                    Thread.Sleep(TimeSpan.FromSeconds(0.1)); //Warten bis der Splashscreen ordenlich angezeigt wird.

                    // isSilentUpdate alone is enough to continue, whatever a prompt shown to a
                    // non-elevated user returned.
                    if ((messageBoxResult == MessageBoxResult.Yes || messageBoxResult == MessageBoxResult.OK) || isSilentUpdate)
                    {
                        //Neue AnwendungsInstanz mit Berechtigung zum Durchführen des Updates starten falls es nicht schon eine Admin Instanz ist.
                        if (!UACHelper.IsRunAsAdmin())
                        {
                            // The runas verb needs UseShellExecute and makes Windows show the UAC
                            // prompt; the entry executable is started by file name from the
                            // current directory with "Update -s" for the elevated copy to handle.
                            ProcessStartInfo processStartInfo = new ProcessStartInfo();
                            processStartInfo.UseShellExecute = true;
                            processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
                            processStartInfo.FileName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                            processStartInfo.Arguments = "Update -s";
                            processStartInfo.Verb = "runAs";

                            try
                            {
                                if (this.SplashScreenService.IsSplashScreenActive) this.SplashScreenService.HideSplashScreen();
                                Process p = new Process();
                                p.StartInfo = processStartInfo;
                                p.Start();
                                // Returns true right after the start, so this instance skips the
                                // download and RunUpdate.
                                return true;
                            }
                            catch (Exception)
                            {
                                // Start throws, for example when the user refuses the UAC prompt;
                                // a required update then aborts with an exception, while an
                                // optional one informs the user and returns false so startup
                                // continues.
                                if (updateInfo.Required)
                                {
                                    throw new InvalidOperationException(String.Format("Sie haben nicht die erfoderlichen Rechte um ein Update für '{0}' durchzuführen. Bitte wenden Sie sich an Ihren Systemadministrator." + Environment.NewLine + "Das Update für '{0}' ist erforderlich um weiter mit der Anwendung arbeiten zu können. Die Anwendung wird jetzt beendet.", updateInfo.ProductName));
                                }
                                else
                                {
                                    if (this.SplashScreenService.IsSplashScreenActive) this.SplashScreenService.HideSplashScreen();
                                    this.MessageBoxService.Show(String.Format("Sie haben nicht die erfoderlichen Rechte um ein Update für '{0}' durchzuführen. Bitte wenden Sie sich an Ihren Systemadministrator." + Environment.NewLine + "Die Anwendung wird nun ohne das Update gestartet.", updateInfo.ProductName), this.Caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                                    return false;
                                }
                            }
                        }

                        string downloadFile = String.Empty;
                        // The local file name is the last segment of the URL path inside the temp
                        // folder, e.g. a path /files/setup.exe gives setup.exe there; AbsolutePath
                        // leaves out any query string.
                        Uri downloadUrl = new Uri(updateInfo.DownloadUrl);
                        downloadFile = Path.GetFileName(downloadUrl.AbsolutePath);
                        downloadFile = Path.Combine(Path.GetTempPath(), downloadFile);

                        Logging.Write(String.Format("prepare download File '{0}' to '{1}' ...", downloadUrl, downloadFile), LoggingSeverity.Debug);
                        using (WebClient download = new WebClient())
                        {
                            try
                            {
                                download.Proxy = WebRequest.DefaultWebProxy;
                                download.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                                download.Headers.Add("Cache-Control", "no-cache");
                                // Progress events move the splash progress bar through
                                // download_DownloadProgressChanged; the bar is reset to 0 of 100
                                // before the download starts.
                                download.DownloadProgressChanged += new DownloadProgressChangedEventHandler(download_DownloadProgressChanged);
                                this.SplashScreenService.SetSplashScreenProgress(0, 100);
                                this.SplashScreenService.SetSplashScreenState("Das Update wird heruntergeladen ...");
                                Thread.Sleep(TimeSpan.FromSeconds(0.1)); //Warten bis der Splashscreen ordenlich angezeigt wird.
                                Logging.Write(String.Format("download File '{0}' to '{1}' ...", downloadUrl, downloadFile), LoggingSeverity.Debug);
                                await download.DownloadFileTaskAsync(downloadUrl, downloadFile);
                                Logging.Write(String.Format("download File '{0}' to '{1}' finished", downloadUrl, downloadFile), LoggingSeverity.Debug);
                            }
                            catch
                            {
                                throw;
                            }
                        }

                        // The description and the installer are copied into localUpdateDirectory
                        // only when it is given and already exists; File.Copy overwrites an
                        // earlier update.exe.
                        if (!String.IsNullOrEmpty(localUpdateDirectory) && Directory.Exists(localUpdateDirectory))
                        {
                            XmlHelper.XmlSerialize<UpdateInfo>(updateInfo, Path.Combine(localUpdateDirectory, "update.xml"));
                        }

                        if (!String.IsNullOrEmpty(localUpdateDirectory) && Directory.Exists(localUpdateDirectory))
                        {
                            File.Copy(downloadFile, Path.Combine(localUpdateDirectory, "update.exe"), true);
                        }
                        //Update ausführen
                        this.RunUpdate(downloadFile, updateInfo);
                        // Set to true whatever RunUpdate returns or the user answers in its
                        // dialog.
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Turns the byte counts into a truncated whole percentage, e.g. 1,536 of 4,096 bytes gives
        /// 37.5, shown as 37 of 100.
        /// </summary>
        void download_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e != null)
            {
                double bytesReceived = double.Parse(e.BytesReceived.ToString());
                double totalBytesToReceive = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesReceived / totalBytesToReceive * 100;
                this.SplashScreenService.SetSplashScreenProgress(Double.Parse(Math.Truncate(percentage).ToString()), 100);
            }
        }

        /// <summary>
        /// Shows the login dialog view with this launcher as its context. On OK the user name and
        /// SecureString password, expected at positions 0 and 1 of ExtendedResults, become the
        /// credentials of WebRequest.DefaultWebProxy, which both WebClient instances here use.
        /// Cancel throws to end startup; any other result leaves the credentials as they were.
        /// </summary>
        protected void ProxyAuthentication()
        {
            try
            {
                if (this.SplashScreenService.IsSplashScreenActive) this.SplashScreenService.HideSplashScreen();
                ExtendedMessageBoxResult extendedMessageBoxResult = null;
                extendedMessageBoxResult = this.MessageBoxService.ShowExtended("UILoginMessageBoxView", this, "Bitte geben Sie den Benutzernamen und das Kennwort für Ihren Proxy ein.",
                                                                                 String.Format("Proxy Authentifizierung - {0}", this.Caption), MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);
                if (extendedMessageBoxResult.MessageBoxResult == MessageBoxResult.Cancel)
                {
                    throw new InvalidOperationException(String.Format("Sie müssen einen Benutzernamen und Kennwort eingeben um fortzufahren. Die Anwendung wird jetzt beendet."));
                }
                else if (extendedMessageBoxResult.MessageBoxResult == MessageBoxResult.OK)
                {
                    string userName = extendedMessageBoxResult.ExtendedResults[0] as string;
                    SecureString password = extendedMessageBoxResult.ExtendedResults[1] as SecureString;
                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(userName, password);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Confirms the downloaded file exists, asks the user, and on OK starts the installer with
        /// the arguments from UpdateInfo without waiting for it. On Cancel, or on any failure,
        /// which is shown wrapped in an ApplicationException, it shuts the WPF application down if
        /// one exists.
        /// </summary>
        protected bool RunUpdate(string updateFile, UpdateInfo updateInfo)
        {
            bool result = false;
            try
            {
                this.SplashScreenService.SetSplashScreenState("Update starten ...");
                // A missing file becomes an exception so it reaches the catch below and ends the
                // application.
                if (!File.Exists(updateFile))
                {
                    throw new ArgumentException(String.Format("Die Datei '{0}' für das Update wurde nicht gefunden.", updateFile));
                }
                this.SplashScreenService.HideSplashScreen();
                if (this.MessageBoxService.Show(String.Format("Es wurde ein Update für '{0}' heruntergeladen." + Environment.NewLine +
                                                                "Das Update wird nun ausgeführt.", updateInfo.ProductName),
                                                                "Update", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    Process processUpdate = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processUpdate.StartInfo = processStartInfo;
                    // No verb is set, so unlike the relaunch in CheckForUpdateAsync no elevation
                    // is requested explicitly.
                    processStartInfo.FileName = updateFile;
                    processStartInfo.Arguments = updateInfo.ExecuteArguments;
                    processUpdate.Start();
                }
                else
                {
                    if (this.SplashScreenService.IsSplashScreenActive) this.SplashScreenService.HideSplashScreen();
                    // Beender Anwendung
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessageBoxService.Show(new ApplicationException(String.Format("Fehler beim ausführen des Updates '{0}'.", updateFile), ex));
                // Beender Anwendung
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
            return result;
        }
        #endregion Update

        #endregion Private Members
    }
}
