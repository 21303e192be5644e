/*
 * Reads application settings from an INI file and lets values stored in the registry override it,
 * section by section. The constructor checks that the file exists, parses it once into IniData and
 * then copies the Environment section into process environment variables. Each typed GetValue
 * overload asks the registry first, then the parsed INI section, and finally falls back to the
 * caller's default. Most getters wrap these lookups with fixed section and entry names.
 * GetRegistryKey depends on ProductName and IniFile, so both must be set before any lookup runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NLog;
using IniParser;
using IniParser.Model;
using INIFile = IniParser.FileIniDataParser;

using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;

namespace sytevel.Service.Core.CloudService.Model
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class ConfigurationSettings : IConfigurationSettings {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        internal const string DEFAULT = "DEFAULT";
        private const string ENVIRONMENT = "Environment";
        private const string INI_SECTION_DATABASE = "Database";
        private const string INI_SECTION_TEMPLATES = "Templates";
        private const string INI_SECTION_DAKOTA = "Dakota";
        private const string INI_SECTION_MLA = "Dakota";
        private const string INI_SECTION_KTR302 = "KTR302";
        private const string INI_SECTION_SCHEDULER = "Therapie Expert";
        private const string INI_SECTION_INSURANCE_SMARTCARD = "Insurance SmartCard";
        private const string INI_ITEM_TEMPLATE_DIRECTORY = "Directory";
        private const string INI_ITEM_DATABASE_DIRECTORY = "Database Directory";
        private const string INI_ITEM_DATA_DIRECTORY = "Data Directory";
        private const string INI_ITEM_SERVER_TYPE = "ADS Server Type";
        private const string INI_ITEM_DIRECTORY = "Directory";
        private const string INI_ITEM_CERTIFIED_INSTITUTIONNO = "Certified Institution";
        private const string INI_ITEM_SCHEDULER_APPLICATION_DIRECTORY = "Exe Directory";
        private const string INI_ITEM_DRIVER = "Driver";

        /// <summary>
        /// Diese Klasse ermöglicht es die Fachanwendungskonfiguration zu lesen.
        /// </summary>
        public ConfigurationSettings(string iniFile) {

            // Name des Produkts, ist hartkodiert.
            ProductName = "Software für Therapeuten";

            // IniFile is assigned before the existence check and before UpdateEnvironmentSettings,
            // because GetRegistryKey builds its key path from this file's name and from
            // ProductName.
            IniFile = iniFile;

            // prüfen ob die Datei existiert, ansonsten eine Ausnahme werfen.
            if (!File.Exists(IniFile))
				throw new FileNotFoundException(string.Format("Die Konfigurationsdatei '{0}' existiert nicht oder ist ungültig.", IniFile));

            INIFile iniParser = new INIFile();
            // The file is parsed only here; later lookups read this in-memory copy, so edits made
            // to the file after construction are not seen.
            IniData = iniParser.ReadFile(IniFile, System.Text.Encoding.Default);

            // set environment variables from Environment section
            UpdateEnvironmentSettings();
        }

        public string ProductName {
            get;
            private set;
        }

        public string IniFile {
            get; 
            private set;
        }

        public IniData IniData {
            get;
            private set;
        }


        /// <summary>
        /// Looks up a string in three steps: if the registry key for the section exists and holds
        /// the entry, that value is returned; otherwise, if the INI file has the section, the
        /// section's GetValue supplies the entry or defaultValue; otherwise defaultValue is
        /// returned. A registry key that exists without the entry still falls through to the INI
        /// file.
        /// </summary>
        public string GetValue(string section, string entry, string defaultValue) {
            
            string value = string.Empty;

            RegistryKey registryKey = GetRegistryKey(section);

            SectionData iniSection = IniData.GetSectionData(section);

            object sectionValue = null;
            if (registryKey != null)
                sectionValue = registryKey.GetValue(entry);

            if (sectionValue != null) {
                value = (string)registryKey.GetValue(entry, defaultValue);
            }
            else if (iniSection != null) {
                value = iniSection.GetValue(entry, defaultValue);
            }
            else {
                value = defaultValue;
            }

            return value;
        }

        public bool GetValue(string section, string entry, bool defaultValue) {
            bool value = false;

            RegistryKey registryKey = GetRegistryKey(section);

            SectionData iniSection = IniData.GetSectionData(section);

            object sectionValue = null;
            if (registryKey != null)
                sectionValue = registryKey.GetValue(entry);

            if (sectionValue != null) {
                // The registry has no boolean type, so the value is converted from a DWORD or a
                // string such as "True".
                value = Convert.ToBoolean(sectionValue, CultureInfo.InvariantCulture);
            }
            else if (iniSection != null) {
                value = iniSection.GetValue(entry, defaultValue);
            }
            else {
                value = defaultValue;
            }

            return value;
        }

        public int GetValue(string section, string entry, int defaultValue) {
            int value = 0;

            RegistryKey registryKey = GetRegistryKey(section);

            SectionData iniSection = IniData.GetSectionData(section);

            object sectionValue = null;
            if (registryKey != null)
                sectionValue = registryKey.GetValue(entry);

            if (sectionValue != null) {
                // The boxed registry value is cast directly to int, which matches a DWORD entry;
                // unlike the bool and double overloads, there is no conversion step here.
                value = (int)registryKey.GetValue(entry, defaultValue);
            }
            else if (iniSection != null) {
                value = iniSection.GetValue(entry, defaultValue);
            }
            else {
                value = defaultValue;
            }

            return value;
        }

        public double GetValue(string section, string entry, double defaultValue) {
            double value = 0;

            RegistryKey registryKey = GetRegistryKey(section);

            SectionData iniSection = IniData.GetSectionData(section);

            object sectionValue = null;
            if (registryKey != null)
                sectionValue = registryKey.GetValue(entry);

            if (sectionValue != null) {
                // The registry has no floating-point type, so the value is converted from a DWORD
                // or from a string in the current culture, as the INI branch reads it.
                value = Convert.ToDouble(sectionValue);
            }
            else if (iniSection != null) {
                value = iniSection.GetValue(entry, defaultValue);
            }
            else {
                value = defaultValue;
            }

            return value;
        }

        private RegistryKey GetRegistryKey(string section) {
            // Opens the 32-bit view of HKEY_LOCAL_MACHINE, so on a 64-bit system the key is read
            // where 32-bit programs see it.
            RegistryKey baseRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The subkey path combines ProductName, the INI file's name without its directory, and
            // the section; for IniFile "C:\Config\app.ini" and section "Database" the last two
            // path parts are app.ini\Database. OpenSubKey returns null when the key is missing,
            // and every caller treats that as no registry override.
            RegistryKey iniFileKey = baseRegKey.OpenSubKey(string.Format(@"Software\Therapiesysteme\{0}\{1}\{2}", ProductName, Path.GetFileName(IniFile), section));

            return iniFileKey;
        }

        /// <summary>
        /// Collects names from both sources: registry value names first, then INI keys that are not
        /// already in the list, compared case-sensitively. Each name is then resolved through
        /// GetValue, so a registry value wins over the INI entry of the same name. Only non-empty
        /// results are written, and only to the current process, so an empty entry leaves an
        /// existing variable untouched.
        /// </summary>
        private void UpdateEnvironmentSettings() {
            RegistryKey registryKey = GetRegistryKey(ENVIRONMENT);
            SectionData iniSection = IniData.GetSectionData(ENVIRONMENT);
            List<string> values = new List<string>();
            
            if (registryKey != null)
                values = registryKey.GetValueNames().ToList();

            if (iniSection != null) {
                foreach (string val in iniSection.Keys.Select(key => key.KeyName).ToArray()) {
                    if (!values.Contains(val))
                        values.Add(val);
                }
            }

            foreach (string value in values) {
                string val = GetValue(ENVIRONMENT, value, string.Empty);
                if (!string.IsNullOrEmpty(val)) {
                    Environment.SetEnvironmentVariable(value, val, EnvironmentVariableTarget.Process);
                    logger.Debug("set environment variable '{0}' to '{1}'", value, val);
                }
            }
        }

        public string GetBin32Directory() {

            string directory = string.Empty;
            
            // The result is the parent of the directory that GetDirectory reports for this class's
            // assembly; if that is C:\App\bin, C:\App is returned.
            DirectoryInfo dir = new DirectoryInfo(GetType().Assembly.GetDirectory());
            directory = dir.Parent.FullName;

            return directory;
        }

        public string GetSchedulerAppDirectory() {
            string directory = GetValue(INI_SECTION_SCHEDULER, INI_ITEM_SCHEDULER_APPLICATION_DIRECTORY, string.Empty);

            return directory;
        }


        /// <summary>
        /// The Dakota section's Directory entry is used as given. Only when it is empty is "MLA"
        /// appended to the data directory, so D:\Data gives D:\Data\MLA. If the data directory is
        /// empty too, Path.Combine yields the relative path "MLA".
        /// </summary>
        public string GetMLADataDirectory() {
            string directory = string.Empty;

            directory = GetValue(INI_SECTION_DAKOTA, INI_ITEM_DIRECTORY, string.Empty);
            if (string.IsNullOrEmpty(directory)) {
                directory = GetValue(INI_SECTION_DATABASE, INI_ITEM_DATA_DIRECTORY, string.Empty);
                directory = Path.Combine(directory, "MLA");
            }
            
            return directory;
        }

        public string GetDataDirectory() {
            // Returns an empty string when neither source has the entry; GetMLADataDirectory and
            // GetLogDirectory then turn that into relative paths.
            string directory = GetValue(INI_SECTION_DATABASE, INI_ITEM_DATA_DIRECTORY, string.Empty);

            return directory;
        }

        public string GetDatabaseDirectory() {
            string directory = GetValue(INI_SECTION_DATABASE, INI_ITEM_DATABASE_DIRECTORY, string.Empty);

            return directory;
        }

        public int GetDatabaseServerType() {
            int serverType = GetValue(INI_SECTION_DATABASE, INI_ITEM_SERVER_TYPE, 3);
            return serverType;
        }

        public string GetKTR302DatabaseDirectory() {
            string directory = GetValue(INI_SECTION_KTR302, INI_ITEM_DATABASE_DIRECTORY, string.Empty);

            return directory;
        }

        public string GetTemplateDirectory() {
            string directory = GetValue(INI_SECTION_TEMPLATES, INI_ITEM_DIRECTORY, string.Empty);

            return directory;
        }

        /// <summary>
        /// Derived from the data directory rather than read from an entry of its own; an empty data
        /// directory gives the relative path "LOG".
        /// </summary>
        public string GetLogDirectory() {
            string directory = Path.Combine(GetDataDirectory(), "LOG");
            
            return directory;
        }

        public string GetSmartCardDriver() {
            string drvier = GetValue(INI_SECTION_INSURANCE_SMARTCARD, INI_ITEM_DRIVER, string.Empty);

            return drvier;
        }        
    }
}
