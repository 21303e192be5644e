/*
 * Starts and stops a desktop application together with a companion process, and connects to the
 * application's COM automation object, pfcAMApplication. Default hands out one shared instance.
 * Start ends leftover copies of both executables in the current session and waits out a recovery
 * period after the last shutdown. It then checks the launcher configuration against the account,
 * starts both processes, and polls named mutexes until the automation interface is up and not
 * busy. Shutdown quits the COM object and ends both processes through EndProcess, which moves from
 * waiting, to closing the main window, to killing. ActivateApplication brings an existing
 * application window to the front.
 */
namespace sytevel.Service.SYREVAN.Interop.Connector
{
    using sytevel.Common.Core;
	using sytevel.Common.Core.CloudService.Enumerations;
    using sytevel.Common.SYREVAN.Launcher.Model;
    using sytevel.Config.Service.SYREVAN.Interop;
    using sytevel.Core.bl.Interop.TZalravia;
    using sytevel.Client.Core.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Common.Core.CloudService.Interfaces;
    using sytevel.Common.Core.Win32;

    public class TZalraviaConnector
    {
        #region Fields

        /// <summary>
        /// Backing field for Default; it is created on the first read and reused afterwards.
        /// </summary>
        private static TZalraviaConnector defaultConnector;
        private Process appProcess;
        private Process cruflProcess;
        private pfcAMApplication comTZalravia;
        /// <summary>
        /// Time of the last Shutdown, or of construction. Start waits until endProcessTimeout
        /// seconds have passed since this moment.
        /// </summary>
        private DateTime lastShutdown;

        #endregion Fields

        #region Properties

        public static TZalraviaConnector Default
        {
            get
            {
                if (defaultConnector == null)
                {
                    defaultConnector = new TZalraviaConnector();
                }

                return defaultConnector;
            }
        }

        /// <summary>
        /// True only while the main process exists and has not exited and the COM object has been
        /// created.
        /// </summary>
        public bool IsRunning
        {
            get { return appProcess != null && !appProcess.HasExited && comTZalravia != null; }
        }

        /// <summary>
        /// Null until Start has connected, and null again after Shutdown has called Quit.
        /// </summary>
        public pfcAMApplication Server
        {
            get { return comTZalravia; }
        }

        /// <summary>
        /// Set by Start before any process work and cleared only by Shutdown. A Start that throws
        /// leaves it true, so every later Start throws InvalidOperationException until Shutdown has
        /// run.
        /// </summary>
        public bool IsBusy
        {
            get;
            private set;
        }
        #endregion Properties

        #region Methods

        public TZalraviaConnector()
        {
            // Because this is set to now, the first Start on a fresh instance also waits the full
            // recovery period.
            lastShutdown = DateTime.Now;
        }

