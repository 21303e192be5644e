namespace sytevel.Common.Core.CloudService.Interfaces
{
    /// <summary>
    /// Bietet sehr einfachen Zugriff auf die Inhalte einer Ini-Datei.
    /// </summary>
    public interface IConfigurationSettings
    {
        /// <summary>
        /// Product name read from the configuration; Constants.DEFAULT_PRODUCT_NAME covers a
        /// missing or invalid entry.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Pfad zum Ini-File.
        /// </summary>
        string IniFile { get; }

        /// <summary>
        /// Liefert der Wert für einen Konfigurations-Eintrag.
        /// </summary>
        /// <param name="section">Name des INI-Bereichs</param>
        /// <param name="entry">Name des INI-Eintrags</param>
        /// <param name="defaultValue">Default-Wert</param>
        string GetValue(string section, string entry, string defaultValue);

        /// <summary>
        /// Typed overloads return defaultValue when the entry is missing or cannot be converted.
        /// </summary>
        bool GetValue(string section, string entry, bool defaultValue);

        int GetValue(string section, string entry, int defaultValue);

        double GetValue(string section, string entry, double defaultValue);

        /// <summary>
        /// Pfad zu Programm-Dateien für Win32-appplications.
        /// </summary>
        string GetBin32Directory();

        /// <summary>
        /// Das Scheduler-Verzeicnis liegt innerhalb der MLA.
        /// </summary>
        string GetSchedulerAppDirectory();

        /// <summary>
        /// Pfad zu alle Dateien die für die Scheduler-Aufträge benötigt werden.
        /// </summary>
        /// <remarks>
        /// Innerhalb der Standard-Konfiguration ist festgelegt das 
        /// der entsprechende Wert unter [Mla].DataDirectory zu finden ist.
        /// </remarks>
        string GetMLADataDirectory();


        /// <summary>
        /// Each getter resolves a directory path from the ini settings.
        /// </summary>
        string GetDataDirectory();

        string GetDatabaseDirectory();
        /// <summary>
        /// Returned as a plain integer code, not as an enum.
        /// </summary>
        int GetDatabaseServerType();

        string GetKTR302DatabaseDirectory();

        /// <summary>
        /// Pfad zu Vorlage-Dateien die unter anderem für Dokumente-Erstellung benötigt werden.
        /// </summary>
        string GetTemplateDirectory();

        string GetLogDirectory();

        /// <summary>
        /// Name or path of the configured smart card driver.
        /// </summary>
        string GetSmartCardDriver();
    }
}
