/*
 * Drives an external TPMLA executable and manages the MLA working folders and files it reads and
 * writes. The executable paths, the cost-bearer table file, the EDIFACT input folder and the MLA
 * data folder live in static fields. The static constructor loads them from settings, and Init can
 * later replace most of them. TPMLA, TPMLA13 and the private KTRIMPORT runner each start the
 * executable with a fresh temporary status file and wait for it to exit. Status content longer
 * than one character becomes an exception built by MLAError. CheckKtr302 validates a localizer
 * key, verifies the cost-bearer table and runs a KTRIMPORT when verification fails, while the
 * other helpers number, locate and delete files under an MLACOPY subfolder.
 */
#region Using-Directives
using IniParser;
using IniParser.Parser;
using sytevel.Common.Core;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.KTR302;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Service.Core;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using CloudService = sytevel.Service.Core.CloudService;

#endregion

namespace sytevel.Core.bl.EDI.TPMLA
{
    public static class TPMLAInterface
    {
        #region Properties
        /// <summary>
        /// Every method reads these shared paths. The static constructor fills them from settings,
        /// and Init overwrites all of them except TPMLA13Executable, which keeps its settings
        /// value.
        /// </summary>
        private static string TPMLADataFile;
        private static string TPMLAKtrEdifactDirectory;
        private static string TPMLAExecutable;
        private static string TPMLA13Executable;
        private static string MLADataDirectory;
        #endregion

        #region Constructor, Init
        /// <summary>
        /// The runtime runs this once before the class is first used, so any Init call always comes
        /// afterwards and wins.
        /// </summary>
        static TPMLAInterface()
        {
            Config.Service.Edifact.TPMLA.Settings settings = new Config.Service.Edifact.TPMLA.Settings();
            TPMLADataFile = settings.TPMLADataFile;
            TPMLAExecutable = settings.TPMLAExecutable;
            TPMLAKtrEdifactDirectory = settings.TPMLAKtrEdifactDirectory;
            MLADataDirectory = settings.MLADataDirectory;
            TPMLA13Executable = settings.TPMLA13Executable;
        }

        /// <summary>
        /// Replaces four of the five paths for every later call. TPMLA13 keeps using the executable
        /// from settings.
        /// </summary>
        public static void Init(string executable, string datafile, string ktredifactDirectory, string mlaDataDirectory)
        {
            TPMLAExecutable = executable;
            TPMLADataFile = datafile;
            TPMLAKtrEdifactDirectory = ktredifactDirectory;
            MLADataDirectory = mlaDataDirectory;
        }
        #endregion