        public void Start(string register)
        {
            try
            {
                Settings interopSettings = new Settings();
                if (string.IsNullOrEmpty(register))
                {
                    throw new ArgumentException($"Keine Registernummer angegeben.");
                }

                if (IsBusy)
                {
                    throw new InvalidOperationException($"Das Koordierungsobjekt befindet sich bereits im Status 'busy'. Es kann kein weiterer Prozess gestartet werden.");
                }
                IsBusy = true;

                // Leftover copies are ended before anything new starts. The main executable gets
                // the window-closing treatment, while the companion is killed without waiting.
                EndUncoordinatedProcess(interopSettings.tpbclExecutable, true);
                EndUncoordinatedProcess(interopSettings.crufltpwExecutable, false);

                Logging.Write($"finishing recovery period ({interopSettings.endProcessTimeout} secs.)'", LoggingSeverity.Information);
                // wait for the last process to be cleaned up
                while (lastShutdown > DateTime.Now.AddSeconds(-interopSettings.endProcessTimeout))
                {
                    // With endProcessTimeout 10 and a Shutdown 3 seconds ago, the loop sleeps
                    // about 7 seconds in half-second steps. A Shutdown longer ago than the timeout
                    // skips it.
                    System.Threading.Thread.Sleep(500);
                }

                // das Benutzerkonto holen
                IAccountInfo accountInfo = sytevel.Service.Core.CloudService.CurrentEnvironment.GetAccountInfo(register);

                // den Ort der Konfigurationsdatei lesen
                string nativeConfigFileName = interopSettings.LauncherConfig;
                // A missing configuration throws after the leftovers are ended but before either
                // executable is started.
                if (!File.Exists(nativeConfigFileName))
                {
                    throw new InvalidOperationException($"Die Konfigurationsdatei für den Launcher '{nativeConfigFileName}' existiert nicht.");
                }

                // die Konfigurationsdatei des Launchers lesen und das Benutzerkonto übertragen
                LauncherConfig nativeConfig = null;
                if (File.Exists(nativeConfigFileName))
                {
                    nativeConfig = Common.Core.Xml.XmlHelper.XmlUnSerialize<LauncherConfig>(nativeConfigFileName);
                }

                if (nativeConfig == null)
                {
                    throw new InvalidOperationException($"Die Konfigurationsdatei für den Launcher '{nativeConfigFileName}' kann nicht deserialisiert werden.");
                }
                // The account is validated against the launcher configuration, and its data
                // directory is connected, before either process starts.
                nativeConfig.Validate(accountInfo);

                accountInfo.ConnectDataDirectory();

                // The companion starts first, then the main program with its configured arguments.
                // Neither uses shell execute.
                cruflProcess = StartProcess(interopSettings.crufltpwExecutable, null, false);
                appProcess = StartProcess(interopSettings.tpbclExecutable, interopSettings.tpbclExecutableArguments, false);

                System.Threading.Mutex returnValue = null;
                // Loops until a mutex named "TZalravia.Application.1" can be opened, or throws once
                // the main program has exited without creating it.
                do
                {
                    try
                    {
                        returnValue = System.Threading.Mutex.OpenExisting("TZalravia.Application.1");
                    }
                    catch
                    {
                        if (appProcess.HasExited)
                        {
                            throw new InvalidOperationException($"Der Prozess '{appProcess.StartInfo.FileName}' wurde beendet, bevor die Automatisierungsschnittstelle verfügbar war.");
                        }
                        Logging.Write($"waiting 0.5 seconds for automation interface of {appProcess.StartInfo.FileName} to come up", LoggingSeverity.Debug);
                        System.Threading.Thread.Sleep(500);
                    }
                } while (returnValue == null);

                // The handle is closed straight away; only the existence of the mutex is used as
                // the readiness signal.
                if (returnValue != null)
                {
                    returnValue.Close();
                    returnValue = null;
                }

                // There is no timeout here: Start keeps polling every half second for as long as
                // the busy mutex can be opened.
                while (System.Threading.Mutex.TryOpenExisting("TZalravia.Application.1.Busy", out returnValue))
                {
                    returnValue.Close();
                    returnValue = null;
                    Logging.Write($"waiting 0.5 seconds because automation interface {appProcess.StartInfo.FileName} is busy", LoggingSeverity.Debug);
                    System.Threading.Thread.Sleep(500);
                }

                Logging.Write($"connecting to automation interface of {appProcess.StartInfo.FileName}", LoggingSeverity.Debug);
                // The COM object is created only after both mutex checks pass, and IsRunning can
                // become true only from this point.
                comTZalravia = new pfcAMApplication();
                Logging.Write($"connected to automation interface '{comTZalravia.ClassName}'", LoggingSeverity.Information);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw;
            }
        }

