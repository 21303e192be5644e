/*
 * Holds the launcher settings for running the program inside the cloud service and checks them
 * before a start. The constructor fills in defaults, and callers may overwrite any property before
 * calling Validate. Validate tests the required values in a fixed order and stops with an
 * exception at the first failure. In the production environment it first passes the share and
 * directory values to the current account's ConnectAppDirectory, and only then checks the
 * directories and the executable on disk.
 */
#pragma warning disable 1571
using sytevel.Service.Core;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Extensions;
using System.IO;
using CloudService = sytevel.Service.Core.CloudService;

namespace sytevel.Common.SYREVAN.Launcher.Model
{
    /// <summary>
    /// Die Starterkonfiguration für die Integration im Cloud Service
    /// </summary>
    public class LauncherConfig
    {
        #region <Constructors>
        /// <summary>
        /// Application and working directory both start from the single value that GetDirectory
        /// returns for this type's assembly. The executable is therefore expected in that same
        /// directory unless a caller changes it.
        /// </summary>
        public LauncherConfig()
        {
            string directory = this.GetType().Assembly.GetDirectory();

            this.ProductName     = "Software für Therapeuten";
            // This is the same ProgID string that pfcAMApplication uses as its PROG_ID.
            this.ProgId          = "TZalravia.Application.1";
            this.ApplicationDirectory = directory;
            this.WorkingDirectory     = directory;
            this.Executeable           = "SLBASEAP.EXE";
            // Empty rather than null, so the defaults can be used as a string without a null
            // check.
            this.Arguments             = string.Empty;
            this.ActiveShare        = string.Empty;
            this.ActiveAppDirectory = string.Empty;
        }
        #endregion

        #region <Properties>
        public string ProductName { get; set; }

        public string ProgId { get; set; }

        public string ApplicationDirectory { get; set; }

        public string WorkingDirectory { get; set; }

        public string Executeable {  get; set; }

        public string Arguments { get; set; }

        public string ActiveShare { get; set; }

        public string ActiveAppDirectory {  get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null unless a caller assigns it; Validate never
        /// reads it.
        /// </summary>
        public string MessageCenter {  get; set; }
        #endregion

        /// <summary>
        /// Methode zum Validieren der Starterkonfiguration
        /// </summary>
        /// <param name="currentAccountInfo"></param>
        public void Validate(IAccountInfo currentAccountInfo)
        {
            // The order matters: the empty-value checks come first, then the production-only
            // connection, then the existence checks on disk, and the executable check comes last.
            // Any failure throws, and the catch block passes the exception on to the caller.
            try {
                // Produktname
                if (string.IsNullOrEmpty(this.ProductName)) {
                    throw new System.ArgumentNullException("ProductName", "Die Konfiguration des Produktnamen ist erfoderlich.");
                }

                // Autoserver (ProgId)
                if (string.IsNullOrEmpty(this.ProgId))
                {
                    throw new System.ArgumentNullException("ProgId", "Die Konfiguration des ProgId für den AutomationServer ist erfoderlich.");
                }

                // Das Anwendungsverzeichnis
                if (string.IsNullOrEmpty(this.ApplicationDirectory)) {
                    throw new System.ArgumentNullException("ApplicationDirectory", "Die Konfiguration des Anwendungsverzeichnisses ist erfoderlich.");
                }

                // Outside production the account is neither needed nor used, so currentAccountInfo
                // may be null there.
                if (CloudService.CurrentEnvironment.EnvironmentType == EnvironmentType.Production)
                {
                    // Nur verbinden, wenn nicht lokal
                    if (currentAccountInfo == null) {
                        throw new System.ArgumentException(string.Format( "Die Informationen zum aktuellen Benutzer sind leer." ));
                    }

                    // This call runs before ApplicationDirectory is tested on disk, so anything it
                    // does to the paths happens before that test.
                    currentAccountInfo.ConnectAppDirectory(this.ActiveAppDirectory, this.ActiveShare, this.ApplicationDirectory);
                }

                if (!Directory.Exists( this.ApplicationDirectory )) {
                    throw new System.IO.DirectoryNotFoundException(string.Format( "Das Anwendungsverzeichnis '{0}' existiert nicht.", this.ApplicationDirectory ));
                }

                // Arbeitsverzeichnis
                if (string.IsNullOrEmpty( this.WorkingDirectory ))
                {
                    throw new System.ArgumentNullException("WorkingDirectory", "Die Konfiguration des Arbeitsverzeichnisses ist erfoderlich.");
                }

                if (!Directory.Exists( this.WorkingDirectory )) {
                    throw new System.IO.DirectoryNotFoundException(string.Format( "Das Arbeitsverzeichnis '{0}' existiert nicht.", this.WorkingDirectory ));
                }

                // Path.Combine joins the two values, for example "C:\App" and "SLBASEAP.EXE" give
                // "C:\App\SLBASEAP.EXE". If Executeable is a rooted path, it replaces the
                // directory, and a null Executeable makes Path.Combine throw
                // ArgumentNullException.
                if (!File.Exists( Path.Combine( this.ApplicationDirectory, this.Executeable )))
                {
                    throw new System.IO.DirectoryNotFoundException(string.Format( "Die Anwendung '{0}' existiert nicht.", Path.Combine( this.ApplicationDirectory, this.Executeable ) ));
                }
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
        }
    }


    /// <summary>
    /// Config für den automatishen Update
    /// </summary>
    public class UpdateConfig
    {
        /// <summary>
        /// Aktive Update wird durchgefürht.
        /// </summary>
        public bool Online { get;set; }

        /// <summary>
        /// Lokaler Start, hat keine auswirkung beim Start von SYREVAN
        /// </summary>
        public bool Local {  get; set; }
    }
}