        #region MLA file Functions
        /// <summary>
        /// Deletes the given file, then its namesake in workingDirectory\MLACOPY if that copy holds
        /// at most one character. A null or empty mlaFile does nothing. If the MLACOPY namesake is
        /// missing, File.ReadAllText throws and the exception is rethrown.
        /// </summary>
        public static bool MLAFileClear(string workingDirectory, string mlaFile)
        {
            bool mlaFileresult = false;
            try
            {
                if (!string.IsNullOrEmpty(mlaFile))
                {
                    File.Delete(mlaFile);
                    string mlacopyfile = Path.Combine(workingDirectory, @"MLACOPY", Path.GetFileName(mlaFile));
                    // MLAFileName reserves names by writing empty placeholders into MLACOPY, so an
                    // empty or one-character copy counts as an unused reservation and is removed.
                    // Longer content is kept.
                    if (File.ReadAllText(mlacopyfile).Length <= 1)
                        File.Delete(mlacopyfile);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The flag is never set, so the method returns false; failures surface only as
            // exceptions.
            return mlaFileresult;
        }

        /// <summary>
        /// Reserves the next sequential MLA name and returns it as a path inside tempDirectory. The
        /// reservation is an empty file in workingDirectory\MLACOPY, which the next call counts
        /// when it picks the highest number.
        /// </summary>
        public static string MLAFileName(string workingDirectory, string tempDirectory)
        {
            string filename = string.Empty;
            try
            {
                string[] files;
                string template = ".MLA";
                // An empty working folder falls back to MLADataDirectory, and an empty temp folder
                // falls back to the system temp path.
                if (string.IsNullOrEmpty(workingDirectory))
                    workingDirectory = MLADataDirectory;
                if (string.IsNullOrEmpty(tempDirectory))
                    tempDirectory = Path.GetTempPath();
                // Only identical strings match here; in that case nothing is reserved and an empty
                // string is returned.
                if (workingDirectory == tempDirectory)
                    return string.Empty;
                workingDirectory = Path.Combine(workingDirectory, @"MLACOPY");
                // The pattern matches names that start with "0" and have a three-character
                // extension beginning with "ML". The MLACOPY folder must already exist
                // (PrepareMLADirectory creates it), or GetFiles throws.
                files = Directory.GetFiles(workingDirectory, @"0*.ML?");
                if (files.Length >= 1)
                {
                    // Max compares full paths as strings, and the zero-padded names make string
                    // order equal number order. For example, "00000009.MLA" sorts below
                    // "00000010.MLA", so 10 is picked.
                    filename = files.Max();
                    // Takes the first eight characters of the file name as the counter, so names
                    // must start with eight digits. Example: highest file "00000041.MLA" gives 41
                    // + 1 = 42, formatted "00000042.MLA". A name with fewer than eight characters,
                    // or a non-digit among them, throws.
                    filename = (int.Parse(Path.GetFileName(filename).Substring(0, 8)) + 1).ToString(@"D8") + template;
                }
                else
                    filename = "00000000" + template;
                // Writing the empty placeholder reserves the number, so a second call in a row
                // yields the next number instead of the same one.
                File.WriteAllText(Path.Combine(workingDirectory, filename), "");
                // The caller gets the temp-folder path, not the MLACOPY placeholder path.
                filename = Path.Combine(tempDirectory, filename);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return filename;
        }

        /// <summary>
        /// Scans a TPMLA status file and returns an exception for the last line containing
        /// "&gt;&gt;", or null when no such line exists. Every line is also logged.
        /// </summary>
        public static Exception MLAError(string fileName)
        {
            Exception ex = null;
            StreamReader streamReader = null;
            try
            {
                // The status file is read with code page 437 rather than the default encoding.
                streamReader = new StreamReader(fileName, Encoding.GetEncoding(437));
                Logging.Write(string.Format("reading status file: '{0}'", fileName));
                string line = null;
                while ((line = streamReader.ReadLine()) != null)
                {
                    Logging.Write(string.Format("> {0}", line));
                    if (line.Contains(">>"))
                    {
                        int errorcode;
                        // This assumes the line starts with ">>". For example, ">>4711:12<< Text"
                        // gives case "4711", code 12 and message "Text", because three characters
                        // after "<<" are skipped. A matching line without ":" or "<<" throws
                        // ArgumentOutOfRangeException.
                        string retCASEID = line.Substring(2, line.IndexOf(":") - 2);
                        // A non-numeric code leaves errorcode at 0 instead of failing.
                        int.TryParse(line.Substring(line.IndexOf(":") + 1, line.IndexOf("<<") - line.IndexOf(":") - 1), out errorcode);
                        string retErrorString = line.Substring(line.IndexOf("<<") + 3);
                        // Each match replaces the previous exception, so only the last error line
                        // is reported.
                        ex = new Exception(string.Format("{0} ({1}) für Fall {2}", retErrorString, errorcode, retCASEID));
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // The finally block closes the reader even when parsing a line throws.
                if (streamReader != null)
                    streamReader.Close();
            }
            return ex;
        }
        #endregion

        #region MLA Directory Functions
        /// <summary>
        /// Ensures the folder and its TP5Daten, TP5Versand and MLACOPY subfolders exist. Existing
        /// folders are left as they are.
        /// </summary>
        public static void PrepareMLADirectory(string directory, bool deleteExistingFiles)
        {
            try
            {
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                if (!Directory.Exists(Path.Combine(directory, "TP5Daten")))
                    Directory.CreateDirectory(Path.Combine(directory, "TP5Daten"));

                if (!Directory.Exists(Path.Combine(directory, "TP5Versand")))
                    Directory.CreateDirectory(Path.Combine(directory, "TP5Versand"));

                if (!Directory.Exists(Path.Combine(directory, "MLACOPY")))
                    Directory.CreateDirectory(Path.Combine(directory, "MLACOPY"));

                var dir = new DirectoryInfo(directory);
                // The purge runs after the subfolders are created. It deletes every file in the
                // whole tree but keeps all folders, so the layout survives.
                if (deleteExistingFiles)
                    dir.GetFiles("*", SearchOption.AllDirectories).ToList().ForEach(file => { file.Delete(); });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the folder with all its contents; a missing folder is a no-op.
        /// </summary>
        public static void ClearMLADirectory(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds the EDIFACT file that a generated interface file points to. Both files must sit in
        /// directory\MLACOPY.
        /// </summary>
        public static FileInfo FindEdifactFile(string directory, FileInfo interfaceFile)
        {
            FileInfo edifactFile = null;
            try
            {
                if (!Directory.Exists(Path.Combine(directory, "MLACOPY")))
                    throw new Exception(string.Format("Das Verzeichnis '{0}' existiert nicht.", directory, Path.Combine(directory, "MLACOPY")));
                var dir = new DirectoryInfo(Path.Combine(directory, "MLACOPY"));
                string interfaceFileName = Path.Combine(dir.FullName, Path.GetFileName(interfaceFile.FullName));
                if (!File.Exists(interfaceFileName))
                    throw new Exception(string.Format("Die generierte InterfaceDatei '{0}' existiert nicht.", interfaceFileName));
                // The interface file is read as INI with unparseable lines skipped. The target
                // name comes from key Dakotareferenz in section ROOT.
                var parser = new FileIniDataParser();
                parser.Parser.Configuration.SkipInvalidLines = true;
                string fileName = parser.ReadFile(interfaceFileName, Encoding.Default).GetValue("ROOT", "Dakotareferenz", "");
                // Strips one trailing dot, so "ABC." becomes "ABC". An empty or missing key makes
                // Substring(-1, 1) throw, which is logged and rethrown below.
                if (fileName.Substring(fileName.Length - 1, 1) == ".")
                    fileName = fileName.Substring(0, fileName.Length - 1);
                if (!File.Exists(Path.Combine(dir.FullName, fileName)))
                    throw new Exception(string.Format("Die generierte InterfaceDatei '{0}' existiert nicht.", Path.Combine(dir.FullName, fileName)));
                edifactFile = new FileInfo(Path.Combine(dir.FullName, fileName));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw ex;
            }
            return edifactFile;
        }

        /// <summary>
        /// Requires the file to exist, then deletes it and a companion named with ".AUF" appended.
        /// A missing companion is ignored by File.Delete.
        /// </summary>
        public static void ClearEdifactFile(FileInfo edifactFile)
        {
            try
            {
                if (!File.Exists(edifactFile.FullName))
                    throw new Exception(string.Format("Die Datei '{0}' existiert nicht.", edifactFile.FullName));
                File.Delete(edifactFile.FullName);
                File.Delete(edifactFile.FullName + ".AUF");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region TPMLA Functions
        /// <summary>
        /// Runs the executable with KTRIMPORT, a status file and the given control file as its
        /// three arguments. It returns true only when the status file stays at most one character
        /// long.
        /// </summary>
        private static bool TPMLA_KTRImport(string inputFile)
        {
            string statusFile = string.Empty;
            Process process = null;
            try
            {
                // GetTempFileName creates an empty file, so the status check still works if the
                // executable writes nothing.
                statusFile = Path.GetTempFileName();
                process = new Process();
                process.StartInfo.FileName = string.Format(@"{0}", TPMLAExecutable);
                process.StartInfo.Arguments = string.Format("{0} \"{1}\" \"{2}\"", "KTRIMPORT", statusFile, inputFile);
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.RedirectStandardOutput = false;
                Logging.Write(string.Format("starting TPMLA: '{0} {1}'", process.StartInfo.FileName, process.StartInfo.Arguments));
                process.Start();
                Logging.Write("waiting for TPMLA to exit ...");
                process.WaitForExit();
                // The exit code is only logged; success is judged solely by the status file's
                // length.
                Logging.Write(string.Format("TPMLA ended, errorlevel: '{0}'", process.ExitCode));
                if (File.ReadAllText(statusFile).Length > 1)
                    throw MLAError(statusFile);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The temporary status file is removed on success and on failure alike.
                if (File.Exists(statusFile))
                    File.Delete(statusFile);
            }
            return true;
        }

        /// <summary>
        /// Runs the executable with five quoted arguments in this order: function name, status
        /// file, destination, table file and MLA data folder. It returns true on success and throws
        /// on a reported error.
        /// </summary>
        public static bool TPMLA(Core.bl.EDI.TPMLA.Enumerations.TPMLAFunction function, string destinationFile, string ktr302Datasource = "", string mlaDataDirectory = "")
        {
            var retValue = false;
            string statusFile = string.Empty;
            try
            {
                // Empty optional arguments fall back to MLADataDirectory and TPMLADataFile.
                if (string.IsNullOrEmpty(mlaDataDirectory))
                    mlaDataDirectory = MLADataDirectory;
                if (string.IsNullOrEmpty(ktr302Datasource))
                    ktr302Datasource = TPMLADataFile;
                statusFile = Path.GetTempFileName();
                // string.Format writes the enum as its member name, so the executable receives the
                // function's name rather than its number.
                var arguments = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\"", function, statusFile, destinationFile, ktr302Datasource, mlaDataDirectory);
                Process process = null;
                process = new Process();
                process.StartInfo.FileName = string.Format(@"{0}", TPMLAExecutable);
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.RedirectStandardOutput = false;
                Logging.Write(string.Format("starting TPMLA: '{0} {1}'", process.StartInfo.FileName, process.StartInfo.Arguments));
                process.Start();
                Logging.Write("waiting for TPMLA to exit ...");
                process.WaitForExit();
                Logging.Write(string.Format("TPMLA ended, errorlevel: '{0}'", process.ExitCode));
                if (File.ReadAllText(statusFile).Length > 1)
                    throw MLAError(statusFile);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (File.Exists(statusFile))
                    File.Delete(statusFile);
            }
            // Returns true on success; failure is signalled by an exception.
            retValue = true;
            return retValue;
        }

        /// <summary>
        /// Uses the same argument order and status-file rule as TPMLA, but starts
        /// TPMLA13Executable, which Init never changes.
        /// </summary>
        public static bool TPMLA13(Core.bl.EDI.TPMLA.Enumerations.TPMLAFunction function, string destinationFile, string ktr302Datasource = "", string mlaDataDirectory = "")
        {
            var retValue = false;
            string statusFile = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(mlaDataDirectory))
                    mlaDataDirectory = MLADataDirectory;
                if (string.IsNullOrEmpty(ktr302Datasource))
                    ktr302Datasource = TPMLADataFile;
                statusFile = Path.GetTempFileName();
                var arguments = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\"", function, statusFile, destinationFile, ktr302Datasource, mlaDataDirectory);
                Process process = null;
                process = new Process();
                process.StartInfo.FileName = string.Format(@"{0}", TPMLA13Executable);
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.RedirectStandardOutput = false;
                Logging.Write(string.Format("starting TPMLA: '{0} {1}'", process.StartInfo.FileName, process.StartInfo.Arguments));
                process.Start();
                Logging.Write("waiting for TPMLA to exit ...");
                process.WaitForExit();
                Logging.Write(string.Format("TPMLA ended, errorlevel: '{0}'", process.ExitCode));
                if (File.ReadAllText(statusFile).Length > 1)
                    throw MLAError(statusFile);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (File.Exists(statusFile))
                    File.Delete(statusFile);
            }
            retValue = true;
            return retValue;
        }

        /// <summary>
        /// Checks against the configured TPMLADataFile.
        /// </summary>
        public static bool CheckKtr302(string localizer, out bool imported)
        {
            return CheckKtr302(localizer, TPMLADataFile, out imported);
        }

        /// <summary>
        /// The localizer is split into fixed fields: characters 0–1 are the Bundesland, 2–5 the
        /// KV-Bezirk and 6–7 the Abrechnungscode. For example, "02123400" gives "02", "1234" and
        /// "00". A key shorter than eight characters throws here, before the try block, so that
        /// error is not logged.
        /// </summary>
        public static bool CheckKtr302(string localizer, string outputFile, out bool imported)
        {
            var bl = localizer.Substring(0, 2);
            var kvbz = localizer.Substring(2, 4);
            var code = localizer.Substring(6, 2);
            bool isValid = false;
            imported = false;
            try
            {
                // Non-digit parts make Convert.ToInt32 throw FormatException, which is logged and
                // rethrown.
                var eBl = (Bundesland)Convert.ToInt32(bl);
                var eKVBz = (KV_Bezirk)Convert.ToInt32(kvbz);
                var eAbrechnungscode = (Abrechnungscode)Convert.ToInt32(code);
                // Numbers with no matching member are refused (an undefined number converts back to
                // its own digits); converting back to the enum's string value and comparing rejects
                // padding or a different digit count, e.g. "1 " instead of "01".
                if (!Enum.IsDefined(typeof(Bundesland), eBl) || ((Bundesland)Convert.ToInt32(bl)).GetEnumValue() != bl.Trim())
                    throw new ArgumentException(string.Format("Der Wert entspricht keinem gültigen Bundesland"), bl);
                if (!Enum.IsDefined(typeof(KV_Bezirk), eKVBz) || ((KV_Bezirk)Convert.ToInt32(kvbz)).GetEnumValue() != kvbz.Trim())
                    throw new ArgumentException(string.Format("Der Wert entspricht keinem gültigen KV-Bezirk"), kvbz);
                if (!Enum.IsDefined(typeof(Abrechnungscode), eAbrechnungscode) || ((Abrechnungscode)Convert.ToInt32(code)).GetEnumValue() != code.Trim())
                    throw new ArgumentException(string.Format("Der Wert entspricht keinem gültigen Abrechnungscode"), code);
                // The controller opens the folder containing outputFile as a local ADS data
                // source.
                IKtr302Controller context = new Ktr302Controller(Path.GetDirectoryName(outputFile), AdsServerType.LOCAL);
                bool checkFile = true;
                // In Testing and Production a missing table file skips verification, which leaves
                // isValid false and forces an import. Other environments always verify first.
                if ((CloudService.CurrentEnvironment.EnvironmentType == Common.Core.CloudService.Enumerations.EnvironmentType.Testing) ||
                    (CloudService.CurrentEnvironment.EnvironmentType == Common.Core.CloudService.Enumerations.EnvironmentType.Production))
                {
                    if (!File.Exists(outputFile))
                        checkFile = false;
                }
                if (checkFile)
                {
                    isValid = context.VerifyKTR302(eBl, eAbrechnungscode, eKVBz);
                    Logging.Write(string.Format("verified KTR302 File: '{0}', Bundesland: '{1}', Abrechnungscode: '{2}', KVBezirk: '{3}', isValid: '{4}'", outputFile, ((Bundesland)Convert.ToInt32(bl)).GetEnumValue(), ((Abrechnungscode)Convert.ToInt32(code)).GetEnumValue(), ((KV_Bezirk)Convert.ToInt32(kvbz)).GetEnumValue(), isValid));
                }
                // The control file is written in INI form. Its [IMPORT] section sets the input as
                // every "*.ke?" file in the EDIFACT folder, the localizer key and the table file
                // to fill.
                if (!isValid)
                {
                    // call TPMLA KTRIMPORT
                    string controlFileName = Path.GetTempFileName();
                    var controlFile = new StreamWriter(controlFileName);
                    controlFile.WriteLine(@"[IMPORT]");
                    controlFile.WriteLine(@"Eingabedatei=" + string.Format(@"{0}\*.ke?", TPMLAKtrEdifactDirectory));
                    controlFile.WriteLine(@"Lokalisierungsschluessel=" + localizer);
                    controlFile.WriteLine(@"Kostentraegertabelle=" + outputFile);
                    controlFile.Close();
                    Logging.Write(string.Format("call KTRIMPORT, controlfile: {0}", controlFileName));
                    // A failed import throws before imported is set, so the second verification
                    // only runs after a successful import.
                    TPMLA_KTRImport(controlFileName);
                    imported = true;
                }
                // After an import the table is verified again, and that result is returned. The
                // imported flag tells the caller an import ran even when the table is still
                // invalid.
                if (imported)
                {
                    if (context != null)
                        isValid = context.VerifyKTR302(eBl, eAbrechnungscode, eKVBz);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw ex;
            }
            return isValid;
        }

        /// <summary>
        /// Deletes the configured table file so the next CheckKtr302 has to import it again. A
        /// missing file is only logged as a warning, and the method returns true either way.
        /// </summary>
        public static bool KillKtr302()
        {
            try
            {
                if (File.Exists(TPMLADataFile))
                {
                    File.Delete(TPMLADataFile);
                    Logging.Write(string.Format("the file '{0}' has been deleted", TPMLADataFile), LoggingSeverity.Debug);
                }
                else
                    Logging.Write(string.Format("the file '{0}' does not exist", TPMLADataFile), LoggingSeverity.Warning);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }
        #endregion
    }
}
