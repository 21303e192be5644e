/*
 * Builds a read-only licence description from one of two sources, chosen by the environment type
 * passed to the constructor. For CloudService it reads the Registration section of an INI licence
 * file. It may then replace the feature bits and user count with the matching row of a
 * semicolon-separated global licence file. For any other type it reads process environment
 * variables instead. Both paths end with a 32-character ExtraInfoBits string of '0'/'1' flags,
 * from which Companies and ModulesAndOptions are decoded. BuildLicenseString writes the same bit
 * positions that GetCompanies, GetModules and GetOptions read, so a change to the layout must be
 * made on both sides.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;

namespace sytevel.Service.Core.CloudService.Model
{
    /// <summary>
    /// The constructor fills all state once through Init, and every property setter is private, so
    /// an instance does not change after construction.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class LicenceInfo : Common.Core.CloudService.Interfaces.ILicenceInfo
    {
        #region Private Fields

        private static readonly NLog.Logger logger;
        /// <summary>
        /// Name of the INI section that every value in the CloudService branch of Init is read
        /// from.
        /// </summary>
        private const string REGISTRATION = "Registration";
        /// <summary>
        /// Public marker shared with UserInfo, which uses it as the Registration of non-cloud
        /// users. Init maps an ALTUSERNAME of this value, in any casing, to registration 00000.
        /// </summary>
        public const string DEFAULT = "DEFAULT";

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Assigns the shared logger before any instance is built, so Init can log from the first
        /// construction on.
        /// </summary>
        static LicenceInfo()
        {
            logger = NLog.LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Validation runs before any property is set. None and a missing or nonexistent licence
        /// file are rejected for every type. The global licence file is required and checked only
        /// for CloudService and is ignored otherwise. Any exception raised by Init escapes the
        /// constructor.
        /// </summary>
        public LicenceInfo(Common.Core.CloudService.Enumerations.EnvironmentType environmentType, string licenceFile, string globalLicenceFile)
        {
            ExceptionFactory.ThrowIfArgument(environmentType == Common.Core.CloudService.Enumerations.EnvironmentType.None, nameof(environmentType), $"Die aktuelle Lizenzumgebung '{environmentType}' ist ungültig.");
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(licenceFile, nameof(licenceFile));
            ExceptionFactory.ThrowIfArgument(!File.Exists(licenceFile), nameof(licenceFile), $"Die Lizenzdatei '{licenceFile}' existiert nicht.");

            EnvironmentType = environmentType;
            LicenceFile = licenceFile;

            if (environmentType == Common.Core.CloudService.Enumerations.EnvironmentType.CloudService)
            {
                ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(globalLicenceFile, nameof(globalLicenceFile));
                ExceptionFactory.ThrowIfArgument(!File.Exists(globalLicenceFile), nameof(globalLicenceFile), $"Die globale Lizenzdatei '{globalLicenceFile}' existiert nicht.");

                GlobalLicenceFile = globalLicenceFile;
            }

            Init();
        }

        #endregion Constructors

        #region Public Properties

        public string LicenceFile { get; private set; }

        public string GlobalLicenceFile { get; private set; }

        /// <summary>
        /// Five-character account number. For CloudService it is the first five characters of the
        /// Serial entry. Otherwise it comes from ALTUSERNAME and stays null when that variable is
        /// missing, or is shorter than five characters and not DEFAULT.
        /// </summary>
        public string Registration { get; private set; }

        /// <summary>
        /// Falls back to 1 in both branches when no value is given. A matching global licence entry
        /// can overwrite it, and a user count of U0 there becomes 250.
        /// </summary>
        public int ConcurrentUsers { get; private set; }

        public Common.Core.CloudService.Enumerations.EnvironmentType EnvironmentType { get; private set; }
        public Common.Core.CloudService.Enumerations.LicenceType LicenceType { get; private set; }
        public string Company { get; private set; }
        public string Name { get; private set; }
        public int Companies { get; private set; }
        public string SerialFull { get; private set; }
        public string ProductName { get; private set; }
        public int ProductCode { get; private set; }
        /// <summary>
        /// String of '0' and '1' characters read by position. The decoders need at least 32
        /// characters, with feature flags at positions 4 to 19 and the company count at positions
        /// 24 to 31.
        /// </summary>
        public string ExtraInfoBits { get; private set; }
        public string ModulesAndOptions { get; private set; }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Populates every property from the licence source, then decodes Companies and
        /// ModulesAndOptions from ExtraInfoBits. The decoding runs last because the CloudService
        /// branch may first replace ExtraInfoBits from the global licence file.
        /// </summary>
        private void Init()
        {
            logger.Debug($"Initialize Licence File '{LicenceFile}'...");

            logger.Debug($"Reading Licence File '{LicenceFile}' ...");

            var parser = new IniParser.FileIniDataParser();
                // Lets a licence file that repeats a key within a section be read instead of
                // making ReadFile throw.
                parser.Parser.Configuration.AllowDuplicateKeys = true;

            var iniData = parser.ReadFile(LicenceFile, Encoding.Default);

            // General
            Name = iniData.GetValue(REGISTRATION, nameof(Name), string.Empty);
            Company = iniData.GetValue(REGISTRATION, nameof(Company), string.Empty);

            if (EnvironmentType == Common.Core.CloudService.Enumerations.EnvironmentType.CloudService)
            {
                logger.Debug("Initialize Cloud-Service Licence ...");

                // The key read here is Serial, not SerialFull. The third argument of GetValue
                // serves as the fallback value.
                SerialFull = iniData.GetValue(REGISTRATION, "Serial", string.Empty);

                // A serial shorter than five characters leaves Registration null, which the next
                // check turns into an InvalidDataException. For example, Serial 12345-ABC gives
                // Registration 12345.
                if (!string.IsNullOrEmpty(SerialFull) && SerialFull.Length >= 5)
                    Registration = SerialFull.Left(5);

                if (string.IsNullOrEmpty(Registration))
                {
                    throw new InvalidDataException($"Die Registriernummer in der Lizenzdatei '{LicenceFile}' darf nicht leer sein.");
                }

                ProductName = iniData.GetValue(REGISTRATION, "Product", string.Empty);
                // ProductCode falls back to 1 here, whereas the other branch leaves it at 0 when
                // PRODUCTCODE is unset.
                ProductCode = iniData.GetValue(REGISTRATION, nameof(ProductCode), 1);

                ExtraInfoBits = iniData.GetValue(REGISTRATION, nameof(ExtraInfoBits), string.Empty);
                ConcurrentUsers = iniData.GetValue(REGISTRATION, "CopiesAllowed", 1);

                // parse globale Lizenzdatei
                if (!string.IsNullOrEmpty(GlobalLicenceFile) && File.Exists(GlobalLicenceFile))
                {
                    // Runs after the INI values are set, so a matching global entry overrides the
                    // ExtraInfoBits and ConcurrentUsers read above. The constructor has already
                    // checked that this file exists.
                    ParseGlobalLicenceFile(GlobalLicenceFile);
                }
            }
            else
            {
                logger.Debug("Initialize PrePAID/PayONCE Licence ...");
                
                // Only the process environment block is read, so ALTUSERNAME must be set for this
                // process or inherited from its parent.
                SerialFull = Environment.GetEnvironmentVariable("ALTUSERNAME", EnvironmentVariableTarget.Process);

                // The DEFAULT check comes before the length rule, so that value yields 00000
                // rather than its first five letters.
                if (!string.IsNullOrEmpty(SerialFull) &&  SerialFull.Equals(DEFAULT, StringComparison.OrdinalIgnoreCase))
                    Registration = "00000";
                else if (!string.IsNullOrEmpty(SerialFull) && SerialFull.Length >= 5)
                    Registration = SerialFull.Left(5);

                logger.Trace($"Serial found: {SerialFull}, Registration used: {Registration}");

                ProductName = Environment.GetEnvironmentVariable("PRODUCTNAME", EnvironmentVariableTarget.Process);

                string productCode = Environment.GetEnvironmentVariable("PRODUCTCODE", EnvironmentVariableTarget.Process);
                // Convert.ToInt32 throws FormatException for non-numeric text, and that exception
                // escapes the constructor; the same holds for COPIESALLOWED.
                if (!string.IsNullOrEmpty(productCode))
                    ProductCode = Convert.ToInt32(productCode);

                // Suche ExtraInfoBits
                ExtraInfoBits = Environment.GetEnvironmentVariable("EXTRAINFODEFAULT", EnvironmentVariableTarget.Process);
                // EXTRAINFODEFAULT takes precedence. EXTRAINFOBITS is consulted only when the
                // first variable is missing or empty.
                if (string.IsNullOrEmpty(ExtraInfoBits))
                    ExtraInfoBits = Environment.GetEnvironmentVariable("EXTRAINFOBITS", EnvironmentVariableTarget.Process);

                string copiesAllowedString = Environment.GetEnvironmentVariable("COPIESALLOWED", EnvironmentVariableTarget.Process);
                if (!string.IsNullOrEmpty(copiesAllowedString))
                {
                    ConcurrentUsers = Convert.ToInt32(copiesAllowedString);
                }

                // Covers both an unset COPIESALLOWED, which leaves the int default of 0, and an
                // explicit 0. Negative values are kept as given.
                if (ConcurrentUsers == 0) ConcurrentUsers = 1;
            }

            logger.Trace(this.ToString());

            // The constructor rejects None (undefined), so this always runs. The decoders throw when
            // ExtraInfoBits is missing or shorter than 32 characters.
            if (EnvironmentType != Common.Core.CloudService.Enumerations.EnvironmentType.None)
            {
                Companies = GetCompanies(ExtraInfoBits);
                // Both decoders read the same ExtraInfoBits. For example, bits decoding to
                // 2.1.3.0.2 and DH-- give ModulesAndOptions "2.1.3.0.2 DH--".
                ModulesAndOptions = $"{GetModules(ExtraInfoBits)} {GetOptions(ExtraInfoBits)}";
            }

            logger.Debug("Licence initialized.");
        }

        /// <summary>
        /// Scans the file row by row for the first row that has at least three fields and whose
        /// first field equals Registration exactly, compared case-sensitively. Only that row is
        /// applied; rows for other accounts or with fewer fields are skipped. Quotes get no special
        /// treatment, so every semicolon splits a field.
        /// </summary>
        private void ParseGlobalLicenceFile(string globalLicenceFile)
        {
            logger.Debug($"Parse Global Licence File '{globalLicenceFile}' ...");

            using (var fileReader = new StreamReader(globalLicenceFile, Encoding.Default))
            {
                using (var parser = new TextFieldParser(fileReader))
                {
                    parser.Delimiters = new string[] { ";" };
                    parser.HasFieldsEnclosedInQuotes = false;

                    string[] nextLine = null;

                    while (!parser.EndOfData)
                    {
                        nextLine = parser.ReadFields();

                        // NextLine[0] => Registration
                        // NextLine[1] => LicenseString
                        // NextLine[2] => Comment

                        if (nextLine != null && nextLine.Length >= 3)
                        {
                            if (nextLine[0] == Registration)
                            {
                                logger.Debug($"Found Entry for Account '{Registration}' in Global Licence File. LicenceString = '{nextLine[1]}'");

                                string extraInfoBits = string.Empty;
                                string users = string.Empty;

                                // Validation errors in the licence string are thrown from
                                // GetExtraInfoBits and abort construction rather than skipping the
                                // row.
                                extraInfoBits = GetExtraInfoBits(nextLine[1], out users);
                                if (!string.IsNullOrEmpty(extraInfoBits))
                                {
                                    this.ExtraInfoBits = extraInfoBits;
                                    logger.Debug($"Set ExtraInfoBits for Account '{Registration}' to '{ExtraInfoBits}'");
                                }

                                // A user count that is empty or fails IsNumeric leaves the value
                                // from the INI file in place.
                                if (!string.IsNullOrEmpty(users) && users.IsNumeric())
                                {
                                    this.ConcurrentUsers = int.Parse(users);
                                    logger.Debug($"Set Users for Account '{Registration}' to '{ConcurrentUsers}'");
                                }

                                // Stops at the first match, so later rows for the same
                                // registration are ignored.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a licence string of space-separated tokens. The text from the first C to the next
        /// space is the company count, and the text from the first U to the next space is the user
        /// count. The token after that is the five-digit modules code, and the last four characters
        /// are the options. For example, 'C2 U5 21302 DH--' gives companies 2, users 5, modules
        /// 21302 and options DH--, which BuildLicenseString turns into the flag string. The user
        /// count is returned through userString.
        /// </summary>
        private string GetExtraInfoBits(string licenseString, out string userString)
        {
            string extraInfoBits = "";

            try
            {
                // Lizenzstring hat die folgende Form 
                // NNNNN XXXX XXXX XXXX XXXX XXXX XXXX ~X~ XXXX XXXXXXXX
                // = LizenzBytes ~ EndSeriennummer ~ UserOptions ~ Betriebe

                if (licenseString.Length < 16)
                    throw new Exception($"Die angegebene Lizenz <'{licenseString}'> ist ungültig. <Es müssen mindestens 16 Zeichen sein. (Bsp: C1 U1 10000 ----)>");

                // Betriebe
                if (licenseString.IndexOf("C") < 0)
                    throw new Exception("Es muss mindestens 1 Betrieb angegeben sein. (C1)");

                // The C token must be followed by a space: as the last token, IndexOf returns -1
                // and Substring throws.
                string companiesString = licenseString.Substring(licenseString.IndexOf("C"), licenseString.Length - licenseString.IndexOf("C"));
                companiesString = companiesString.Substring(0, companiesString.IndexOf(" "));
                companiesString = companiesString.Replace("C", "");

                // Benutzeranzahl_string
                if (licenseString.IndexOf("U") < 0)
                    throw new Exception("Es muss mindestens 1 Benutzer angegeben sein. (U1)");

                string localUserString = licenseString.Substring(licenseString.IndexOf("U"), licenseString.Length - licenseString.IndexOf("U"));
                localUserString = localUserString.Substring(0, localUserString.IndexOf(" "));
                localUserString = localUserString.Replace("U", "");
                // U0 is accepted and stands for 250 users.
                if (localUserString.Equals("0", StringComparison.OrdinalIgnoreCase))
                    localUserString = "250";
                userString = localUserString;

                // Ausbaustufe_string
                string modulesString = licenseString.Substring(licenseString.IndexOf("U"), licenseString.Length - licenseString.IndexOf("U"));
                // Skips the U token and its space, and the next step cuts at the following space,
                // leaving the token right after the user count.
                modulesString = modulesString.Substring(modulesString.IndexOf(" ") + 1, modulesString.Length - modulesString.IndexOf(" ") - 1);
                modulesString = modulesString.Substring(0, modulesString.IndexOf(" "));

                // Optionen
                string optionen = licenseString.Substring(licenseString.Length - 4, 4);

                if (companiesString.Length == 0)
                    throw new ArgumentException("Es muss mindestens 1 Betrieb angegeben sein. (C1)");

                if (localUserString.Length == 0)
                    throw new ArgumentException("Es muss mindestens 1 Benutzer angegeben sein. (U1)");

                // Capped at 255 because BuildLicenseString stores the company count in eight bits.
                if (Convert.ToInt32(companiesString) > 255)
                    throw new ArgumentException("Die maximale Anzahl der Betriebe ist 255. Es wurden '" + companiesString + "' Betriebe angegeben.");

                if (Convert.ToInt32(localUserString) <= 0)
                    throw new ArgumentException("Es muss mindestens 1 Benutzer angegeben sein. (U1). Es wurden '" + localUserString + "' Benutzer angegeben.");

                if (modulesString.Length != 5)
                    throw new ArgumentException("Es wurde eine ungültige Ausbaustufe angegeben. '" + modulesString + "'.");

                // Each digit of the modules code is checked by position: digit 0 from 1 to 3,
                // digit 1 up to 2, digit 2 up to 3, digit 3 exactly 0 and digit 4 up to 3. A
                // non-digit character makes Convert.ToInt32 throw FormatException.
                if (Convert.ToInt32(modulesString.Substring(0, 1)) <= 0)
                    throw new Exception($"Die Ausbaustufe für die Abrechnung muss mindestens 1 sein.");

                if (Convert.ToInt32(modulesString.Substring(0, 1)) > 3)
                    throw new Exception($"Die Ausbaustufe für die Abrechnung kann maximal 3 sein.");

                if (Convert.ToInt32(modulesString.Substring(1, 1)) > 2)
                    throw new Exception($"Die Ausbaustufe für die Terminplanung kann maximal 2 sein.");

                if (Convert.ToInt32(modulesString.Substring(2, 1)) > 3)
                    throw new Exception($"Die Ausbaustufe für die Provisionsabrechnung / Leistungserfassung kann maximal 3 sein.");

                if (Convert.ToInt32(modulesString.Substring(3, 1)) != 0)
                    throw new Exception($"Die Ausbaustufe für die Dokumentation (x-DOC Client) muss 0 sein.");

                if (Convert.ToInt32(modulesString.Substring(4, 1)) > 3)
                    throw new Exception($"Die Ausbaustufe für die Fibu-Schnittstelle kann maximal 3 sein.");

                if (optionen.Length != 4)
                    throw new Exception("Es wurden ungültige Optionen angegeben. '" + optionen + "'.");

                // The check passes as long as any one of D, H, M, E or - appears among the four
                // characters.
                if (!optionen.Contains("D") &&
                    !optionen.Contains("H") &&
                    !optionen.Contains("M") &&
                    !optionen.Contains("E") &&
                    !optionen.Contains("-"))
                {
                    throw new ArgumentException("Es wurden ungültige Optionen angegeben. '" + optionen + "'. (Gültige Zeichen '-DHME')");
                }

                // -- Lizenzstring erstellen
                extraInfoBits = BuildLicenseString(companiesString, localUserString, modulesString, optionen);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return extraInfoBits;
        }

        /// <summary>
        /// Produces the flag string that GetModules, GetOptions and GetCompanies decode. Positions
        /// 0 to 3 are 0, and 4 to 6 fill thermometer-style from modules digit 0, so a value of 2
        /// gives 110. Position 7 is M, 8 and 9 come from digit 1, 10 is 0 and 11 is H. Positions 12
        /// to 14 come from digit 2, 15 is E, 16 to 18 come from digit 4 and 19 is D. Positions 20
        /// to 23 are 0, and 24 to 31 hold the company count. Digit 3 is not encoded.
        /// </summary>
        private string BuildLicenseString(string companies, string users, string modules, string options)
        {
            string result = "";

            try
            {
                // These four leading zeros fill positions 0 to 3, which no decoder reads.
                result = "0000";

                // 00000 - 3 : Adressen_Usertyp
                if (Convert.ToInt32(modules.Substring(0, 1)) >= 1)
                    result += "1";
                else
                    result += "0";

                // 00001 - 3 : Export-Import neu
                if (Convert.ToInt32(modules.Substring(0, 1)) >= 2)
                    result += "1";
                else
                    result += "0";

                // 00002 - 3
                if (Convert.ToInt32(modules.Substring(0, 1)) >= 3)
                    result += "1";
                else
                    result += "0";

                // 00003 - 3 : ISDN
                if (options.Contains("M"))
                    result += "1";
                else
                    result += "0";

                // 00004 - 3 : Terminplanung
                if (Convert.ToInt32(modules.Substring(1, 1)) >= 1)
                    result += "1";
                else
                    result += "0";

                // 00005 - 3
                if (Convert.ToInt32(modules.Substring(1, 1)) >= 2)
                    result += "1";
                else
                    result += "0";

                // 00006
                result += "0";

                // 00007 - 3 : HBCI
                if (options.Contains("H"))
                    result += "1";
                else
                    result += "0";

                // 00008 - 3 : Abrechnung_Ausbaustufe
                if (Convert.ToInt32(modules.Substring(2, 1)) >= 1)
                    result += "1";
                else
                    result += "0";

                // 00009 - 3
                if (Convert.ToInt32(modules.Substring(2, 1)) >= 2)
                    result += "1";
                else
                    result += "0";

                // 0000A - 3
                if (Convert.ToInt32(modules.Substring(2, 1)) >= 3)
                    result += "1";
                else
                    result += "0";

                // 0000B - 3 : Export-Import integriert
                if (options.Contains("E"))
                    result += "1";
                else
                    result += "0";

                // 0000C - 3 : FIBU-Ausbaustufe
                if (Convert.ToInt32(modules.Substring(4, 1)) >= 1)
                    result += "1";
                else
                    result += "0";

                // 0000D - 3
                if (Convert.ToInt32(modules.Substring(4, 1)) >= 2)
                    result += "1";
                else
                    result += "0";

                // 0000E - 3
                if (Convert.ToInt32(modules.Substring(4, 1)) >= 3)
                    result += "1";
                else
                    result += "0";

                // 0000F - 3 : Doc-Server
                if (options.Contains("D"))
                    result += "1";
                else
                    result += "0";

                // 000010 - 3
                result += "0000";

                // 000015 - 3 : Betriebe_Max

                string companiesBin = Convert.ToString(Convert.ToInt32(companies), 2);

                // The binary digits are reversed so the least significant bit lands at position
                // 24, matching the weights 1 to 128 in GetCompanies. For example, 6 is 110 in
                // binary, reversed to 011 and padded to 01100000.
                result += ReverseString(companiesBin);

                // Pads the company field to eight bits, giving a total length of 32 for counts up
                // to 255.
                for (int i = companiesBin.Length; i < 8; i++)
                    result += "0";
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Recursively moves the first character to the end. Empty and single-character strings are
        /// returned unchanged.
        /// </summary>
        private string ReverseString(string text)
        {
            if (text.Length == 1 || string.IsNullOrEmpty(text))
                return text;
            else
                return ReverseString(text.Substring(1)) + text.Substring(0, 1);
        }

        /// <summary>
        /// Reads positions 24 to 31 as a little-endian binary number, each '1' adding its weight
        /// from 1 to 128, so the result lies between 0 and 255. For example, 01100000 there gives 2
        /// + 4 = 6. Any failure, including a null, empty or too-short input, is rethrown wrapped in
        /// InvalidOperationException.
        /// </summary>
        private int GetCompanies(string extraInfoBits)
        {
            int result = 0;

            try
            {
                if (string.IsNullOrEmpty(extraInfoBits))
                    throw new ArgumentNullException(nameof(extraInfoBits));

                if (extraInfoBits.Length < 32)
                {
                    throw new ArgumentException($"Die Länge '{extraInfoBits.Length}' der Lizenz ist ungültig.");
                }

                if (extraInfoBits.Substring(24, 1) == "1") result += 1;
                if (extraInfoBits.Substring(25, 1) == "1") result += 2;
                if (extraInfoBits.Substring(26, 1) == "1") result += 4;
                if (extraInfoBits.Substring(27, 1) == "1") result += 8;
                if (extraInfoBits.Substring(28, 1) == "1") result += 16;
                if (extraInfoBits.Substring(29, 1) == "1") result += 32;
                if (extraInfoBits.Substring(30, 1) == "1") result += 64;
                if (extraInfoBits.Substring(31, 1) == "1") result += 128;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error while calculating Companies.", ex);
            }

            return result;
        }

        /// <summary>
        /// Counts the '1' flags in each group (positions 4-6, 8-9, 12-14 and 16-18) to recover the
        /// level digits. It always writes 0 for the fourth level, which BuildLicenseString never
        /// encodes. For example, flags 110, 10, 111 and 110 give 2.1.3.0.2.
        /// </summary>
        private string GetModules(string extraInfoBits)
        {
            string result = string.Empty;

            try
            {
                int i_Usertyp = 0;
                int i_Terminplanung = 0;
                int i_Abrechnungsstufe = 0;
                int i_FIBUStufe = 0;

                if (string.IsNullOrEmpty(extraInfoBits))
                    throw new ArgumentNullException(nameof(extraInfoBits));

                if (extraInfoBits.Length < 32)
                {
                    throw new ArgumentException($"Die Länge '{extraInfoBits.Length}' der Lizenz ist ungültig.");
                }

                if (extraInfoBits.Substring(4, 1) == "1") i_Usertyp += 1;
                if (extraInfoBits.Substring(5, 1) == "1") i_Usertyp += 1;
                if (extraInfoBits.Substring(6, 1) == "1") i_Usertyp += 1;

                if (extraInfoBits.Substring(8, 1) == "1") i_Terminplanung += 1;
                if (extraInfoBits.Substring(9, 1) == "1") i_Terminplanung += 1;

                if (extraInfoBits.Substring(12, 1) == "1") i_Abrechnungsstufe += 1;
                if (extraInfoBits.Substring(13, 1) == "1") i_Abrechnungsstufe += 1;
                if (extraInfoBits.Substring(14, 1) == "1") i_Abrechnungsstufe += 1;

                if (extraInfoBits.Substring(16, 1) == "1") i_FIBUStufe += 1;
                if (extraInfoBits.Substring(17, 1) == "1") i_FIBUStufe += 1;
                if (extraInfoBits.Substring(18, 1) == "1") i_FIBUStufe += 1;

                result = $"{i_Usertyp}.{i_Terminplanung}.{i_Abrechnungsstufe}.{"0"}.{i_FIBUStufe}";
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error while building ModulesString.", ex);
            }

            return result;
        }

        /// <summary>
        /// Collects the letters D (position 19), H (11), M (7) and E (15) in that fixed order and
        /// pads with dashes to four characters, so bits for D and M give DM--. Because of the fixed
        /// order, input options HD-- come back as DH--.
        /// </summary>
        private string GetOptions(string extraInfoBits)
        {
            string result = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(extraInfoBits))
                    throw new ArgumentNullException(nameof(extraInfoBits));

                if (extraInfoBits.Length < 32)
                {
                    throw new ArgumentException($"Die Länge '{extraInfoBits.Length}' der Lizenz ist ungültig.");
                }

                if (extraInfoBits.Substring(19, 1) == "1") result += "D";
                else result = result ?? "";

                if (extraInfoBits.Substring(11, 1) == "1") result += "H";
                else result = result ?? "";

                if (extraInfoBits.Substring(7, 1) == "1") result += "M";
                else result = result ?? "";

                if (extraInfoBits.Substring(15, 1) == "1") result += "E";
                else result = result ?? "";

                if (result.Length == 0) result = "----";
                else if (result.Length == 1) result += "---";
                else if (result.Length == 2) result += "--";
                else if (result.Length == 3) result += "-";
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error while building OptionsString", ex);
            }

            return result;
        }

        #endregion Private Methods
    }
}
