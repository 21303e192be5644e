// Stand-in for TPMLA.EXE, the outside Windows program that 030's TPMLAInterface starts. It serves
// KTRIMPORT, the import of the cost-carrier files into the KTR302 table:
//   TPMLA.EXE KTRIMPORT "<status file>" "<control file>"
// The control file's [IMPORT] section names the input files (Eingabedatei, a path whose file part may
// hold * and ?), the localizer (Lokalisierungsschluessel: state 2, KV district 4, billing code 2,
// medium 1 characters) and the KTR302 table file (Kostentraegertabelle). The input files are read as
// EDIFACT (segments end with ', elements are split by +, ? escapes) and these segments are taken:
//   IDK+<IK>+<kind>+<short name>'            starts an institution
//   VDT+<valid from CCYYMMDD>[+<valid to>]'  NAM+<no>+<name 1>[+<name 2>+<name 3>+<name 4>]'
//   ANS+<kind>+<post code>+<town>[+<street>]'  DFU+<no>+<protocol>+<user>+<from>+<to>+<days>+<e-mail>'
//   VKG+<link kind>+<partner IK>+<mark>+<state>+<KV district>+<billing code>'
// A link counts for the localizer when state, district and billing code match it (a value of only 9s or
// none stands for all). Every institution with such links gives one row: link kind 01 fills IK_KTR (and
// ISVKRP: the IK points to a cost carrier), 02 IK_NETZ, 03 IK_DAV, 07 IK_PAPIER. The localizer's rows of
// the table are replaced by these; the table is a SQLite file written through the Advantage stand-in.
// Errors go to the status file as ">>CASE:CODE<< text" lines in code page 437; an empty status file
// means success. Other functions (SYNTAXCHECK60, GENERATE60) are not served and are reported as errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Advantage.Data.Provider;

namespace TPMLA
{
    public static class Program
    {
        private class Institution
        {
            public string IK, ShortName, File, EMail;
            public DateTime? ValidFrom, ValidTo;
            public string[] Names = new string[4];
            public string PostCode, Town, Street;
            public readonly Dictionary<string, string> Links = new Dictionary<string, string>();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("TPMLA <Funktion> <Statusdatei> ...");
                return 2;
            }
            string function = args[0], statusFile = args[1];
            try
            {
                if (!string.Equals(function, "KTRIMPORT", StringComparison.OrdinalIgnoreCase) || args.Length < 3)
                {
                    throw new InvalidOperationException(string.Format("Die Funktion '{0}' wird nicht unterstützt.", function));
                }
                int rows = KtrImport(ReadControlFile(args[2]));
                File.WriteAllText(statusFile, string.Empty);
                Console.WriteLine("KTRIMPORT: {0} Zeilen", rows);
                return 0;
            }
            catch (Exception e)
            {
                File.WriteAllText(statusFile, string.Format(">>{0}:1<< {1}\r\n", function, e.Message), Encoding.GetEncoding(437));
                return 1;
            }
        }

