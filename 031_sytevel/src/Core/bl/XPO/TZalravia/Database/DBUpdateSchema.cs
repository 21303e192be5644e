/*
 * Brings a database's data dictionary up to a target version by running .CQL script files, and
 * guards against concurrent or unfinished runs with an XML status file in the log directory.
 * ExecuteAsync first checks that status file and the number of other logged-in workstations. It
 * then marks the status Active, opens a data layer, collects the chain of alter scripts plus the
 * optional rights and encryption scripts, and runs them in that order while reporting progress. On
 * success the status file is deleted; on any exception it is rewritten as Failed. The status check
 * may fill in the log directory from configuration, and the later logging step depends on that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

using DevExpress.Xpo.DB;

using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Progress;
using sytevel.Common.Core.Xml;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database.Enumerations;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Holds the update parameters and a private copy of the connection string. Call ExecuteAsync,
    /// or VerifyUpdateSchemaStatus before UpdateSchemaAsync's work, then Dispose to release the
    /// copied connection string.
    /// </summary>
    public class DBUpdateSchema : IDisposable
    {
        #region Constructors

        public DBUpdateSchema(IAccountInfo accountInfo, string logDirectory, SecureString connectionString, string tpbclCDataDictionary, string databaseName, DatabaseType databaseType, int fromVersionMajor, int fromVersionMinor, int toVersionMajor,
            int toVersionMinor)
        {
            AccountInfo = accountInfo;
            LogDirectory = logDirectory;
            DatabaseName = databaseName;
            // Copies the caller's SecureString, so the caller may dispose its own instance while
            // this object still holds a usable one; Dispose releases only this copy.
            ConnectionString = connectionString.Copy();
            DatabaseType = databaseType;
            FromVersionMajor = fromVersionMajor;
            FromVersionMinor = fromVersionMinor;
            ToVersionMajor = toVersionMajor;
            ToVersionMinor = toVersionMinor;
            TZalraviaCDataDictionary = tpbclCDataDictionary;
        }

        #endregion

        #region GetProperty

        public IAccountInfo AccountInfo { get; private set; }
        protected SecureString ConnectionString { get; private set; }
        public string LogDirectory { get; private set; }

        /// <summary>
        /// Stays null until UpdateSchemaAsync creates it, and the script-collecting methods write
        /// to it. Calling them before that point would hit a null instance.
        /// </summary>
        protected FileLogging FileLogging { get; private set; }


        public DatabaseType DatabaseType { get; private set; }
        public string DatabaseName { get; private set; }
        public int FromVersionMajor { get; private set; }
        public int FromVersionMinor { get; private set; }
        public int ToVersionMajor { get; private set; }
        public int ToVersionMinor { get; private set; }

        #endregion

        #region OverrideProperty

        /// <summary>
        /// Value passed to each alter script as the TPBCL_DATA parameter; rights and encryption
        /// scripts do not receive it.
        /// </summary>
        protected string TZalraviaCDataDictionary { get; }

        #endregion

        #region private Method

        private string GetRelativePathToTZalraviaDictionary()
        {
            // Takes the connection string up to the registration folder and appends
            // "<Registration>\TZalravia.add". This assumes the connection string contains
            // "<Registration>\".
            return $"{ConnectionString.ToUnsecureString().SubstringBefore($"{AccountInfo.Registration}\\", StringComparison.OrdinalIgnoreCase)}\\{AccountInfo.Registration}\\TZalravia.add";
        }

        #endregion

        #region public Method

        /// <summary>
        /// Checks first, then updates. A failed check throws before the status file is touched, so
        /// a refused run leaves any existing Active or Failed entry as it was.
        /// </summary>
        public async Task ExecuteAsync(IProgress<double> progress, CancellationToken cancellationToken)
        {
            try
            {
                Logging.Write($"Update Database ...");
                // Besides checking, this call can set LogDirectory from configuration when it was
                // empty; UpdateSchemaAsync later builds its log file name from that value.
                await VerifyUpdateSchemaStatusAsync(cancellationToken);
                await UpdateSchemaAsync(progress, cancellationToken);
                Logging.Write($"Update Database finished successfully.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the synchronous check on the thread pool. The token can only stop the task before
        /// it starts, not the check while it runs.
        /// </summary>
        public async Task VerifyUpdateSchemaStatusAsync(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                VerifyUpdateSchemaStatus();
            }, cancellationToken);
        }

        /// <summary>
        /// Throws InvalidOperationException with a user-facing German message for each blocking
        /// condition and returns normally when the update may proceed.
        /// </summary>
        public void VerifyUpdateSchemaStatus()
        {
            try
            {
                // If no status file exists, the default record has status None and no client or
                // user name, so the first two checks pass.
                DBUpdateSchemaStatus updateSchemaStatus = GetUpdateSchemaStatus();
                Logging.Write($@"Verify UpdateSchema Status: '{updateSchemaStatus.Status}'");

                // An Active entry blocks every machine, including the one that wrote it; only
                // SetUpdateSchemaStatus replaces it with None or Failed.
                if (updateSchemaStatus.Status == UpdateSchemaStatus.Active)
                    throw new InvalidOperationException($@"Es wird zur Zeit eine Strukturanpassung für die Datenbank '{DatabaseName}' vom Benutzer '{updateSchemaStatus.UserName}' auf Arbeitsplatz '{updateSchemaStatus.ClientName}' durchgeführt."
                                                        + $"{Environment.NewLine}{Environment.NewLine}"
                                                        + "Die Anwendung wird jetzt beendet.");

                // A Failed entry blocks other machines but lets the machine that recorded the
                // failure (compared case-insensitively) try again.
                if (updateSchemaStatus.Status == UpdateSchemaStatus.Failed && !string.Equals(Environment.MachineName, updateSchemaStatus.ClientName, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException($@"Bei einer zuvor durchgeführten Strukturanpassung für die Datebank '{DatabaseName}' vom Benutzer '{updateSchemaStatus.UserName}' auf Arbeitsplatz '{updateSchemaStatus.ClientName}' ist ein Fehler aufgetreten."
                                                        + $"{Environment.NewLine}{Environment.NewLine}"
                                                        + "Bitte wenden Sie sich an den Kundendienst um die weitere Vorgehensweise zu klären.");

                //PrÜfung ob noch andere Workstation angemeldet ist
                int allocatedAdsLicences = AdsLicenceTable.GetAllocatedLicences(AccountInfo);
                // Any count above zero refuses the update, and the count is included in the
                // message.
                if (allocatedAdsLicences > 0)
                    throw new InvalidOperationException($@"Es sind noch mindestens '{allocatedAdsLicences}' andere Arbeitsstationen angemeldet."
                                                        + $"{Environment.NewLine}"
                                                        + $"Eine Strukturanpassung ist nur möglich wenn keine Arbeitsstation mehr angemeldet ist.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Collects all scripts before running any, so a missing directory, a gap in the version
        /// chain or a wrongly typed script aborts the update before any script is executed.
        /// </summary>
        private async Task UpdateSchemaAsync(IProgress<double> progress, CancellationToken cancellationToken)
        {
            // The total starts at 1 for the final completion step. For example, 2 alter scripts, 1
            // rights script and no encryption script give a total of 4; the reports are 0/4, then
            // 1/4, 2/4 and 3/4 after each script, and 4/4 at the end.
            double total = 1;
            double done = 0;

            try
            {
                ProgressResult progressResult = new ProgressResult {Done = 0, ToDo = 1};

                // Uses LogDirectory, which the earlier status check may have filled from
                // configuration.
                string logFilename = FileLogging.GetLogFileName(LogDirectory, "DP");
                FileLogging = new FileLogging(logFilename);
                if (FileLogging == null)
                    throw new InvalidOperationException($@"Die Logdatei '{logFilename}' für die Strukturanpassung konnte nicht erstellt werden.");

                // Marks the run Active before the data layer opens, so other workstations are
                // refused from this point until the status is cleared or set to Failed.
                SetUpdateSchemaStatus(UpdateSchemaStatus.Active);
                // Opens with SchemaAlreadyExists, so the data layer works with the existing schema
                // and leaves schema changes to the scripts.
                using (AdsSimpleDataLayer dataLayer = AdsConnectionHelper.GetAdsSimpleDataLayer(ConnectionString, AutoCreateOption.SchemaAlreadyExists))
                {
                    // AdsSimpleDataLayer clears up any cached data on dispose
                    dataLayer.ClearOnDispose = true;

                    FileLogging.Write($@"Strukturanpassung gestartet");
                    FileLogging.Write($@"Datenbank : {DatabaseType.GetEnumValue()}");
                    FileLogging.Write($@"Datenbank  Version : {ToVersionMajor}.{ToVersionMinor}");
                    FileLogging.Write($@"DataDictionary  Version : {dataLayer.DDVersionMajor}.{dataLayer.DDVersionMinor}");
                    FileLogging.Write($@"");

                    // Order matters: the alter chain is built from the data layer's current
                    // dictionary version, and the rights and encryption lists are read from the
                    // same directory.
                    List<DBUpdateSchemaScriptFile> updateSchemaScriptFiles = GetUpdateSchemaScriptsFiles(dataLayer);
                    List<DBUpdateSchemaScriptFile> dbRightsScriptFiles = GetDBRightsScriptsFiles(dataLayer);
                    List<DBUpdateSchemaScriptFile> dbEncryptionScriptFiles = GetDBEncryptionScriptsFiles(dataLayer);

                    total += updateSchemaScriptFiles.Count;
                    total += dbRightsScriptFiles.Count;
                    total += dbEncryptionScriptFiles.Count;
                    progress.Report(done, total);

                    // Alter scripts run in chain order, each one moving the dictionary to the
                    // version where the next script starts; cancellation is passed on to each
                    // script.
                    if (updateSchemaScriptFiles != null && updateSchemaScriptFiles.Count > 0)
                    {
                        FileLogging.Write($@"AlterScripts ausführen");
                        FileLogging.Write($@"");

                        foreach (DBUpdateSchemaScriptFile updateSchemaScriptFile in updateSchemaScriptFiles)
                        {
                            updateSchemaScriptFile.AddParameter("TPBCL_DATA", TZalraviaCDataDictionary);
                            await updateSchemaScriptFile.ExecuteScriptAsync(cancellationToken);
                            progress.Report(++done, total);
                        }

                        FileLogging.Write($@"");
                        // Reads the version from the data layer again after the alter scripts, so
                        // the log shows the version they produced.
                        FileLogging.Write($@"AlterScripts erfolgreich ausgeführt. Neue Dictionary Version: {dataLayer.DDVersionMajor}.{dataLayer.DDVersionMinor}");
                        FileLogging.Write($@"");
                    }

                    if (dbRightsScriptFiles != null && dbRightsScriptFiles.Count > 0)
                    {
                        FileLogging.Write($@"DBRights Scripts ausführen");
                        FileLogging.Write($@"");

                        foreach (DBUpdateSchemaScriptFile dbRightsScriptFile in dbRightsScriptFiles)
                        {
                            await dbRightsScriptFile.ExecuteScriptAsync(cancellationToken);
                            progress.Report(++done, total);
                        }

                        FileLogging.Write($@"");
                        FileLogging.Write($@"DBRights Scripts erfolgreich ausgeführt.");
                        FileLogging.Write($@"");
                    }

                    if (dbEncryptionScriptFiles != null && dbEncryptionScriptFiles.Count > 0)
                    {
                        FileLogging.Write($@"DBEncrypt Scripts ausführen");
                        FileLogging.Write($@"");
                        foreach (DBUpdateSchemaScriptFile dbEncryptionScriptFile in dbEncryptionScriptFiles)
                        {
                            await dbEncryptionScriptFile.ExecuteScriptAsync(cancellationToken);
                            progress.Report(++done, total);
                        }

                        FileLogging.Write($@"");
                        FileLogging.Write($@"DBEncrypt Scripts erfolgreich ausgeführt.");
                        FileLogging.Write($@"");
                    }

                    FileLogging.Write($@"Strukturanpassung erfolgreich abgeschlossen.");
                    FileLogging.Write($@"");

                    // Brings done up to total, which covers the initial 1 reserved for completion.
                    progress.Report(++done, total);
                }

                // Reached only when every script succeeded; with None, SetUpdateSchemaStatus
                // deletes the status file.
                SetUpdateSchemaStatus(UpdateSchemaStatus.None);
            }
            catch (Exception)
            {
                // Any failure, including cancellation, is recorded as Failed under this machine's
                // name before the exception is rethrown. This blocks other workstations but still
                // allows a retry from this one.
                SetUpdateSchemaStatus(UpdateSchemaStatus.Failed);
                throw;
            }
        }

        /// <summary>
        /// Has a side effect: an empty LogDirectory is replaced with the configured log directory
        /// and kept for later use.
        /// </summary>
        private string GetUpdateSchemaStatusFileName()
        {
            string fileName = string.Empty;

            try
            {
                IConfigurationSettings configurationSettings = AccountInfo.ConfigurationSettings;
                if (string.IsNullOrEmpty(LogDirectory))
                {
                    LogDirectory = configurationSettings.GetLogDirectory();
                }

                // For XMIG an empty directory gets its own message. For other types an empty value
                // reaches Directory.Exists, which returns false, so it fails with the not-found
                // message instead.
                if (DatabaseType == DatabaseType.XMIG && string.IsNullOrEmpty(LogDirectory))
                {
                    throw new ArgumentException("Die Angabe eines Logverzeichnis ist erforderlich.");
                }

                if (!Directory.Exists(LogDirectory))
                {
                    throw new DirectoryNotFoundException($@"Das Logverzeichnis '{LogDirectory}' ist ungültig.");
                }

                fileName = Path.Combine(LogDirectory, "DBUpdateSchemaStatus.xml");
            }
            catch (Exception)
            {
                throw;
            }

            return fileName;
        }

        /// <summary>
        /// Builds the chain of update scripts from the current dictionary version up to
        /// ToVersionMajor.ToVersionMinor. The start comes from the data layer, not from
        /// FromVersionMajor/Minor.
        /// </summary>
        private List<DBUpdateSchemaScriptFile> GetUpdateSchemaScriptsFiles(AdsSimpleDataLayer dataLayer)
        {
            List<DBUpdateSchemaScriptFile> updateSchemaScriptFiles = new List<DBUpdateSchemaScriptFile>();

            try
            {
                FileLogging.Write($@"AlterScripts ermitteln");
                FileLogging.Write($@"");
                string AlterScriptsDirectory = string.Empty;

                IConfigurationSettings configurationSettings = AccountInfo.ConfigurationSettings;
                // Only TPBCL and XMIG have script directories; any other type throws before the
                // file system is read.
                if (DatabaseType == DatabaseType.TPBCL)
                {
                    AlterScriptsDirectory = Path.Combine(configurationSettings.GetBin32Directory(), "AlterScripts", "TPBCL");
                }
                else if (DatabaseType == DatabaseType.XMIG)
                {
                    AlterScriptsDirectory = Path.Combine(configurationSettings.GetBin32Directory(), "AlterScripts", "XMIG");
                }
                else
                {
                    throw new ArgumentException($@"Der Datenbanktyp {DatabaseType} ist ungültig.");
                }

                if (!Directory.Exists(AlterScriptsDirectory)) throw new DirectoryNotFoundException($@"Das Skriptverzeichnis '{AlterScriptsDirectory}' für die Strukturanpassung existiert nicht.");

                DirectoryInfo directoryInfo = new DirectoryInfo(AlterScriptsDirectory);

                int nextVersionMajor = dataLayer.DDVersionMajor;
                int nextVersionMinor = dataLayer.DDVersionMinor;

                // Compares major first, then minor, so 3.9 is below 4.0. If the dictionary is
                // already at or above the target, the loop does not run and the list stays empty.
                while ((nextVersionMajor < ToVersionMajor) || (nextVersionMajor == ToVersionMajor && nextVersionMinor < ToVersionMinor))
                {
                    // The name combines the major version and a two-digit minor: version 3.7
                    // searches F307T???.CQL, and 10.5 searches F1005T???.CQL.
                    FileInfo[] fileInfos = directoryInfo.GetFiles($@"F{nextVersionMajor}{nextVersionMinor:00}T???.CQL", SearchOption.TopDirectoryOnly);
                    if (fileInfos.Length == 0) throw new FileNotFoundException($"Es existiert keine Scriptdatei für die Datenbankversion '{nextVersionMajor}.{nextVersionMinor}'.");

                    // Uses the first match. With no match the chain has a gap, and the method
                    // throws above.
                    FileInfo fileInfo = fileInfos.First();
                    string filename = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    // Rejects names with fewer than 8 characters before the extension. F307T plus
                    // three characters is exactly 8.
                    if (string.IsNullOrEmpty(filename) || filename.Length < 8) throw new InvalidOperationException($@"Der Dateiname für die Scriptdatei '{fileInfo.Name}' ist ungültig.");
                    

                    DBUpdateSchemaScriptFile dbUpdateSchemaScriptFile = new DBUpdateSchemaScriptFile(dataLayer, FileLogging);
                    dbUpdateSchemaScriptFile.ReadScriptFile(fileInfo.FullName);
                    // A file that matches the name pattern must also read as an update script, or
                    // the whole collection fails.
                    if (dbUpdateSchemaScriptFile.IsUpdateScript == false) throw new InvalidOperationException($@"Die Scriptdatei '{dbUpdateSchemaScriptFile.FileInfo.Name}' ist ungültig. Es werden keine Scriptdateien unterstüzt die keine UpdateScripte sind.");
                    

                    FileLogging.Write($@"Script :  '{dbUpdateSchemaScriptFile.FileInfo.Name}' IsUpdateScript = '{dbUpdateSchemaScriptFile.IsUpdateScript}'");

                    updateSchemaScriptFiles.Add(dbUpdateSchemaScriptFile);
                    // The next search starts at the version this script declares as its target.
                    // For example, a 3.7 script that declares 3.8 leads to a search for
                    // F308T???.CQL.
                    nextVersionMajor = dbUpdateSchemaScriptFile.ToVersionMajor;
                    nextVersionMinor = dbUpdateSchemaScriptFile.ToVersionMinor;
                }

                FileLogging.Write($@"");
            }
            catch (Exception)
            {
                throw;
            }

            return updateSchemaScriptFiles;
        }

        /// <summary>
        /// Looks for a single DBRights.CQL in the same script directory as the alter scripts. If it
        /// is absent, the list is empty and the rights step is skipped.
        /// </summary>
        private List<DBUpdateSchemaScriptFile> GetDBRightsScriptsFiles(AdsSimpleDataLayer dataLayer)
        {
            List<DBUpdateSchemaScriptFile> dbRightsScriptsFiles = new List<DBUpdateSchemaScriptFile>();

            try
            {
                FileLogging.Write($@"DBRights Scripts ermitteln");
                FileLogging.Write($@"");

                string DBRightsScriptsDirectory = string.Empty;

                IConfigurationSettings configurationSettings = AccountInfo.ConfigurationSettings;
                if (DatabaseType == DatabaseType.TPBCL)
                {
                    DBRightsScriptsDirectory = Path.Combine(configurationSettings.GetBin32Directory(), "AlterScripts", "TPBCL");
                }
                else if (DatabaseType == DatabaseType.XMIG)
                {
                    DBRightsScriptsDirectory = Path.Combine(configurationSettings.GetBin32Directory(), "AlterScripts", "XMIG");
                }
                else
                {
                    throw new ArgumentException($@"Der Datenbanktyp {DatabaseType} ist ungültig.");
                }

                if (!Directory.Exists(DBRightsScriptsDirectory))
                {
                    throw new DirectoryNotFoundException($@"Das Skriptverzeichnis '{DBRightsScriptsDirectory}' für die Strukturanpassung existiert nicht.");
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(DBRightsScriptsDirectory);

                FileInfo[] fileInfos = directoryInfo.GetFiles("DBRights.CQL", SearchOption.TopDirectoryOnly);
                foreach (FileInfo fileInfo in fileInfos)
                {
                    DBUpdateSchemaScriptFile dbUpdateSchemaScriptFile = new DBUpdateSchemaScriptFile(dataLayer, FileLogging);
                    dbUpdateSchemaScriptFile.ReadScriptFile(fileInfo.FullName);
                    // The file must read as a rights script; otherwise the collection throws and
                    // no script runs.
                    if (!dbUpdateSchemaScriptFile.IsDBRightsScript)
                    {
                        throw new InvalidOperationException(
                            $@"Die Scriptdatei '{dbUpdateSchemaScriptFile.FileInfo.Name}' ist ungültig. Es werden keine Scriptdateien unterstüzt die keine RightsScripte sind.");
                    }

                    FileLogging.Write($@"Script :  '{dbUpdateSchemaScriptFile.FileInfo.Name}' IsDBRightsScript = '{dbUpdateSchemaScriptFile.IsDBRightsScript}'");
                    dbRightsScriptsFiles.Add(dbUpdateSchemaScriptFile);
                }

                FileLogging.Write($@"");
            }
            catch (Exception)
            {
                throw;
            }

            return dbRightsScriptsFiles;
        }

        /// <summary>
        /// Works like the rights lookup, but for DBEncrypt.CQL, and each file found must read as an
        /// encryption script.
        /// </summary>
        private List<DBUpdateSchemaScriptFile> GetDBEncryptionScriptsFiles(AdsSimpleDataLayer dataLayer)
        {
            List<DBUpdateSchemaScriptFile> dbEncryptionScriptsFiles = new List<DBUpdateSchemaScriptFile>();

            try
            {
                FileLogging.Write($@"DBEncrypt Scripts ermitteln");
                FileLogging.Write($@"");

                string DBEncryptScriptsDirectory = string.Empty;

                IConfigurationSettings configurationSettings = AccountInfo.ConfigurationSettings;

                if (DatabaseType == DatabaseType.TPBCL)
                {
                    DBEncryptScriptsDirectory = Path.Combine(configurationSettings.GetBin32Directory(), "AlterScripts", "TPBCL");
                }
                else if (DatabaseType == DatabaseType.XMIG)
                {
                    DBEncryptScriptsDirectory = Path.Combine(configurationSettings.GetBin32Directory(), "AlterScripts", "XMIG");
                }
                else
                {
                    throw new ArgumentException($@"Der Datenbanktyp {DatabaseType} ist ungültig.");
                }

                if (!Directory.Exists(DBEncryptScriptsDirectory))
                {
                    throw new DirectoryNotFoundException($@"Das Skriptverzeichnis '{DBEncryptScriptsDirectory}' für die Strukturanpassung existiert nicht.");
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(DBEncryptScriptsDirectory);

                FileInfo[] fileInfos = directoryInfo.GetFiles("DBEncrypt.CQL", SearchOption.TopDirectoryOnly);
                foreach (FileInfo fileInfo in fileInfos)
                {
                    DBUpdateSchemaScriptFile dbUpdateSchemaScriptFile = new DBUpdateSchemaScriptFile(dataLayer, FileLogging);
                    dbUpdateSchemaScriptFile.ReadScriptFile(fileInfo.FullName);
                    if (!dbUpdateSchemaScriptFile.IsDBEncryptScript)
                        throw new InvalidOperationException($@"Die Scriptdatei '{dbUpdateSchemaScriptFile.FileInfo.Name}' ist ungültig. Es werden keine Scriptdateien unterstüzt die keine EncryptScripte " + " sind.");


                    FileLogging.Write($@"Script :  '{dbUpdateSchemaScriptFile.FileInfo.Name}' IsDBEncryptScript = '{dbUpdateSchemaScriptFile.IsDBEncryptScript}'");
                    dbEncryptionScriptsFiles.Add(dbUpdateSchemaScriptFile);
                }

                FileLogging.Write($@"");
            }
            catch (Exception)
            {
                throw;
            }

            return dbEncryptionScriptsFiles;
        }

        /// <summary>
        /// Returns the recorded status from the XML file, or a default record with status None when
        /// no file exists.
        /// </summary>
        private DBUpdateSchemaStatus GetUpdateSchemaStatus()
        {
            DBUpdateSchemaStatus updateSchemaStatus = new DBUpdateSchemaStatus();

            try
            {
                string updateSchemaStatusFile = GetUpdateSchemaStatusFileName();
                if (File.Exists(updateSchemaStatusFile))
                    updateSchemaStatus = XmlHelper.XmlUnSerialize<DBUpdateSchemaStatus>(updateSchemaStatusFile);
            }
            catch (Exception)
            {
                throw;
            }

            return updateSchemaStatus;
        }

        /// <summary>
        /// Records this machine and user with the status, so other workstations can name who holds
        /// or broke the update.
        /// </summary>
        private void SetUpdateSchemaStatus(UpdateSchemaStatus status)
        {
            try
            {
                DBUpdateSchemaStatus updateSchemaStatus = new DBUpdateSchemaStatus {ClientName = Environment.MachineName, UserName = Environment.UserName, Status = status};
                string updateSchemaStatusFile = GetUpdateSchemaStatusFileName();

                // Clearing to None deletes the file. If no file exists, the else branch writes a
                // file containing None instead.
                if (status == UpdateSchemaStatus.None && File.Exists(updateSchemaStatusFile))
                    File.Delete(updateSchemaStatusFile);
                else
                    XmlHelper.XmlSerialize(updateSchemaStatus, updateSchemaStatusFile);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Releases only the copied connection string; the log and the status file are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            ConnectionString?.Dispose();
        }
    }


    /// <summary>
    /// Record written to and read from DBUpdateSchemaStatus.xml through XmlHelper; the properties
    /// keep public getters and setters for that round trip.
    /// </summary>
    public sealed class DBUpdateSchemaStatus
    {
        #region GetSetProperty

        public string ClientName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Defaults to None, so a fresh record, or one without a stored status, counts as no update
        /// in progress.
        /// </summary>
        public UpdateSchemaStatus Status { get; set; } = UpdateSchemaStatus.None;

        #endregion

    }
}
