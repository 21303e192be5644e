/*
 * Sends log messages to one shared NLog logger, choosing the NLog level from a LoggingSeverity
 * value. Every Logging overload ends in Write(message, severity), which does the level mapping. A
 * FileLogging instance holds a file path: it appends a timestamped line to that file, then passes
 * the same message on to the static Logging class. GetLogFileName picks the next numbered log file
 * name in a directory, based on the files that already carry the given prefix.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using NLog;

using sytevel.Common.Extensions;

namespace sytevel.Common.Core
{
    #region Logging

    public static class Logging
    {
        #region local Member

        /// <summary>
        /// The one logger behind every Logging overload, and through them behind FileLogging as
        /// well.
        /// </summary>
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public static LoggingSeverity LogFileOutputLevel { get; set; }

        public static bool CommandPrompt { get; set; }

        public static EventLog EventLog { get; set; }

        #endregion

        #region Constructor

        static Logging()
        {
            // Runs once before first use of the class, so the level starts at None until a caller
            // sets it.
            Logging.LogFileOutputLevel = LoggingSeverity.None;
        }

        #endregion

        #region Methods

        public static void Write(string message)
        {
            Logging.Write(message, LoggingSeverity.Information);
        }

        /// <summary>
        /// Severities map onto NLog levels: Info, Success, Detail and Always log as Info, Data as
        /// Debug, and XtraDebug, UltraDebug, Trace and Verbose as Trace. Any other value, including
        /// None, writes nothing, because the switch has no default.
        /// </summary>
        public static void Write(string message, LoggingSeverity severity)
        {
            switch (severity)
            {
                case LoggingSeverity.Information:
                case LoggingSeverity.Info:
                case LoggingSeverity.Success:
                    Logging.logger.Info(message);
                    break;

                case LoggingSeverity.Warning:
                    Logging.logger.Warn(message);
                    break;

                case LoggingSeverity.Fatal:
                    Logging.logger.Fatal(message);
                    break;

                case LoggingSeverity.Data:
                case LoggingSeverity.Debug:
                    Logging.logger.Debug(message);
                    break;

                case LoggingSeverity.XtraDebug:
                    Logging.logger.Trace(message);
                    break;

                case LoggingSeverity.Error:
                    Logging.logger.Error(message);
                    break;

                case LoggingSeverity.Detail:
                    Logging.logger.Info(message);
                    break;

                case LoggingSeverity.UltraDebug:
                case LoggingSeverity.Trace:
                case LoggingSeverity.Verbose:
                    Logging.logger.Trace(message);
                    break;
                case LoggingSeverity.Always:
                    Logging.logger.Info(message);
                    break;
            }
        }

        /// <summary>
        /// Formats the message with the arguments, then writes it like Write(message, severity).
        /// </summary>
        public static void Write(string format, LoggingSeverity severity, params object[] args)
        {
            // string.Format throws if the format names more placeholders than args holds; for
            // example "{0} of {1}" with 3 and 5 becomes "3 of 5".
            Logging.Write(string.Format(format, args), severity);
        }

        public static void Write(string user, string message, LoggingSeverity severity)
        {
            // Joins user and message with one space: "admin" and "logged in" become "admin logged
            // in".
            Logging.Write(string.Format("{0} {1}", user, message), severity);
        }

        public static void Write(string user, string message)
        {
            Logging.Write(user, message, LoggingSeverity.Information);
        }

        public static void WriteException(Exception e)
        {
            // Always logged at Error, whatever severity the caller would otherwise use.
            Logging.Write(string.Format("Exception caught: {0} ", e.ToDetailedString()), LoggingSeverity.Error);
        }

        #endregion
    }

    /// <summary>
    /// Holds only a path; each write opens and closes the file again, so no handle stays open
    /// between calls.
    /// </summary>
    public class FileLogging
    {
        public FileLogging(string LogFileName)
        {
            this.LogFileName = LogFileName;
        }

        public string LogFileName { get; set; }


        public void Write(string message)
        {
            this.Write(message, LoggingSeverity.Information);
        }

        public void Write(string message, LoggingSeverity severity)
        {   
            // Logdatei öffnen
            using (FileStream stream2 = new FileStream(LogFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // OpenOrCreate places the position at offset 0, so without this seek each new line
                // would overwrite the start of an existing file instead of being appended.
                stream2.Seek(0L, SeekOrigin.End);

                // Streamwriter erzeugen
                using (StreamWriter writer2 = new StreamWriter(stream2))
                {
                    writer2.AutoFlush = true;
                    // The timestamp is the local time, with the date parts separated by dots and
                    // the time in 24-hour form, followed by one space and the message.
                    writer2.WriteLine("{0:yyyy.MM.dd HH:mm:ss} {1}", DateTime.Now, message);

                    writer2.Close();
                }
                
                // Stream zum Logfiles schließen
                stream2.Close();
            }

            // Runs only after the file write succeeds; if opening or writing the file throws, the
            // message never reaches NLog.
            Logging.Write(message, severity);
        }

        public void WriteException(Exception e)
        {   
            // Uses the same prefix as Logging.WriteException, so the file line and the NLog entry
            // read alike.
            String message = String.Format("Exception caught: {0} ", e.ToDetailedString());

            // Logdatei öffnen
            using (FileStream stream2 = new FileStream(LogFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                stream2.Seek(0L, SeekOrigin.End);

                // Streamwriter erzeugen
                using (StreamWriter writer2 = new StreamWriter(stream2))
                {
                    writer2.AutoFlush = true;
                    writer2.WriteLine("{0:yyyy.MM.dd HH:mm:ss} {1}", DateTime.Now, message);

                    writer2.Close();
                }
                
                // Stream zum Logfiles schließen
                stream2.Close();
            }
            Logging.WriteException(e);
        }

        /// <summary>
        ///     Für einen normale Logging wie den gerade Angefragten wird schon ermitteln, welcher die nächste Logdateiname ist.
        /// </summary>
        /// <param name="logDirectory">
        ///    Das Verzeichnis, in dem gemäß dem in Komforteinstellungen definierten Dateinamen die LOG - Datei abgelegt wird.
        /// </param>
        /// <param name="logFileNamePrefix">
        ///     Der Name der LOG Datei - exlusiv der Erweiterung '.LOG'.
        /// </param>
        /// <returns>
        ///    Den Dateinamen der LOG - Datei.
        /// </returns>
        public static String GetLogFileName(string logDirectory, String logFileNamePrefix)
        {
            string logFileName = string.Empty;

            try
            {
                // Checks the directory text, then that the directory exists, then the prefix; the
                // first failing check throws and no name is built.
                if (string.IsNullOrEmpty(logDirectory))
                {
                    throw new ArgumentException(string.Format("Die Angabe eines Logverzeichnis ist erforderlich."));
                }

                if (!Directory.Exists(logDirectory))
                {
                    throw new DirectoryNotFoundException(string.Format("Das Logverzeichnis '{0}' ist ungültig.", logDirectory));
                }

                if (string.IsNullOrEmpty(logFileNamePrefix))
                {
                    throw  new ArgumentNullException("logFileNamePrefix");
                }

                // Names are meant to total eight characters before ".LOG", so a prefix of at most
                // five leaves at least three digits.
                if (logFileNamePrefix.Length > 5)
                {
                    throw  new ArgumentException(string.Format("Das Prefix '{0}' für die Logdatei '{1}' darf nicht mehr als 5 Zeichen haben.", logFileNamePrefix, logFileName));
                }

                // Example: prefix "APP" has length 3, so 8 - 3 gives 5 digits.
                int numberOfDigits = 8 - logFileNamePrefix.Length;

                // Used only when no matching file exists: the digit count itself is padded to that
                // width, so with "APP" the first name is "APP00005.LOG".
                string formatString = numberOfDigits.ToString(string.Format("D{0}", numberOfDigits));

                // Im angegebenen Verzeichnis Log Dateien suchen.
                var logFiles = Directory.GetFiles(logDirectory, string.Format("{0}*.LOG", logFileNamePrefix), SearchOption.TopDirectoryOnly).ToList();

                // Files in subdirectories are not searched, so only this directory's files with
                // the prefix count.
                if (logFiles.Count > 0)
                {
                    // Because the digits are zero-padded to a fixed width, the greatest string is
                    // also the highest number.
                    logFileName = logFiles.Max();

                    // Example: "APP00041.LOG" yields "00041", which parses to 41 and becomes
                    // "00042". At "APP99999" the next value is 100000, which is six digits wide. A
                    // name too short for the substring, or holding non-digits there, makes this
                    // line throw.
                    formatString = (int.Parse(Path.GetFileNameWithoutExtension(logFileName).Substring(logFileNamePrefix.Length, numberOfDigits)) + 1).ToString(string.Format("D{0}", numberOfDigits));


                    logFileName = string.Format("{0}{1}.LOG", logFileNamePrefix, formatString);
                }
                else
                {
                    logFileName = string.Format("{0}{1}.LOG", logFileNamePrefix, formatString);
                }

                // The result is a full path in logDirectory; the file itself is not created here.
                logFileName = Path.Combine(logDirectory, logFileName);
            }
            catch (Exception)
            {
                // Rethrows the caught exception unchanged, so callers see the original exception
                // type and stack.
                throw;
            }


            return logFileName;
        }
    }

    #endregion
}
