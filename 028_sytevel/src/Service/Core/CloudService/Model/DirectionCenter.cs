/*
 * Builds a two-level structure, a startup section plus an ordered list of program sections each
 * holding entries, from INI files, and answers lookups on it by name. The constructor runs Parse
 * once, which fills the startupSection and programSections fields; every public getter afterwards
 * only reads them and throws InvalidDataException for an unknown section or entry. When a global
 * template file is given, sections come from it in the order of the Director list, and the licence
 * file then overlays Custom-prefixed keys. Without a global file, the licence file alone supplies
 * everything. Each SectionEntry splits its comma-separated value into a caption, an image number
 * and a class name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using NLog;
using IniParser;
using IniParser.Model;
using INIFile = IniParser.FileIniDataParser;

using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;

namespace sytevel.Service.Core.CloudService.Model
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class DirectionCenter : IDirectionCenter {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null when no startup section is configured or the named section is missing;
        /// GetStartupSection then returns an empty string.
        /// </summary>
        private Section startupSection;
        private const string STRUCTURE = "Structure";
        private const string STARTUP = "Startup";
        private const string DIRECTOR = "Director";
        private const string CUSTOM_STARTUP = "CustomStartup";
        private const string CUSTOM_DIRECTOR = "CustomDirector";
        /// <summary>
        /// Holds program sections in the order of the Director list; in global mode, sections
        /// defined only in the licence file are appended after them.
        /// </summary>
        private List<Section> programSections = new List<Section>();

        public DirectionCenter(string licenceFile, string globalDirectionCenterFile) {
            Parse(licenceFile, globalDirectionCenterFile);
        }

        public string GetStartupSection() {
            string startup = string.Empty;

            if (startupSection != null)
                startup = startupSection.Name;

            return startup;
        }

        /// <summary>
        /// Names come back in stored order; a name listed twice in the Director list appears twice
        /// here.
        /// </summary>
        public List<string> GetProgramSections() {
            return programSections.Select(s => s.Name).ToList();
        }

        public string GetSectionCaption(string sectionName) {
            return GetSection(sectionName).Caption;
        }

        public int GetSectionView(string sectionName) {
            return GetSection(sectionName).View;
        }

        public List<string> GetSectionEntries(string sectionName) {
            return GetSection(sectionName).Entries.Select(e => e.Name).ToList();
        }

        public string GetSectionEntryCaption(string sectionName, string entryName) {
            return GetSectionEntry(sectionName, entryName).Caption;
        }

        public int GetSectionEntryImage(string sectionName, string entryName) {
            return GetSectionEntry(sectionName, entryName).Image;
        }

        public string GetSectionEntryClassName(string sectionName, string entryName) {
            return GetSectionEntry(sectionName, entryName).ClassName;
        }

        /// <summary>
        /// The startup section is matched first with a case-sensitive comparison, and program
        /// sections after it ignoring case. A startup name given in other casing is therefore found
        /// only if a program section also has that name; otherwise this method throws.
        /// </summary>
        private Section GetSection(string sectionName) {
            Section section = null;

            if (startupSection != null && startupSection.Name.Equals(sectionName)) {
                section = startupSection;
            }
            else {
                section = programSections.Where(s => s.Name.Equals(sectionName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (section == null)
                    throw new InvalidDataException(string.Format("Die Sektion '{0}' existiert nicht.", sectionName));
            }
            
            return section;
        }

        /// <summary>
        /// Entries are matched by key name, such as Entry1, ignoring case; when a name occurs more
        /// than once, the first match wins.
        /// </summary>
        private SectionEntry GetSectionEntry(string sectionName, string entryName) {
            SectionEntry entry = GetSection(sectionName).Entries.Where(e => e.Name.Equals(entryName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            
            if (entry == null)
                throw new InvalidDataException(string.Format("Die Eintrag '{0}' in der Sektion '{1}' existiert nicht.", entryName, sectionName));
            
            return entry;
        }

        /// <summary>
        /// Mit dieser Methode wird das Regiezentrum geladen und verarbeitet.
        /// </summary>
        /// <param name="licenceFile"></param>
        /// <param name="globalDirectionCenterFile"></param>
        private void Parse(string licenceFile, string globalDirectionCenterFile) {
            logger.Trace("initialize DirectionCenter, Custom: '{0}', Global: '{1}'", licenceFile, globalDirectionCenterFile);

            // prüfen ob die Datei existiert, ansonsten eine Ausnahme werfen.
            if (!string.IsNullOrEmpty(globalDirectionCenterFile) &&
                !File.Exists(globalDirectionCenterFile))
                throw new FileNotFoundException(string.Format("Die globale Vorlagendatei '{0}' für das Regiezentrum existiert nicht.", globalDirectionCenterFile));

            // A path is checked only when it is non-empty; an empty global path selects the
            // single-file mode below.
            if (!string.IsNullOrEmpty(licenceFile) &&
                !File.Exists(licenceFile))
                throw new FileNotFoundException(string.Format("Die Vorlagendatei '{0}' für das Regiezentrum existiert nicht.", licenceFile));


            // initialisierung des INI Parsers
            INIFile iniParser = new INIFile();
            // With duplicate keys allowed, a key repeated within a section does not make reading
            // either file fail.
            iniParser.Parser.Configuration.AllowDuplicateKeys = true;

            // Global mode reads both files. The licence file supplies CustomStartup,
            // CustomDirector and the per-section Custom keys, and the global file supplies
            // Startup, Director and the base sections.
            if (!string.IsNullOrEmpty(globalDirectionCenterFile)) {
                
                // lese die lizenzspezifische Konfiguration
                IniData customData = iniParser.ReadFile(licenceFile, System.Text.Encoding.Default);
                string customStartupSection = customData.GetValue(STRUCTURE, CUSTOM_STARTUP, string.Empty);
                string customDirectorSection = customData.GetValue(STRUCTURE, CUSTOM_DIRECTOR, string.Empty);

                // lese die globale Konfiguration
                IniData globalData = iniParser.ReadFile(globalDirectionCenterFile, System.Text.Encoding.Default);
                string globalStartupSection = globalData.GetValue(STRUCTURE, STARTUP, string.Empty);

                // überschreibe die Sektion mit der benutzerdefinierte keinen
                if (string.IsNullOrEmpty(customDirectorSection))
                    customDirectorSection = globalData.GetValue(STRUCTURE, DIRECTOR, string.Empty);

                // A Director list is required. The licence file's CustomDirector replaces the
                // global Director entirely rather than merging with it, and if both are empty,
                // reading stops here.
                if (string.IsNullOrEmpty(customDirectorSection))
                    throw new InvalidDataException(string.Format("Der Wert für den  Eintrag '{0}' in der Sektion '{1}' ist ungültig.", DIRECTOR, STRUCTURE));

                List<string> sections = new List<string>();
                // Commas split the list and empty parts are dropped, so "Patients,,Billing" gives
                // two names. Spaces are kept, so "Patients, Billing" asks for a section named "
                // Billing".
                sections = customDirectorSection.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();


                // suche die Startup 
                if (!string.IsNullOrEmpty(customStartupSection)) {
                    // A custom startup takes precedence over the global one even when the licence
                    // file lacks that section; in that case startupSection stays null and the
                    // global Startup is not tried. Here the plain Caption and View keys are read,
                    // but only keys prefixed CustomEntry become entries.
                    SectionData customStartupData = customData.GetSectionData(customStartupSection);
                    if (customStartupData != null) {
                        startupSection = new Section(customStartupData.SectionName);
                        startupSection.Caption = customStartupData.GetValue("Caption", customStartupData.SectionName);
                        startupSection.View = customStartupData.GetValue("View", 0);

                        foreach (KeyData key in customStartupData.Keys) {
                            if (key.KeyName.StartsWith("CustomEntry", StringComparison.OrdinalIgnoreCase)) {
                                SectionEntry entry = new SectionEntry(key.KeyName, key.Value);
                                logger.Trace("add custom SectionEntry Startup Section: '{0}', Name: '{1}', Value: '{2}'", startupSection.Name, entry.Name, entry.Value);
                                startupSection.Entries.Add(entry);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(globalStartupSection)) {
                    SectionData globalStartupData = globalData.GetSectionData(globalStartupSection);
                    if (globalStartupData != null) {
                        startupSection = new Section(globalStartupData.SectionName);
                        startupSection.Caption = globalStartupData.GetValue("Caption", globalStartupData.SectionName);
                        startupSection.View = globalStartupData.GetValue("View", 0);

                        foreach (KeyData key in globalStartupData.Keys) {
                            // In the global file, only keys starting with Entry count; CustomEntry
                            // keys start differently and are skipped.
                            if (key.KeyName.StartsWith("Entry", StringComparison.OrdinalIgnoreCase)) {
                                SectionEntry entry = new SectionEntry(key.KeyName, key.Value);
                                logger.Trace("add global SectionEntry Startup Section: '{0}', Name: '{1}', Value: '{2}'", startupSection.Name, entry.Name, entry.Value);
                                startupSection.Entries.Add(entry);
                            }
                        }
                    }
                }

                // führe den globalen Bereich ein.
                foreach (string sectionName in sections) {
                    // Names from the list that the global file lacks are skipped here, and may
                    // still be created from the licence file in the second pass.
                    SectionData globalSectionData = globalData.GetSectionData(sectionName);
                    if (globalSectionData != null) {
                        Section section = new Section(globalSectionData.SectionName);
                        section.Caption = globalSectionData.GetValue("Caption", globalSectionData.SectionName);
                        section.View = globalSectionData.GetValue("View", 0);

                        foreach (var key in globalSectionData.Keys) {
                            if (key.KeyName.StartsWith("Entry", StringComparison.OrdinalIgnoreCase)) {
                                SectionEntry entry = new SectionEntry(key.KeyName, key.Value);
                                logger.Trace("add global SectionEntry Section: '{0}', Name: '{1}', Value: '{2}'", section.Name, entry.Name, entry.Value);
                                section.Entries.Add(entry);
                            }
                        }

                        logger.Trace("add Section: '{0}', Caption: '{1}', View: '{2}'", section.Name, section.Caption, section.View);
                        // Global sections are added in list order; a name listed twice adds two
                        // separate Section objects.
                        programSections.Add(section);
                    }
                }


                // This second pass must follow the first, because it looks up the sections already
                // built and overlays the licence-specific changes on them.
                foreach (string sectionName in sections) {
                    SectionData customSectionData = customData.GetSectionData(sectionName);

                    if (customSectionData != null) {
                        // The match ignores case and takes the first section found. A section
                        // missing from the global file is created with its name as caption and
                        // view 0, and is appended after the global ones.
                        Section section = programSections.Where(s => s.Name.Equals(customSectionData.SectionName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (section == null) {
                            section = new Section(customSectionData.SectionName);

                            logger.Trace("add custom Section: '{0}', Caption: '{1}', View: '{2}'", section.Name, section.Caption, section.View);
                            programSections.Add(section);
                        }
                        
                        // Caption ändern
                        string customCaption = customSectionData.GetValue("CustomCaption", string.Empty);

                        if (!string.IsNullOrEmpty(customCaption))
                            section.Caption = customCaption;

                        // View ändern
                        int customView = customSectionData.GetValue("CustomView", -1);
                        // A CustomView of -1, or no CustomView at all, keeps the current view, so
                        // -1 itself cannot be set this way.
                        if (customView != -1)
                            section.View = customView;

                        
                        foreach (var key in customSectionData.Keys) {
                            if (key.KeyName.StartsWith("CustomEntry", StringComparison.OrdinalIgnoreCase)) {
                                SectionEntry customerSectionEntry = new SectionEntry(key.KeyName, key.Value);
                                // Custom entries are matched against existing entries by caption,
                                // the first comma part of the value, not by key name. For example,
                                // global Entry1=Patients,3,PatientForm and custom
                                // CustomEntry1=Patients,,OtherForm match. The Value assignment
                                // below re-parses the value, leaving Image 3 and setting ClassName
                                // to OtherForm, while Name stays Entry1.
                                SectionEntry sectionEntry = section.Entries.Where(e => e.Caption.Equals(customerSectionEntry.Caption, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                                if (sectionEntry == null) {
                                    logger.Trace("add custom SectionEntry Section: '{0}', Name: '{1}', Value: '{2}'", section.Name, customerSectionEntry.Name, customerSectionEntry.Value);
                                    // An unmatched custom entry keeps its CustomEntry key as its
                                    // name, and that is the name GetSectionEntry expects for it.
                                    section.Entries.Add(customerSectionEntry);
                                }
                                else {
                                    logger.Trace("update global SectionEntry Section: '{0}', Name: '{1}', Value: '{2}'", section.Name, sectionEntry.Name, customerSectionEntry.Value);
                                    sectionEntry.Value = customerSectionEntry.Value;
                                }
                            }
                        }   
                    }
                }

            }
            else {

                // lese die lizenzspezifische Konfiguration
                IniData customData = iniParser.ReadFile(licenceFile, System.Text.Encoding.Default);
                // This local variable shadows the startupSection field, which is why the field is
                // written through this. below. Single-file mode reads Startup and Director from
                // the licence file and ignores all Custom keys.
                string startupSection = customData.GetValue(STRUCTURE, STARTUP, string.Empty);


                // suche die Startup 
                if (!string.IsNullOrEmpty(startupSection)) {
                    SectionData startupData = customData.GetSectionData(startupSection);
                    if (startupData != null) {
                        this.startupSection = new Section(startupData.SectionName);
                        this.startupSection.Caption = startupData.GetValue("Caption", startupData.SectionName);
                        this.startupSection.View = startupData.GetValue("View", 0);

                        foreach (KeyData key in startupData.Keys) {
                            if (key.KeyName.StartsWith("Entry", StringComparison.OrdinalIgnoreCase)) {
                                SectionEntry entry = new SectionEntry(key.KeyName, key.Value);
                                logger.Trace("add SectionEntry Startup Section: '{0}', Name: '{1}', Value: '{2}'", this.startupSection.Name, entry.Name, entry.Value);
                                this.startupSection.Entries.Add(entry);
                            }
                        }
                    }
                }

                string customSectionsString = customData.GetValue(STRUCTURE, DIRECTOR, string.Empty);
                // Unlike the startup section, the Director list is required in this mode.
                if (string.IsNullOrEmpty(customSectionsString))
                    throw new InvalidDataException(string.Format("Der Wert für den  Eintrag '{0}' in der Sektion '{1}' ist ungültig.", DIRECTOR, STRUCTURE));

                List<string> customSections = new List<string>();
                customSections = customSectionsString.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();


                foreach (var sectionName in customSections) {
                    SectionData customSectionData = customData.GetSectionData(sectionName);
                    // Listed sections that the file does not contain are skipped without error.
                    if (customSectionData != null) {
                        Section section = new Section(customSectionData.SectionName);
                        section.Caption = customSectionData.GetValue("Caption", customSectionData.SectionName);
                        section.View = customSectionData.GetValue("View", 0);

                        foreach (var key in customSectionData.Keys) {
                            if (key.KeyName.StartsWith("Entry", StringComparison.OrdinalIgnoreCase)) {
                                SectionEntry entry = new SectionEntry(key.KeyName, key.Value);
                                logger.Trace("add SectionEntry Section: '{0}', Name: '{1}', Value: '{2}'", section.Name, entry.Name, entry.Value);
                                section.Entries.Add(entry);
                            }
                        }

                        logger.Trace("add Section: '{0}', Caption: '{1}', View: '{2}'", section.Name, section.Caption, section.View);
                        programSections.Add(section);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caption starts as the name and View as 0, so a section without Caption or View keys still
    /// gives usable values; Name is fixed after construction.
    /// </summary>
    internal sealed class Section {

        public Section(string name) {
            Entries = new List<SectionEntry>();
            Name = name;
            Caption = Name;
            View = 0;
        }
        
        public string Name { get; private set; }

        public string Caption { get; set; }

        public int View { get; set; }

        public List<SectionEntry> Entries { get; private set; }
    }

    /// <summary>
    /// Holds one Entry or CustomEntry key. The caption defaults to the key name, the image to 0 and
    /// the class name to empty until the value supplies them.
    /// </summary>
    internal sealed class SectionEntry {

        public SectionEntry(string name, string value) {
            Name = name;
            Caption = Name;
            Image = 0;
            ClassName = string.Empty;
            Value = value;
        }

        /// <summary>
        /// Backing field for Value; it stays null when the constructor receives an empty value.
        /// </summary>
        private string value;

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public int Image { get; private set; }

        public string ClassName { get; private set; }

        public string Value {
            get { return value; }
            set {
                // A null or empty assignment is ignored and keeps the previous value and its
                // parsed parts, so assigning one never clears an entry.
                if (!string.IsNullOrEmpty(value)) {
                    this.value = value;

                    // Empty parts keep their position, so "Patient,,Form" leaves the image as it
                    // is and gives "Form" as the class name.
                    string[] tokens = this.value.Split(new string[] { "," }, StringSplitOptions.None);

                    if (tokens.Length >= 1 && !string.IsNullOrEmpty(tokens[0]))
                        Caption = tokens[0];

                    // A non-numeric second part makes int.Parse throw FormatException, which
                    // propagates out of Parse and the DirectionCenter constructor.
                    if (tokens.Length >= 2 && !string.IsNullOrEmpty(tokens[1]))
                        Image = int.Parse(tokens[1]);

                    // Parts after the third are ignored.
                    if (tokens.Length >= 3 && !string.IsNullOrEmpty(tokens[2]))
                        ClassName = tokens[2];
                }
            }
        }
    }
}