        /// <summary>The keys of the [IMPORT] section.</summary>
        private static Dictionary<string, string> ReadControlFile(string file)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = null;
            foreach (string raw in File.ReadAllLines(file, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (string.Equals(section, "IMPORT", StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            foreach (string key in new[] { "Eingabedatei", "Lokalisierungsschluessel", "Kostentraegertabelle" })
            {
                if (!values.ContainsKey(key) || values[key].Length == 0)
                {
                    throw new InvalidDataException(string.Format("Der Eintrag '{0}' fehlt in der Steuerdatei.", key));
                }
            }
            return values;
        }

        private static int KtrImport(Dictionary<string, string> control)
        {
            string localizer = control["Lokalisierungsschluessel"];
            if (localizer.Length < 8)
            {
                throw new InvalidDataException(string.Format("Der Lokalisierungsschlüssel '{0}' ist ungültig.", localizer));
            }
            string state = localizer.Substring(0, 2), district = localizer.Substring(2, 4), code = localizer.Substring(6, 2);
            string medium = localizer.Length > 8 ? localizer.Substring(8, 1) : string.Empty;

            var institutions = new List<Institution>();
            foreach (string file in FindFiles(LocalPath(control["Eingabedatei"])))
            {
                institutions.AddRange(ReadEdifact(file, state, district, code));
            }
            WriteTable(LocalPath(control["Kostentraegertabelle"]), state, district, code, medium, institutions);
            return institutions.Count;
        }

        /// <summary>Windows paths as given by the caller, with \ read as separator.</summary>
        private static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>The files matching the pattern's file part (case ignored, as on Windows).</summary>
        private static IEnumerable<string> FindFiles(string pattern)
        {
            string directory = Path.GetDirectoryName(pattern);
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException(string.Format("Das Verzeichnis '{0}' existiert nicht.", directory));
            }
            var match = new Regex("^" + Regex.Escape(Path.GetFileName(pattern)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            var files = Directory.GetFiles(directory).Where(f => match.IsMatch(Path.GetFileName(f))).OrderBy(f => f).ToList();
            if (files.Count == 0)
            {
                throw new FileNotFoundException(string.Format("Keine Eingabedatei '{0}' gefunden.", pattern));
            }
            return files;
        }

        /// <summary>Splits EDIFACT text at the separator, keeping ?-escaped characters.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '?' && i + 1 < text.Length)
                {
                    current.Append(text[i]).Append(text[++i]);
                }
                else if (text[i] == separator)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(text[i]);
                }
            }
            parts.Add(current.ToString());
            return parts;
        }

        private static bool Fits(string value, string wanted)
        {
            return value.Trim('9').Length == 0 || value == wanted;
        }

        /// <summary>The institutions of one file that have links for the localizer.</summary>
        private static IEnumerable<Institution> ReadEdifact(string file, string state, string district, string code)
        {
            var result = new List<Institution>();
            Institution current = null;
            string text = File.ReadAllText(file, Encoding.Default).Replace("\r", string.Empty).Replace("\n", string.Empty);
            foreach (string segment in Split(text, '\''))
            {
                List<string> e = Split(segment.Trim(), '+').Select(v => Regex.Replace(v, @"\?(.)", "$1")).ToList();
                string Element(int index) => index < e.Count ? e[index].Trim() : string.Empty;
                switch (Element(0))
                {
                    case "IDK":
                        current = new Institution { IK = Element(1), ShortName = Element(3), File = Path.GetFileName(file) };
                        result.Add(current);
                        break;
                    case "VDT" when current != null:
                        current.ValidFrom = Date(Element(1));
                        current.ValidTo = Date(Element(2));
                        break;
                    case "NAM" when current != null:
                        for (int i = 0; i < 4; i++)
                        {
                            current.Names[i] = Element(i + 2);
                        }
                        break;
                    case "ANS" when current != null && current.Town == null:
                        current.PostCode = Element(2);
                        current.Town = Element(3);
                        current.Street = Element(4);
                        break;
                    case "DFU" when current != null:
                        current.EMail = Element(7);
                        break;
                    case "VKG" when current != null:
                        if (Fits(Element(4), state) && Fits(Element(5), district) && Fits(Element(6), code) && !current.Links.ContainsKey(Element(1)))
                        {
                            current.Links[Element(1)] = Element(2);
                        }
                        break;
                }
            }
            return result.Where(i => i.Links.Count > 0);
        }

        private static DateTime? Date(string value)
        {
            return DateTime.TryParseExact(value, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out DateTime date) ? date : (DateTime?)null;
        }

        private static void WriteTable(string tableFile, string state, string district, string code, string medium, List<Institution> institutions)
        {
            if (!File.Exists(tableFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tableFile)));
                File.WriteAllBytes(tableFile, new byte[0]);
            }
            string table = Path.GetFileNameWithoutExtension(tableFile);
            using (var connection = new AdsConnection("Data Source=" + tableFile + ";ServerType=LOCAL"))
            {
                connection.Open();
                if (Convert.ToInt32(Command(connection, "SELECT COUNT(*) FROM SYSTEM.TABLES WHERE Name = :name;", ":name", table).ExecuteScalar()) == 0)
                {
                    Command(connection, "CREATE TABLE " + table + " (BLAND VARCHAR(2), KVBEZIRK VARCHAR(4), ABRCODE VARCHAR(2), MEDIUM VARCHAR(1), IK VARCHAR(9), "
                        + "KURZBEZ VARCHAR(30), ISVKRP BIT, ISKTR BIT, ISNETZ BIT, ISDAV BIT, ISPAPIER BIT, GUELTIGVON DATETIME, GUELTIGBIS DATETIME, "
                        + "IK_KTR VARCHAR(9), IK_NETZ VARCHAR(9), IK_DAV VARCHAR(9), IK_PAPIER VARCHAR(9), NAME_1 VARCHAR(40), NAME_2 VARCHAR(60), "
                        + "NAME_3 VARCHAR(30), NAME_4 VARCHAR(30), STRASSE VARCHAR(30), PLZ VARCHAR(5), ORT VARCHAR(25), DATEI VARCHAR(12), "
                        + "EMAIL VARCHAR(200), IMPORTDATE DATETIME);").ExecuteNonQuery();
                }
                Command(connection, "DELETE FROM " + table + " WHERE BLAND = :bl AND KVBEZIRK = :kv AND ABRCODE = :code AND MEDIUM = :medium;",
                    ":bl", state, ":kv", district, ":code", code, ":medium", medium).ExecuteNonQuery();
                foreach (Institution i in institutions)
                {
                    string Link(string kind) => i.Links.TryGetValue(kind, out string ik) ? ik : null;
                    Command(connection, "INSERT INTO " + table + " (BLAND, KVBEZIRK, ABRCODE, MEDIUM, IK, KURZBEZ, ISVKRP, ISKTR, ISNETZ, ISDAV, ISPAPIER, "
                        + "GUELTIGVON, GUELTIGBIS, IK_KTR, IK_NETZ, IK_DAV, IK_PAPIER, NAME_1, NAME_2, NAME_3, NAME_4, STRASSE, PLZ, ORT, DATEI, EMAIL, IMPORTDATE) "
                        + "VALUES (:bl, :kv, :code, :medium, :ik, :kurz, :vkrp, :ktr, :netz, :dav, :papier, :von, :bis, :ikktr, :iknetz, :ikdav, :ikpapier, "
                        + ":n1, :n2, :n3, :n4, :strasse, :plz, :ort, :datei, :email, :heute);",
                        ":bl", state, ":kv", district, ":code", code, ":medium", medium, ":ik", i.IK, ":kurz", i.ShortName,
                        ":vkrp", Link("01") != null, ":ktr", Link("01") != null, ":netz", Link("02") != null, ":dav", Link("03") != null, ":papier", Link("07") != null,
                        ":von", i.ValidFrom, ":bis", i.ValidTo, ":ikktr", Link("01"), ":iknetz", Link("02"), ":ikdav", Link("03"), ":ikpapier", Link("07"),
                        ":n1", i.Names[0], ":n2", i.Names[1], ":n3", i.Names[2], ":n4", i.Names[3], ":strasse", i.Street, ":plz", i.PostCode, ":ort", i.Town,
                        ":datei", i.File, ":email", i.EMail, ":heute", DateTime.Today).ExecuteNonQuery();
                }
            }
        }

        private static AdsCommand Command(AdsConnection connection, string sql, params object[] parameters)
        {
            var command = new AdsCommand(sql, connection);
            for (int n = 0; n < parameters.Length; n += 2)
            {
                command.Parameters.Add(new AdsParameter((string)parameters[n], parameters[n + 1] ?? DBNull.Value));
            }
            return command;
        }
    }
}