        public void Shutdown()
        {
            try
            {
                // IsRunning also requires comTZalravia, so after a Start that failed before
                // connecting, no process is ended here. IsBusy and lastShutdown are still reset.
                if (IsRunning)
                {
                    // Quit is asked for first, so the application can close itself before
                    // EndProcess waits, closes its window or kills it.
                    if (comTZalravia != null)
                    {
                        Logging.Write($"trying to gently quit automation server {comTZalravia.ClassName}", LoggingSeverity.Debug);
                        comTZalravia.Quit();
                        comTZalravia = null;
                    }

                    // The field is cleared only when EndProcess reports the process as ended;
                    // otherwise the Process object is kept.
                    if (EndProcess(appProcess, true))
                    {
                        Logging.Write($"process {appProcess.StartInfo.FileName} closed, resetting status properties", LoggingSeverity.Information);
                        appProcess = null;
                    }

                    if (EndProcess(cruflProcess, false))
                    {
                        Logging.Write($"process {cruflProcess.StartInfo.FileName} closed, resetting status properties", LoggingSeverity.Information);
                        cruflProcess = null;
                    }
                }
                // These are reset even when IsRunning was false, and the new timestamp starts the
                // next recovery period for Start.
                IsBusy = false;
                lastShutdown = DateTime.Now;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Example: exename C:\App\tool.exe gives FileName "C:\App\tool.exe" wrapped in quotes and
        /// WorkingDirectory C:\App. Exceptions from Start reach the caller unchanged.
        /// </summary>
        private Process StartProcess(string exename, string arguments, bool useshell)
        {
            Process returnValue = null;
            try
            {
                returnValue = new Process();
                returnValue.StartInfo.FileName = $"\"{exename}\"";
                returnValue.StartInfo.Arguments = arguments;
                returnValue.StartInfo.UseShellExecute = useshell;
                returnValue.StartInfo.RedirectStandardOutput = false;
                returnValue.StartInfo.WorkingDirectory = Path.GetDirectoryName(exename);

                Logging.Write($"starting process'{returnValue.StartInfo.FileName} {returnValue.StartInfo.Arguments}'", LoggingSeverity.Debug);
                returnValue.Start();
                Logging.Write($"process '{returnValue.StartInfo.FileName} {returnValue.StartInfo.Arguments}' successfully started", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                throw;
            }
            return returnValue;
        }

        /// <summary>
        /// Matches processes by file name without extension, so a process of that name in any
        /// folder is found. Only processes in the same session as the current process are ended.
        /// </summary>
        private void EndUncoordinatedProcess(string exename, bool hasui)
        {
            Process app = Process.GetCurrentProcess();
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exename)))
            {
                string processname = exename;
                try
                {
                    // Reading the module path can throw Win32Exception; the configured path is
                    // then used for the log messages.
                    processname = p.MainModule.FileName;
                    Logging.Write($"uncoordinated process found '{processname}'", LoggingSeverity.Debug);
                }
                catch (System.ComponentModel.Win32Exception)
                { }

                if (p.SessionId == app.SessionId)
                {
                    if (EndProcess(p, hasui))
                    {
                        Logging.Write($"uncoordinated process '{processname}' closed", LoggingSeverity.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the process had already exited or was killed. Any exception is logged
        /// and not rethrown, and the last value reached is returned.
        /// </summary>
        private bool EndProcess(Process p, bool hasui)
        {
            bool returnValue = p.HasExited;
            try
            {
                Settings interopSettings = new Settings();
                if (returnValue)
                {
                    Logging.Write($"process {p.MainModule.FileName} already exited, nothing to obeye", LoggingSeverity.Debug);
                    return returnValue;
                }

                // A process with a UI gets one wait, then a close request for its main window,
                // then a second wait. With endProcessTimeout 10, that allows up to about 20
                // seconds before it is killed.
                if (hasui)
                {
                    // let the user save changes on own responsibility
                    WaitForProcessToExit(p, interopSettings.endProcessTimeout);

                    if (!p.HasExited)
                    {
                        Logging.Write($"trying to close main window of {p.ProcessName}", LoggingSeverity.Debug);
                        // if still not exited by its own, request to close and
                        // allow the user to save data
                        p.CloseMainWindow();
                    }

                    WaitForProcessToExit(p, interopSettings.endProcessTimeout);
                    returnValue = p.HasExited;
                }

                // Processes without a UI come straight here and are killed without any prior wait.
                if (!returnValue)
                {
                    Logging.Write($"killing process {p.ProcessName}", LoggingSeverity.Debug);
                    // if still not exited by its own and the user was unable
                    // to save anything the only thing to do is to kill it
                    p.Kill();

                    WaitForProcessToExit(p, interopSettings.endProcessTimeout);
                    returnValue = p.HasExited;

                    int rc = p.ExitCode;
                    bool responding = p.Responding;

                    Logging.Write($"exitcode {rc} after killing process {p.ProcessName}, responding: {responding}", LoggingSeverity.Debug);
                    // After Kill, the result is true whatever HasExited showed, so callers treat a
                    // killed process as ended.
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Polls every 500 ms, twice per second of the budget. For example, seconds 10 gives 20
        /// checks, about 10 seconds. Zero or negative seconds returns at once.
        /// </summary>
        private void WaitForProcessToExit(Process p, int seconds)
        {
            int retries = seconds * 2;
            while (retries-- > 0 && !p.HasExited)
            {
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Reads the launcher configuration for its ProgId and ProductName, and brings a matching
        /// window to the front only when the application's mutex can be opened.
        /// </summary>
        public void ActivateApplication()
        {
            try
            {
                // den Ort der Konfigurationsdatei lesen
                Settings settings = new Settings();

                string nativeConfigFileName = settings.LauncherConfig;
                LauncherConfig config = null;
                if (File.Exists(nativeConfigFileName))
                {
                    config = Common.Core.Xml.XmlHelper.XmlUnSerialize<LauncherConfig>(nativeConfigFileName);
                }
                else
                {
                    // Without a configuration file, a default-constructed LauncherConfig is used
                    // instead of throwing.
                    config = new LauncherConfig();
                }
                // Windows are searched for only when OpenMutex returns a non-null result for the
                // configured ProgId.
                if (MutexHelper.OpenMutex(config.ProgId, false) != null)
                {
                    // The window title searched for is ProductName followed by four spaces, passed
                    // as is.
                    System.IntPtr handle = WindowHelper.FindWindow($"{config.ProductName}    ");
                    if (handle == IntPtr.Zero)
                    {
                        // The environment's own window title is tried as a fallback only in a
                        // Local environment.
                        if (sytevel.Service.Core.CloudService.CurrentEnvironment.EnvironmentType == Common.Core.CloudService.Enumerations.EnvironmentType.Local)
                        {
                            handle = WindowHelper.FindWindow(sytevel.Service.Core.CloudService.CurrentEnvironment.GetAppWindowTitle());
                        }
                    }

                    // If neither search finds a window, the method returns without doing anything.
                    if (handle != IntPtr.Zero)
                    {
                        WindowHelper.ActivateWindow(handle);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Methods
    }
}
