/*
 * Keeps per-client report printing settings, loaded once from an XML file and saved back to it,
 * with the file named after the client machine name from the remote desktop helper.
 * InitClientSettings must run before Default is read. It builds the settings directory under the
 * given data directory, creating it if absent. It then either deserializes the existing file or
 * starts a fresh object with only ClientName set. GetReportClientSettings finds a report entry by
 * file name, ignoring case, and SaveReportClientSettings replaces or appends that entry and
 * rewrites the whole file.
 */
using sytevel.Common.Core;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Core.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace sytevel.Core.bl.Reporting.Model
{
    /// <summary>
    /// Client-spezifische Einstellungen für Reports
    /// </summary>
    public class ClientSettings
    {
        #region Fields
        /// <summary>
        /// Shared instance returned by Default; it stays null until InitClientSettings assigns it.
        /// </summary>
        private static ClientSettings clientSettings;
        /// <summary>
        /// Set by InitClientSettings and read by Save through GetClientSettingsDataDirectory, so
        /// initialization must come before any save.
        /// </summary>
        private static String clientSettingsDataDirectory;
        #endregion /Fields

        #region Properties
        public static ClientSettings Default
        {
            get
            {
                // Without a prior InitClientSettings call this throws rather than creating an
                // instance, because the directory needed to load or save is only known there.
                if (clientSettings == null)
                {
                    throw new InvalidOperationException(String.Format("Die Client-Einstellungen wurde nicht initialisiert."));
                }

                return clientSettings;
            }
        }
        #endregion /Properties

        #region Constructors
        public ClientSettings()
        {
            // Starts with an empty list so lookups and adds work on a freshly created instance.
            this.Reports = new List<ReportClientSettings>();
        }
        #endregion /Constructors


        /// <summary>
        /// initialisiert die <code>ClientSettings</code> und liest die Client-Einstellungen aus der ClientName.xml
        /// </summary>
        /// <param name="dataDirectory">Datenverzeichnis</param>
        public static void InitClientSettings(String dataDirectory)
        {
            try
            {
                // Null or empty input is rejected before any file system access.
                if (String.IsNullOrEmpty(dataDirectory))
                {
                    throw new ArgumentException(String.Format("Der Wert für das Datenverzeichnis '{0}' ist ungültig.", dataDirectory));
                }

                if (!Directory.Exists(dataDirectory))
                {
                    throw new DirectoryNotFoundException(String.Format("Das Datenverzeichnis '{0}' existiert nicht.", dataDirectory));
                }
                // For example, a data directory "Data" yields
                // "Data\Benutzerdaten\Einstellungen\Drucker".
                clientSettingsDataDirectory = Path.Combine(dataDirectory, "Benutzerdaten", "Einstellungen", "Drucker");
                if (!Directory.Exists(clientSettingsDataDirectory))
                {
                    Directory.CreateDirectory(clientSettingsDataDirectory);
                }
                // The file name is derived from the client machine name, so each machine name maps
                // to its own XML file in this directory.
                String clientName = RemoteDesktopServicesHelper.GetClientMachineName();
                String clientSettingsFileName = Path.Combine(clientSettingsDataDirectory, clientName + ".xml");
                if (File.Exists(clientSettingsFileName))
                {
                    clientSettings = XmlHelper.XmlUnSerialize<ClientSettings>(clientSettingsFileName);
                }
                else
                {
                    // When no file exists, this starts with an empty report list, and nothing is
                    // written to disk until Save is called.
                    clientSettings = new ClientSettings() { ClientName = clientName };
                }
                Logging.Write($"clientsettings loaded from '{clientSettingsFileName}'", LoggingSeverity.Verbose);
            }
            catch (Exception ex)
            {
                // Rethrows with the original stack trace, so callers see the exception unchanged.
                throw;
            }

        }


        /// <summary>
        /// Liest das Benutzerdatenverzeichnis
        /// </summary>
        private static String GetClientSettingsDataDirectory()
        {
            return ClientSettings.clientSettingsDataDirectory;
        }


        /// <summary>
        /// Der ClientName ist der lokale Name des aktuellen Clients
        /// </summary>
        public String ClientName { get; set; }

        /// <summary>
        /// Der an den Server zu übergebende standard-Drucker
        /// </summary>
        public String DefaultPrinter { get; set; }

        public String ComparePrinter { get; set; }

        /// <summary>
        /// die Liste der Report-Client-Einstellungen
        /// </summary>
        public List<ReportClientSettings> Reports { get; set; }

        /// <summary>
        /// Speichert die Client-Einstellungen mit dem <code>ClientName</code> als Dateinamen
        /// </summary>
        public void Save()
        {
            String dataDirectory = GetClientSettingsDataDirectory();
            // The machine name is looked up again rather than taken from ClientName, so the file
            // always matches the current client even if a loaded file held another name.
            String clientName = RemoteDesktopServicesHelper.GetClientMachineName();
            String fileName = Path.Combine(dataDirectory, clientName + ".xml");
            // Writes the current state as a whole, including every report entry, over any existing
            // file.
            XmlHelper.XmlSerialize(this, fileName);

            Logging.Write($"clientsettings saved to '{fileName}'", LoggingSeverity.Verbose);
        }

        /// <summary>
        /// Liest die ReportClientSettings für ein gegebenen Report-Dateinamen
        /// </summary>
        /// <returns>gibt ReportsVon<code>Reports</code>zurück</returns>
        public ReportClientSettings GetReportClientSettings(String reportFileName, String caption)
        {
            ReportClientSettings reportClientSettings = null;
            try
            {
                // Matches file names case-insensitively; if several entries match, the first one
                // wins.
                reportClientSettings = this.Reports.Where(report => String.Equals(report.FileName, reportFileName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (reportClientSettings == null)
                {
                    // A new entry defaults to "Standarddrucker" and one copy. It is not added to
                    // Reports here, so it only persists once passed to SaveReportClientSettings.
                    reportClientSettings = new ReportClientSettings()
                    {
                        FileName = reportFileName
                        , Caption = caption
                        , Printer = "Standarddrucker"
                        , Copies = 1
                    };
                }

                // A caption that differs from the stored one (ignoring case) replaces it. On an
                // existing entry this changes the list in memory without saving.
                if (String.IsNullOrEmpty(reportClientSettings.Caption) || !String.Equals(reportClientSettings.Caption, caption, StringComparison.OrdinalIgnoreCase))
                {
                    reportClientSettings.Caption = caption;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return reportClientSettings;
        }

        /// <summary>
        /// Speichert eine <code>ReportClientSettings</code> innerhalb <code>Reports</code>
        /// </summary>
        public void SaveReportClientSettings(ReportClientSettings reportClientSettings)
        {
            try
            {
                // Uses the same case-insensitive file name rule as GetReportClientSettings, so an
                // entry obtained there and saved here replaces its original.
                ReportClientSettings currentReportClientSettings = this.Reports.Where(report => String.Equals(report.FileName, reportClientSettings.FileName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (currentReportClientSettings != null)
                {
                    Int32 index = this.Reports.IndexOf(currentReportClientSettings);
                    // Replacing at the found index keeps the list order stable across saves.
                    this.Reports[index] = reportClientSettings;

                    Logging.Write($"report '{reportClientSettings.FileName}' updated reportsettings");
                }
                else
                {
                    this.Reports.Add(reportClientSettings);

                    Logging.Write($"report '{reportClientSettings.FileName}' added reportsettings");
                }

                // Every call rewrites the full settings file, so a single report change persists
                // all other in-memory changes too.
                this.Save();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
