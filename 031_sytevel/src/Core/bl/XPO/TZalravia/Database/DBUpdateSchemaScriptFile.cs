/*
 * Represents one SQL script file that is run against the database. It classifies the script by
 * marker words in its text and, for update scripts, reads the source and target data dictionary
 * versions from fixed character positions in the file name. ExecuteScript logs the start, lets the
 * base class run the SQL, and then, for update scripts, confirms that the data layer's dictionary
 * version reached at least the target version. Any failure during the run is logged and rethrown
 * as an InvalidOperationException naming the file.
 */
using System;
using System.IO;
using sytevel.Common.Core;
using sytevel.Common.Extensions;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    public class DBUpdateSchemaScriptFile : DBScriptFile
    {
        #region CONSTRUCTORS

        /// <summary>
        /// The data layer goes to the base class and is also kept as IAdsDataLayer, so
        /// ExecuteScript can read the dictionary version after the script has run. fileLogging may
        /// be null; every log call in this class is then skipped.
        /// </summary>
        public DBUpdateSchemaScriptFile(AdsSimpleDataLayer dataLayer, FileLogging fileLogging)
            : base(dataLayer)
        {
            DataLayer = dataLayer;
            FileLogging = fileLogging;
        }

        #endregion

        #region PROPERTIES

        public IAdsDataLayer DataLayer
        {
            get;
            private set;
        }

        protected FileLogging FileLogging
        {
            get;
            private set;
        }

        /// <summary>
        /// Gibt einen <see cref="System.Boolean"/> zurück, der angibt, ob dies ein Datenbank-Update-Skript ist.
        /// </summary>
        public Boolean IsUpdateScript
        {
            get
            {
                // The marker is matched case-insensitively anywhere in the script text. A null or
                // empty script is never an update script. The three marker checks are independent,
                // so one script can report more than one kind.
                if ((!String.IsNullOrEmpty(SqlScript)) && (SqlScript.Contains("#UpdateScript", StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gibt einen <see cref="System.Boolean"/> zurück, der angibt, ob dies ein Datenbank-DBRights-Skript ist.
        /// </summary>
        public Boolean IsDBRightsScript
        {
            get
            {
                if ((!String.IsNullOrEmpty(SqlScript)) && (SqlScript.Contains("#DBRightsScript", StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gibt einen <see cref="System.Boolean"/> zurück, der angibt, ob dies ein Datenbank-DBEncrypt-Skript ist.
        /// </summary>
        public Boolean IsDBEncryptScript
        {
            get
            {
                if ((!String.IsNullOrEmpty(SqlScript)) && (SqlScript.Contains("#DBEncryptScript", StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gibt die Major-Datenbank-Version zurück (from).
        /// </summary>
        public int FromVersionMajor
        {
            get
            {
                // The version getters re-read and re-parse the file name on every access. A name
                // shorter than the slice, or with non-digits in it, throws from Substring or
                // Convert.ToInt32.
                if (IsUpdateScript == true)
                {
                    // The file name without extension holds the from-major at index 1 and the
                    // from-minor at indexes 2–3. For example, "A105B201" gives 1 and "05" → 5, so
                    // the from-version is 1.5.
                    return Convert.ToInt32(Path.GetFileNameWithoutExtension(FileInfo.Name).Substring(1, 1));
                }

                // Scripts without the update marker report version 0 for all four version parts.
                return 0;
            }
        }

        /// <summary>
        /// Gibt die Minor-Datenbank-Version zurück (from).
        /// </summary>
        public int FromVersionMinor
        {
            get
            {
                if (IsUpdateScript == true)
                {
                    return Convert.ToInt32(Path.GetFileNameWithoutExtension(FileInfo.Name).Substring(2, 2));
                }

                return 0;
            }
        }

        /// <summary>
        /// Gibt die Major-Datenbank-Version zurück (to).
        /// </summary>
        public int ToVersionMajor
        {
            get
            {
                if (IsUpdateScript == true)
                {
                    // The target version uses index 5 for major and indexes 6–7 for minor. With
                    // "A105B201", that is 2 and "01" → 1, so the target is 2.1.
                    return Convert.ToInt32(Path.GetFileNameWithoutExtension(FileInfo.Name).Substring(5, 1));
                }

                return 0;
            }
        }

        /// <summary>
        /// Gibt die Minor-Datenbank-Version zurück (to).
        /// </summary>
        public int ToVersionMinor
        {
            get
            {
                if (IsUpdateScript == true)
                {
                    return Convert.ToInt32(Path.GetFileNameWithoutExtension(FileInfo.Name).Substring(6, 2));
                }

                return 0;
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Führt das Sql-Script aus.
        /// </summary>
        public override void ExecuteScript()
        {
            try
            {
                if (FileLogging != null)
                {
                    FileLogging.Write(String.Format("Script : '{0}' wird ausgeführt.", FileInfo.Name), LoggingSeverity.Debug);
                }

                // Start logging comes first, so a failing script still leaves its name in the log
                // before the catch block writes the exception.
                base.ExecuteScript();

                if (IsUpdateScript == true)
                {
                    // The check is major first, then minor, and only a lower version fails. For a
                    // target of 2.1, a resulting version of 2.0 or 1.9 throws, while 2.1 or 3.0
                    // passes.
                    if ((DataLayer.DDVersionMajor < ToVersionMajor) || (DataLayer.DDVersionMajor == ToVersionMajor && DataLayer.DDVersionMinor < ToVersionMinor))
                    {
                        throw new InvalidOperationException(
                            String.Format(
                            "Die Datenbank hat nach dem ausführen des Scripts '{0}' die Version {1}.{2} erwartet wurde aber die Version {3}.{4}.",
                            FileInfo.Name,
                            ToVersionMajor,
                            ToVersionMinor,
                            DataLayer.DDVersionMajor,
                            DataLayer.DDVersionMinor));
                    }

                    if (FileLogging != null)
                    {
                        // The log line shows the dictionary version read back from the data layer,
                        // not the target version parsed from the file name.
                        FileLogging.Write(String.Format("Script : '{0}' wurde erfolgreich ausgeführt. Neue Dictionary Version : {1}.{2}", FileInfo.Name, DataLayer.DDVersionMajor, DataLayer.DDVersionMinor), LoggingSeverity.Debug);
                    }
                }
                else
                {
                    if (FileLogging != null)
                    {
                        FileLogging.Write(String.Format("Script : '{0}' wurde erfolgreich ausgeführt.", FileInfo.Name), LoggingSeverity.Debug);
                    }
                }
            }
            catch (Exception ex)
            {
                if (FileLogging != null)
                {
                    FileLogging.WriteException(ex);
                }

                // Every exception from the try block is wrapped, including the version-mismatch
                // exception thrown above, so callers always get InvalidOperationException with the
                // real cause as InnerException.
                throw new InvalidOperationException(String.Format("Beim ausführen des Scripts '{0}' ist ein Fehler aufgetreten.", FileInfo.Name), ex);
            } 
        }

        #endregion
    }
}
