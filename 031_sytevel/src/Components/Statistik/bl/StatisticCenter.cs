/*
 * Keeps the list of statistic definitions stored as XML files. The constructor takes the data
 * directory from the default TZalravia data layer and the application directory from this
 * assembly's location. RefreshAsync copies bundled definitions from the application's Statistiken
 * folder into the user's Benutzerdaten\Statistiken folder. It then rebuilds the Statistics list
 * from that user folder and links each entry back to this center. CreateStatisticFiles and
 * CreateLayoutFiles write fixed sample definitions to relative paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using sytevel.Common.Core.Enumerations;
using sytevel.Common.Core.Xml;
using sytevel.Common.Core.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Extensions;
using sytevel.Components.Statistik.bl.Model;
using DevExpress.Data.Filtering;
using sytevel.Core.bl.XPO.TZalravia.Database;
using System.Data.Common;
using DevExpress.Xpo.DB;
using System.Drawing.Imaging;
using System.Xml.Serialization;

namespace sytevel.Components.Statistik.bl
{
    public class StatisticCenter
    {
        #region Member

        /// <summary>
        /// UserDataDirectory is the data directory plus USERDATA_DIRECTORY. STATISTIC_DIRECTORY is
        /// appended both to it and to the application directory, e.g. "D:\Daten" gives
        /// "D:\Daten\Benutzerdaten\Statistiken".
        /// </summary>
        public const string USERDATA_DIRECTORY = "Benutzerdaten";

        public const string STATISTIC_DIRECTORY = "Statistiken";

        private string dataDirectory;

        private string applicationDirectory;

        /// <summary>
        /// RefreshAsync clears and refills this same instance and Statistics hands it out, so
        /// callers holding the reference see each refresh.
        /// </summary>
        private List<Statistic> statistics = new List<Statistic>();

        #endregion Member

        #region Constructor

        public StatisticCenter()
        {
            // The data directory comes from the default TZalravia data layer, so a configured default
            // data layer must exist before construction.
            IConfigurationSettings configSettings = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;
            dataDirectory = configSettings.GetDataDirectory();   
            statistics = new List<Statistic>();
            // GetDirectory is an extension on the assembly; its result is the base for the bundled
            // Statistiken folder.
            this.applicationDirectory = this.GetType().Assembly.GetDirectory();
        }

        #endregion Constructor

        #region Method

        /// <summary>
        /// Copies bundled definitions to the user folder, then loads every user definition; the
        /// list is cleared before each load.
        /// </summary>
        public async Task RefreshAsync()
        {
            // A missing bundled folder aborts the refresh before any copying, while a missing user
            // folder is created.
            try
            {
                // check for missing directories
                if (!Directory.Exists(Path.Combine(this.applicationDirectory, STATISTIC_DIRECTORY)))
                {
                    throw new Exception(string.Format("Das angegebene Verzeichnis '{0}' existiert nicht.", Path.Combine(this.applicationDirectory, STATISTIC_DIRECTORY)));
                }

                if (!Directory.Exists(Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY)))
                {
                    Directory.CreateDirectory(Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY));
                }

                // Copying and reloading run on a task. The list is cleared and refilled there, so
                // it can be read while only partly filled.
                await Task.Factory.StartNew(() =>
                {
                    // sync statistic files
                    DirectoryInfo sourcedirectory = new DirectoryInfo(Path.Combine(this.applicationDirectory, STATISTIC_DIRECTORY));
                    foreach (FileInfo sourcefile in sourcedirectory.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
                    {
                        // copy source file if not exists in user data directory
                        Statistic statistic = XmlHelper.XmlUnSerialize<Statistic>(sourcefile.FullName);
                        if (File.Exists(Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY) + "\\" + statistic.Caption + ".xml"))
                        {
                            // check for statistic upgrade
                            Statistic existingstatistic = XmlHelper.XmlUnSerialize<Statistic>(Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY) + "\\" + statistic.Caption + ".xml");

                            // An existing user copy is overwritten only when its SqlCommand
                            // differs from the bundled one. Otherwise the user's file, with any
                            // other changed properties, is kept.
                            if (statistic.SqlCommand != existingstatistic.SqlCommand)
                            {
                                File.Copy(sourcefile.FullName, Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY) + "\\" + statistic.Caption + ".xml", true);
                            }
                        }
                        else
                        {
                            File.Copy(sourcefile.FullName, Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY) + "\\" + statistic.Caption + ".xml");
                        }
                    }

                    // refresh statistic files
                    if (!Directory.Exists(Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY)))
                    {
                        Directory.CreateDirectory(this.UserDataDirectory);
                    }

                    DirectoryInfo directory = new DirectoryInfo(Path.Combine(this.UserDataDirectory, STATISTIC_DIRECTORY));
                    this.statistics.Clear();
                    // Every top-level *.xml in the user folder is loaded, including definitions
                    // that have no bundled source. StatisticFile and StatisticCenter are assigned
                    // after deserialization.
                    foreach (FileInfo file in directory.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
                    {
                        Statistic statistic = XmlHelper.XmlUnSerialize<Statistic>(file.FullName);

                        statistic.StatisticFile = file.FullName;
                        statistic.StatisticCenter = this;

                        this.statistics.Add(statistic);
                    }

                    // remove statistic files
                    List<Statistic> statisticsfilestoremove = new List<Statistic>();
                    // A file deleted after listing drops its entry; only entries added by this
                    // run are checked here.
                    foreach (Statistic statistic in this.statistics)
                    {
                        if (!File.Exists(statistic.StatisticFile))
                        {
                            statisticsfilestoremove.Add(statistic);
                        }
                    }

                    foreach (Statistic statistictoremove in statisticsfilestoremove)
                    {
                        this.statistics.Remove(statistictoremove);
                    }
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Method

        #region Property

        /// <summary>
        /// Computed on each access from dataDirectory.
        /// </summary>
        public string UserDataDirectory
        {
            get { return Path.Combine(this.dataDirectory, USERDATA_DIRECTORY); }
        }

        public string ApplicationDirectory
        {
            get { return this.applicationDirectory; }
        }

        public string DataDirectory
        {
            get { return this.dataDirectory; }
        }

        public List<Statistic> Statistics
        {
            get { return this.statistics; }
        }

        #endregion Property

        /// <summary>
        /// Writes three sample definitions to the relative path "Statistiken\...", resolved against
        /// the working directory rather than either stored directory. Each SQL text keeps the
        /// %TABLE% placeholder. The nested initializer on SqlCommandAsCData sets InnerText on the
        /// object the property already returns, so Statistic must create that object itself.
        /// </summary>
        public void CreateStatisticFiles()
        {
            XmlHelper.XmlSerialize<Statistic>(new Statistic()
            {
                StatisticCenter = this,
                Caption = "Fallstatistik",
                DatabaseType = TPBCL.DatabaseType.TPBCL,
                SqlCommandAsCData =
                {
                    InnerText  = "SELECT * FROM %TABLE%;"
                }
            }, @"Statistiken\Fallstatistik.xml");

            XmlHelper.XmlSerialize<Statistic>(new Statistic()
            {
                StatisticCenter = this,
                Caption = "Leistungsstatistik",
                DatabaseType = TPBCL.DatabaseType.TPBCL,
                SqlCommandAsCData =
                {
                    InnerText = "SELECT * FROM %TABLE%;"
                }
            }, @"Statistiken\Leistungsstatistik.xml");

            XmlHelper.XmlSerialize<Statistic>(new Statistic()
            {
                StatisticCenter = this,
                Caption = "Terminstatistik",
                DatabaseType = TPBCL.DatabaseType.XMIG,
                SqlCommandAsCData =
                {
                    InnerText = "SELECT * FROM %TABLE%;"
                }
            }, @"Statistiken\Terminstatistik.xml");
        }

        /// <summary>
        /// Writes nine sample layouts under the relative folder "Statistics\&lt;statistic&gt;",
        /// each prefixing its description with the statistic name. For example, "Fallstatistik"
        /// yields "Statistics\Fallstatistik\Altersgruppe.xml" with a description starting
        /// "Fallstatistik nach Altersgruppe". Chart and LayoutType keep their constructor defaults.
        /// </summary>
        public void CreateLayoutFiles(string statistic)
        {
            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Altersgruppe",
                Description = statistic + " nach Altersgruppe mit Fallanzahl, Umsatz, Menge und Durchschnittswerten pro Leistungskombination."
            }, Path.Combine("Statistics", statistic) + @"\Altersgruppe.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Einzugsgebiet",
                Description = statistic + " nach Einzugsgebiet mit Fallanzahl, Umsatz, Menge und Durchschnittswerten."
            }, Path.Combine("Statistics", statistic) + @"\Einzugsgebiet.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Indikation",
                Description = statistic + " nach Indikation mit Fallanzahl, Umsatz, Menge und Durchschnittswerten pro Leistungskombination."
            }, Path.Combine("Statistics", statistic) + @"\Indikation.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Leistungen",
                Description = statistic + " nach Leistungen mit Fallanzahl, Umsatz, Menge und Durchschnittswerten. Gruppiert nach Leistungen."
            }, Path.Combine("Statistics", statistic) + @"\Leistungen.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Leistungskombinationen",
                Description = statistic + " nach Leistungskombinationen mit Fallanzahl, Umsatz, Menge und Durchschnittswerten."
            }, Path.Combine("Statistics", statistic) + @"\Leistungskombinationen.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Verordnungskombinationen",
                Description = statistic + " nach Verordnungskombinationen mit Fallanzahl, Umsatz, Menge und Durchschnittswerten. Gruppiert nach Ärzten."
            }, Path.Combine("Statistics", statistic) + @"\Verordnungskombinationen.xml");

            // The file name spells out the umlaut ("Aerzte") while the caption keeps "Ärzte";
            // "Rechnungsempfaenger" below does the same.
            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Ärzte",
                Description = statistic + " nach Ärzten mit Fallanzahl, Umsatz, Menge und Durchschnittswerten. Gruppiert nach Ärzten."
            }, Path.Combine("Statistics", statistic) + @"\Aerzte.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Mitarbeiter",
                Description = statistic + " nach Mitarbeiter mit Fallanzahl, Umsatz, Menge und Durchschnittswerten. Gruppiert nach Mitarbeitern."
            }, Path.Combine("Statistics", statistic) + @"\Mitarbeiter.xml");

            XmlHelper.XmlSerialize<Layout>(new Layout()
            {
                Caption = "Rechnungsempfänger",
                Description = statistic + " nach Rechnungsempfängern mit Fallanzahl, Umsatz, Menge und Durchschnittswerten. Gruppiert nach Organisationen."
            }, Path.Combine("Statistics", statistic) + @"\Rechnungsempfaenger.xml");
        }
    }
}
