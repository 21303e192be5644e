/*
 * Starts the client: it reads command-line options, shows progress on a splash screen and runs the
 * base update check. Only when no update is pending does it make sure a register number is stored
 * in the account config, then either opens the upload window or starts a browser at the login URL.
 * Start drives the whole sequence. CheckForRegisterNo fills the accountInfo field, which
 * CheckCertificates later hands to the certificate view model, and the register field taken from
 * launch options overrides the stored number in memory. RunLogin picks Edge through
 * GetEdgeExecutable or falls back to Internet Explorer, then starts it and shuts the application
 * down.
 */
using sytevel.Client.Core.CloudService.Model;
using sytevel.Client.Core.ui.Launcher;
using sytevel.Client.Core.ui.MessageBox;
using sytevel.Client.Core.ui.Services;
using sytevel.Client.Core.ui.Win32;
using sytevel.Common.Core;
using sytevel.Common.Core.CommandLineParser.Model;
using sytevel.Common.Core.Xml;
using sytevel.Components.Dateitransfer.ui.Client.View;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace sytevel.Applications.CloudService.Launcher.app.Model
{
    /// <summary>
    /// Passes the application caption, the message box and splash screen services, and the
    /// update-info URL from the launcher settings to AppLauncher.
    /// </summary>
    public class CloudServiceLauncher : AppLauncher
    {
        #region Constructors

        public CloudServiceLauncher(IUIMessageBoxService messageBoxService, DevExpress.Mvvm.ISplashScreenService SplashScreenService) : base("Northwind Cloud-Service Client", messageBoxService, SplashScreenService, Config.Client.CloudService.Launcher.Settings.Default.UpdateInfoUrl)
        {
        }

        #endregion

        #region Properties

        public override string CurrentVersion
        {
            get { return this.GetType().Assembly.GetName().Version.ToString(); }
        }

        #endregion

        #region Public & Private Methods

        /// <summary>
        /// Runs as async void, so callers cannot await it; every exception inside is caught here
        /// and shown in a message box. The finally block hides the splash screen and shuts the
        /// application down, but only while it is in explicit-shutdown mode. The Thread.Sleep calls
        /// block the calling thread briefly between splash updates.
        /// </summary>
        public override async void Start(string[] arguments)
        {
            try
            {
                Config.Client.Core.CloudService.Settings config = new Config.Client.Core.CloudService.Settings();
                Config.Client.CloudService.Launcher.Settings configLauncher = Config.Client.CloudService.Launcher.Settings.Default;

                SplashScreenService.SetSplashScreenState("Die Anwendung wird gestartet ...");
                Thread.Sleep(TimeSpan.FromSeconds(0.5));

                var _ClientOptions = new ClientOptions();
                CommandOptions<string> commandOptions = null;
                // With no arguments, parsing is skipped and commandOptions stays null, which leads
                // to the default login path. A parse failure shows the usage text and returns, and
                // the finally block still runs.
                if (arguments.Length > 0 && !_ClientOptions.ParseArguments(arguments, out commandOptions))
                {
                    if (this.SplashScreenService.IsSplashScreenActive)
                        this.SplashScreenService.HideSplashScreen();

                    this.MessageBoxService.Show(_ClientOptions.GetUsage(), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // A non-empty register value from launch options is stored trimmed;
                // CheckForRegisterNo copies it onto the account info after loading or prompting.
                if (commandOptions != null && commandOptions.IsInstanceOf(typeof(LaunchOptions)))
                {
                    var options = commandOptions as LaunchOptions;
                    if (!String.IsNullOrEmpty(options.Register))
                        register = options.Register.Trim();
                }

                Boolean silent = false;
                // Only the update options carry Silent, so every other verb runs the update check
                // with silent set to false.
                if (commandOptions != null && commandOptions.IsInstanceOf(typeof(UpdateOptions)))
                {
                    silent = (commandOptions as UpdateOptions).Silent;
                }

                SplashScreenService.SetSplashScreenState("Login pr\u00FCfen ...");
                SplashScreenService.SetSplashScreenProgress(1, 10);

                Thread.Sleep(TimeSpan.FromSeconds(0.1));

                // check for update
                SplashScreenService.SetSplashScreenProgress(3, 10);
                Thread.Sleep(TimeSpan.FromSeconds(0.1));

                bool isAvailable = await base.CheckForUpdateAsync(this, null, silent);

                Logging.Write(String.Format("is update available: '{0}'", isAvailable), LoggingSeverity.Info);

                // When an update is available nothing else happens here, and the finally block
                // ends the run.
                if (!isAvailable)
                {
                    SplashScreenService.SetSplashScreenState("Konfiguration pr\u00FCfen ...");
                    SplashScreenService.SetSplashScreenProgress(4, 10);
                    Thread.Sleep(TimeSpan.FromSeconds(0.01));

                    // check for registerno in accountinfo
                    if (CheckForRegisterNo())
                    {
                        // The upload verb opens the upload window instead of the browser, and
                        // certificates are not checked on that path.
                        if (commandOptions != null && commandOptions.IsInstanceOf(typeof(UploadOptions)))
                        {
                            ShowUploadClient();
                        }
                        else
                        {
                            // If a browser tab is already at the login location, it is activated
                            // and Start returns without checking certificates. For Edge, the
                            // configured executable name is passed without its extension, so
                            // "msedge.exe" becomes "msedge".
                            if (configLauncher.UseEdge)
                            {
                                if (IEHelper.EdgeActivateTabByLocationName(config.LoginLocationName, Path.GetFileNameWithoutExtension(configLauncher.EdgeExecutable)))
                                    return;
                            }
                            else
                            {
                                if (IEHelper.IEActivateTabByLocationName(config.LoginLocationName))
                                    return;
                            }

                            // check for client certificates
                            SplashScreenService.SetSplashScreenState("Zertifikate pr\u00FCfen ...");
                            Thread.Sleep(TimeSpan.FromSeconds(0.1));

                            // Login opens only when certificate verification, run in non-legacy
                            // mode, returns true.
                            if (CheckCertificates(false))
                            {
                                SplashScreenService.SetSplashScreenProgress(9, 10);
                                Thread.Sleep(TimeSpan.FromSeconds(0.2));

                                // show login application
                                RunLogin(config.LoginUrl);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.SplashScreenService.IsSplashScreenActive)
                    this.SplashScreenService.HideSplashScreen();

                this.MessageBoxService.Show(new ApplicationException($"Fehler beim starten der Anwendung.", ex));
            }
            finally
            {
                if (this.SplashScreenService.IsSplashScreenActive)
                    this.SplashScreenService.HideSplashScreen();

                // After RunLogin this is a second shutdown request. After ShowUploadClient the
                // mode is OnLastWindowClose, so no shutdown happens here and the upload window
                // keeps the application alive.
                if (System.Windows.Application.Current != null &&
                    System.Windows.Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
                {
                    System.Windows.Application.Current.Shutdown(1);
                }
            }
        }

        /// <summary>
        /// Switches the shutdown mode before showing the window; this is what stops Start's finally
        /// block from closing the application.
        /// </summary>
        private void ShowUploadClient()
        {
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

            var mainwindow = new UploadServiceMainView();
            mainwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mainwindow.ShowInTaskbar = true;
            mainwindow.WindowState = System.Windows.WindowState.Normal;
            mainwindow.Show();
        }

        /// <summary>
        /// Must run after CheckForRegisterNo, since it hands over the accountInfo loaded there. The
        /// result comes from the view model's VerifyCertificates.
        /// </summary>
        private bool CheckCertificates(bool isLegacyMode)
        {
            var vm = ViewModel.AccountInfoViewModel.Create();
            vm.ParentViewModel = this;
            vm.Parameter = accountInfo;

            return vm.VerifyCertificates(isLegacyMode);
        }

        /// <summary>
        /// Set by CheckForRegisterNo from config.xml or from the register prompt; it stays null
        /// when neither yields an account.
        /// </summary>
        private AccountInfo accountInfo;
        /// <summary>
        /// Register number from launch options. It replaces the stored register in memory only and
        /// is never written to config.xml.
        /// </summary>
        private String register;
        /// <summary>
        /// Returns true when an account info object exists after loading or prompting. The config
        /// file sits under the common application data folder, which is created if it is missing.
        /// </summary>
        private bool CheckForRegisterNo()
        {
            bool result = false;

            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Systems", "Cloud-Service Client");
            Logging.Write(String.Format("check appdatadirectory: '{0}'", appData), LoggingSeverity.Info);

            if (!Directory.Exists(appData))
                Directory.CreateDirectory(appData);

            string configfile = Path.Combine(appData, "config.xml");

            Logging.Write(String.Format("check configfile: '{0}'", configfile), LoggingSeverity.Info);

            bool askForRegisterNo = true;
            // A missing file, a file that deserializes to null, or an empty register all lead to
            // the prompt below.
            if (File.Exists(configfile))
            {
                Logging.Write(String.Format("unserialize '{0}'", configfile));
                accountInfo = XmlHelper.XmlUnSerialize<AccountInfo>(configfile);

                Logging.Write(String.Format("accountinfo: '{0}'", accountInfo), LoggingSeverity.Info);

                if (accountInfo != null &&
                    !String.IsNullOrEmpty(accountInfo.Register))
                {
                    Logging.Write(String.Format("accountinfo: '{0}', register: '{1}'", accountInfo, accountInfo.Register), LoggingSeverity.Info);
                    askForRegisterNo = false;
                }
            }

            Logging.Write(String.Format("ask for registerno: '{0}'", askForRegisterNo), LoggingSeverity.Info);

            // The splash screen is hidden while the dialog is open and shown again afterwards,
            // whatever the answer.
            if (askForRegisterNo)
            {
                SplashScreenService.HideSplashScreen();

                var extendedResult = MessageBoxService.ShowExtended("EnterRegisterMessageBoxView", null, "Bitte geben Sie Ihre Registriernummer ein.", this.Caption, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);
                if (extendedResult.MessageBoxResult == MessageBoxResult.OK)
                {
                    // The first extended result is taken as the register string and written to
                    // config.xml, replacing the file's previous content.
                    accountInfo = new AccountInfo
                    {
                        Register = (String)extendedResult.ExtendedResults[0]
                    };

                    XmlHelper.XmlSerialize(accountInfo, configfile);
                }

                // Requests shutdown but does not return. The method goes on, shows the splash
                // screen again, and returns according to whatever accountInfo holds at that point.
                if (extendedResult.MessageBoxResult == MessageBoxResult.Cancel)
                {
                    this.MessageBoxService.Show($"Die Angabe einer Registriernummer ist erforderlich.{Environment.NewLine}Die Anwendung wird jetzt beendet.", this.Caption, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    System.Windows.Application.Current.Shutdown();
                }

                SplashScreenService.ShowSplashScreen("UISplashScreenView");
            }

            // Applied after any save, so a register given on the command line is never persisted.
            if (accountInfo != null && !String.IsNullOrEmpty(register))
            {
                accountInfo.Register = register;
            }

            // Only nullness is checked here; an account loaded with an empty register still yields
            // true.
            if (accountInfo != null)
                result = true;

            return result;
        }

        /// <summary>
        /// Starts the browser with the URL as its only argument and shuts down at once without
        /// waiting for the process. Any failure, including a missing IExplore.exe, is shown in a
        /// message box and also ends with shutdown.
        /// </summary>
        private void RunLogin(string url)
        {
            try
            {
                SplashScreenService.SetSplashScreenState("Login \u00F6ffnen ...");

                string browser = null;
                if (Config.Client.CloudService.Launcher.Settings.Default.UseEdge)
                {
                    browser = GetEdgeExecutable();
                }

                // Falls back to IExplore.exe under Program Files when Edge is disabled in settings
                // or GetEdgeExecutable returned null.
                if (!Config.Client.CloudService.Launcher.Settings.Default.UseEdge ||
                     browser == null)
                {
                    browser = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Internet Explorer", "IExplore.exe");

                    if (!File.Exists(browser))
                        throw new FileNotFoundException($"Die Datei '{browser}' existiert nicht.");
                }

                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                p.StartInfo = info;

                info.FileName = browser;
                info.Arguments = url;
                SplashScreenService.SetSplashScreenProgress(10, 10);
                p.Start();

                SplashScreenService.HideSplashScreen();

                if (System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                if (this.SplashScreenService.IsSplashScreenActive)
                    this.SplashScreenService.HideSplashScreen();

                this.MessageBoxService.Show(new ApplicationException($"Fehler beim \u00F6ffnen der Login Webseite '{url}'.", ex));

                if (System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns the path to the configured Edge executable, or null. It looks first at the
        /// registry location, taking the version from the "pv" value, then in the x86 and x64
        /// Program Files folders in that order, taking the version from the file there.
        /// </summary>
        private string GetEdgeExecutable()
        {
            // The key is opened under the WOW6432Node branch of HKLM, the 32-bit registry view.
            const string REGKEY = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{56EB18F8-B008-4CBD-B6D2-8C97FE7E9062}";

            string executable = Config.Client.CloudService.Launcher.Settings.Default.EdgeExecutable;

            string path = null;
            string version = null;

            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGKEY);
            if (key != null)
            {
                string location = (string)key.GetValue("location");
                if (location != null)
                {
                    location = Path.Combine(location, executable);
                    // The registry path and version are used only when the file really exists
                    // there; otherwise the folder search below runs.
                    if (File.Exists(location))
                    {
                        path = location;
                        version = (string)key.GetValue("pv");
                    }
                }
            }

            if (path == null)
            {
                string programFiles(string dir)
                {
                    return Path.Combine(dir, @"Microsoft\Edge\Application", executable);
                }

                var x86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                var x64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                path = programFiles(x86);
                if (!File.Exists(path))
                {
                    path = programFiles(x64);
                    if (!File.Exists(path))
                    {
                        Logging.Write($"GetEdgeExecutable: Die Datei '{executable}' existiert weder in den Programmverzeichnissen '{x86}' und '{x64}', noch konnte sie über den Registry-Schlüssel 'HKLM\\{REGKEY}' gefunden werden.", LoggingSeverity.Error);
                        return null;
                    }
                }
            }

            if (version == null)
                version = FileVersionInfo.GetVersionInfo(path).FileVersion;

            if (Version.Parse(version).Major < 78)
            {
                const string FORMAT = "GetEdgeExecutable: Microsoft Edge muss mindestens in Version '{0}.0.0.0' vorliegen, installiert ist Version '{1}'.";
                Logging.Write(String.Format(FORMAT, 78, version), LoggingSeverity.Error);
                return null;
            }

            return path;
        }

        #endregion
    }
}
