using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Domain = System.DirectoryServices.ActiveDirectory.Domain;

using AccountInfo = sytevel.Service.Core.CloudService.Model.AccountInfo;
using Settings = sytevel.Config.Service.Core.CloudService.Settings;

using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Extensions;

namespace sytevel.Service.Core.CloudService
{
    /// <summary>
    /// Hilfsklasse zur Ermittlung diverser Parameter der aktuellen Umgebung
    /// </summary>
    public static class CurrentEnvironment
    {
        /// <summary>
        /// Static helper; every member below resolves the environment type lazily on first use, and
        /// most cloud-only getters throw InvalidOperationException outside a cloud-service
        /// environment.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const string REGISTRATION = "Registration";
        private static EnvironmentType currentEnvironmentType;
        private static Dictionary<string, IAccountInfo> accountInfos;

        /// <summary>
        /// Liefert den aktuellen Umgebungstyp
        /// </summary>
        public static EnvironmentType EnvironmentType
        {
            get
            {
                // None (undefined) doubles as the "not yet computed" marker, so a detection result of
                // None (unknown MODEL value) is recomputed on every access instead of being
                // cached.
                if (currentEnvironmentType == EnvironmentType.None)
                {
                    currentEnvironmentType = GetEnvironmentType();
                }

                return currentEnvironmentType;
            }
        }

        /// <summary>
        /// Liefert die Account-Informationen zur angegebenen Registrierung
        /// </summary>
        /// <param name="registration">Registrierung, zu der die Informationen bezogen werden sollen</param>
        /// <returns>Die gefunden Account-Informationen</returns>
        public static IAccountInfo GetAccountInfo(string registration)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));

            // Gecachte Account-Informationen liefern; wenn nicht gefunden, dann ermitteln
            IAccountInfo result = null;

            // Lazy creation is not locked, so two threads arriving first can each create a
            // dictionary and one cache is lost; the later lock only guards Add.
            if (accountInfos == null)
            {
                accountInfos = new Dictionary<string, IAccountInfo>();
            }

            // Falls CloudService-Umgebung, dann aktuellen Anwender prüfen
            if ((EnvironmentType == EnvironmentType.CloudService) && CurrentUserInfo.Current.IsCloudServiceUser())
            {
                // Permission check runs before the cache lookup, so cached entries are still
                // verified for the current cloud user on every call.
                CurrentUserInfo.Current.VerifyAccountPermissions(registration, true);
            }

            lock (accountInfos)
            if (!accountInfos.TryGetValue(registration, out result))
            {
                // The cache key is result.Registration, not the argument, so a caller passing a
                // differently formatted registration misses the cache each time.
                result = new AccountInfo(registration);
                
                // Nur neu erzeugte Meta-Informationen in den Cache eintragen
                if (!accountInfos.ContainsKey(result.Registration))
                {
                    // ContainsKey and Add both run under the lock held for the lookup.
                    lock (accountInfos)
                    {
                        accountInfos.Add(result.Registration, result);
                    }
                }
            }

            return result;
        }

        internal static void RemoveAccountInfo(IAccountInfo accountInfo)
        {
            // Assumes GetAccountInfo has run at least once; otherwise accountInfos is null and
            // Remove throws.
            accountInfos.Remove(accountInfo.Registration);
        }

        /// <summary>
        /// Ermittelt, ob es sich um einen öffentlichen Datenbank-Alias handelt
        /// </summary>
        /// <param name="alias">Der zu prüfende Alias-Name</param>
        /// <returns>Wahr, wenn es sich um einen für öffentliche Datenbanken reservierten Namen handelt</returns>
        public static bool IsPublicDatabaseAlias(string alias)
        {
            if (EnvironmentType != EnvironmentType.CloudService)
            {
                throw new InvalidOperationException(String.Format("Diese Methode kann nur in einer Cloud-Service Umgebung verwendet werden."));
            }

            // Aliases are a semicolon-separated list compared case-sensitively, e.g. "PUB;DEMO"
            // matches "PUB" but not "pub"; an empty setting yields one empty entry.
            var result = (new Settings().PublicDatabaseAliases.Split(';').ToList().Contains(alias));

            return result;
        }

        public static string GetDomainName()
        {
            if (EnvironmentType != EnvironmentType.CloudService)
            {
                throw new InvalidOperationException(String.Format("Diese Methode kann nur in einer Cloud-Service Umgebung verwendet werden."));
            }

            return new Settings().Domain;
        }

        public static string GetAppWindowTitle()
        {
            var result = string.Empty;

            // Fenster-Titelinformation nur Cloud-Service ermitteln
            if (EnvironmentType == EnvironmentType.CloudService)
            {
                // Prüfen, ob Lizenzdatei für progressive Auslieferung existiert
                if (!File.Exists(GetLicenceFile()))
                {
                    throw new FileNotFoundException(String.Format("Die Lizenzdatei '{0}' existiert nicht.", GetLicenceFile()), GetLicenceFile());
                }

                var parser = new IniParser.FileIniDataParser();
                // Duplicate keys are allowed so a licence file with repeated entries still parses
                // rather than throwing.
                parser.Parser.Configuration.AllowDuplicateKeys = true;

                var iniData = parser.ReadFile(GetLicenceFile(), System.Text.Encoding.Default);

                var serial = iniData.GetValue(REGISTRATION, "Serial", String.Empty);
                var product = iniData.GetValue(REGISTRATION, "Product", String.Empty);

                // Trailing spaces separate this prefix from the rest of the window title, e.g.
                // "[12345-X] Product    ".
                result = $"[{serial}] {product}    ";
            }

            return result;
        }

        internal static string GetGlobalLicenceFile()
        {
            return new Settings().GlobalLicenceFile;
        }

        internal static string GetLicenceFile()
        {
            // For cloud-service the configured path is returned unchecked; only
            // progressive-release and web-service fall back and require existence.
            var result = Environment.ExpandEnvironmentVariables(new Settings().LicenceFile);

            if ((EnvironmentType == EnvironmentType.PayONCE) || (EnvironmentType == EnvironmentType.PrePAID))
            {
                // Only the file name survives into the fallback locations; the configured
                // directory is dropped.
                var filename = Path.GetFileName(result);

                if (!File.Exists(result))
                {
                    var folder = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    var userProfileFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Windows");

                    // Prüfen, ob RemoteDesktopSessionHost (Windows Server) vorhanden ist
                    if (RemoteDesktopServicesHelper.IsRemoteDesktopSessionHost())
                    {
                        // Sonderfall: Wenn RemoteDesktopSessionHost (also Windows Server), dann Lizenzdatei im Profilpfad des Benutzers betrachten
                        result = Path.Combine(userProfileFolder, filename);
                    }

                    // Also reached when not a session host, since result still holds the missing
                    // configured path.
                    if (!File.Exists(result))
                    {
                        // Ansonsten normal das Windows Verzeichnis prüfen
                        result = Path.Combine(folder, filename);
                    }
                }

                // Prüfen, ob Lizenz-Datei existiert
                if (!File.Exists(result))
                {
                    throw new FileNotFoundException($"Die Lizenzdatei '{result}' existiert nicht.");
                }
            }

            return result;
        }

        internal static string GetIniFile()
        {
            var config = new Settings();
            var result = Environment.ExpandEnvironmentVariables(config.IniFile);

            if ((EnvironmentType == EnvironmentType.PayONCE) || (EnvironmentType == EnvironmentType.PrePAID))
            {
                // Unlike GetLicenceFile, the file name comes from the unexpanded setting, so
                // environment variables in the name part stay unexpanded here.
                var filename = Path.GetFileName(config.IniFile);

                if (!File.Exists(result))
                {
                    var folder = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    var userProfileFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Windows");

                    // Prüfen, ob RemoteDesktopSessionHost (Windows Server) vorhanden ist
                    if (RemoteDesktopServicesHelper.IsRemoteDesktopSessionHost())
                    {
                        // Sonderfall: Wenn RemoteDesktopSessionHost (also Windows Server), dann INI-Datei im Profilpfad des Benutzers betrachten
                        result = Path.Combine(userProfileFolder, filename);
                    }

                    if (!File.Exists(result))
                    {
                        // Ansonsten normal das Windows Verzeichnis prüfen
                        result = Path.Combine(folder, filename);
                    }
                }

                // Prüfen, ob INI-Datei existiert
                if (!File.Exists(result))
                {
                    throw new FileNotFoundException($"Die Konfigurationsdatei '{result}' existiert nicht.");
                }
            }

            return result;
        }

        internal static string GetProgressiveReleaseName()
        {
            if (EnvironmentType != EnvironmentType.CloudService)
            {
                throw new InvalidOperationException(String.Format("Diese Methode kann nur in einer Cloud-Service Umgebung verwendet werden."));
            }

            return new Settings().ProgressiveRelease;
        }

        [Obsolete("Use GetLegacyReleaseName instead")]
        internal static string GetDefaultReleaseName()
        {
            if (EnvironmentType != EnvironmentType.CloudService)
            {
                throw new InvalidOperationException(String.Format("Diese Methode kann nur in einer Cloud-Service Umgebung verwendet werden."));
            }

            return new Settings().DefaultRelease;
        }

        internal static string GetLegacyReleaseName()
        {
            if (EnvironmentType != EnvironmentType.CloudService)
            {
                throw new InvalidOperationException(String.Format("Diese Methode kann nur in einer Cloud-Service Umgebung verwendet werden."));
            }

            return new Settings().LegacyRelease;
        }

        private static EnvironmentType GetEnvironmentType()
        {
            // Domain is read up front but only compared in the FLAT model.
            string domainName = new Settings().Domain;

            EnvironmentType result = EnvironmentType.None;

            // Umgebungsvariable abfragen
            string model = Environment.GetEnvironmentVariable("MODEL", EnvironmentVariableTarget.Process);

            if (String.IsNullOrEmpty(model))
            {
                // No MODEL variable means PAYONCE, i.e. progressive release.
                model = "PAYONCE";
            }

            // Model names are compared ordinally and case-sensitively; "flat" falls through and
            // leaves None.
            if (model.Equals("FLAT", StringComparison.Ordinal))
            {
                // GetCurrentDomain throws when the machine is not joined to a domain; the helper
                // returns null in that case.
                var currentDomainName = GetCurrentDomainName();
                if ((currentDomainName != null) &&
                    string.Equals(currentDomainName, domainName, StringComparison.OrdinalIgnoreCase))
                {
                    result = EnvironmentType.CloudService;
                }
                else
                {
                    result = EnvironmentType.PayONCE;
                }
            }
            else if (model.Equals("PAYONCE", StringComparison.Ordinal))
            {
                result = EnvironmentType.PayONCE;
            }
            else if (model.Equals("WINDOT", StringComparison.Ordinal))
            {
                result = EnvironmentType.PrePAID;
            }

            logger.Trace("CurrentEnvironment: {0}", result);

            return result;
        }

        private static string GetCurrentDomainName()
        {
            try
            {
                using (var domain = Domain.GetCurrentDomain())
                {
                    return domain.Name;
                }
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {
                return null;
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Ermittelt den aktuellen EnvironmentType
        /// </summary>
        public static void UpdateEnvironmentType()
        {
            // Forces re-detection, e.g. after MODEL was changed in the process environment.
            var current = currentEnvironmentType;
            currentEnvironmentType = GetEnvironmentType();

            logger.Trace($"EnvironmentType updated from '{current}' to '{EnvironmentType}'.");
        }

        /// <summary>
        /// Liefert die Registrierungsnummer des aktuellen Anwenders/PC.
        /// In einer Cloud-Service Umgebung drückt die Registrierung die Abgrenzung zwischen verschiedenen Praxen/Firmen aus
        /// </summary>
        /// <returns>Die zur aktuellen Umgebung gehörige Registrierungsnummer</returns>
        public static string GetRegistration()
        {
            string result = string.Empty;

            if (EnvironmentType == EnvironmentType.CloudService)
            {
                // Prüfen, ob eine Lizenzdatei konfiguriert ist
                var licenceFile = GetLicenceFile();
                if (string.IsNullOrEmpty(licenceFile))
                {
                    throw new ArgumentNullException(String.Format("Der Wert für die Lizendatei darf nicht leer sein."));
                }

                // Prüfen, ob die Lizenzdatei auch existiert
                if (!File.Exists(licenceFile))
                {
                    throw new FileNotFoundException($"Die Lizenzdatei '{licenceFile}' existiert nicht.");
                }

                var parser = new IniParser.FileIniDataParser();
                parser.Parser.Configuration.AllowDuplicateKeys = true;

                var iniData = parser.ReadFile(licenceFile, System.Text.Encoding.Default);

                var factoryCode = iniData.GetValue(REGISTRATION, "Serial", string.Empty);

                // Prüfen, ob Seriennummer übergeben wurde
                if (string.IsNullOrEmpty(factoryCode))
                {
                    throw new InvalidDataException($"Die Seriennumer in der Lizenzdatei '{licenceFile}' darf nicht leer sein.");
                }

                // Only the first five characters count; e.g. serial "12345-ABC" gives "12345". A
                // non-numeric prefix leaves result empty and triggers the final exception.
                if (!String.IsNullOrEmpty(factoryCode) && factoryCode.Length >= 5 && factoryCode.Left(5).IsNumeric())
                {
                    result = factoryCode.Left(5);
                }
                
            }
            else
            {
                // Registrierungsnummer aus der Umgebungsvariable auslesen
                var registrationEnvironmentVariable = System.Environment.GetEnvironmentVariable("ALTUSERNAME", EnvironmentVariableTarget.Process);

                // "DEFAULT" in any casing maps to the demo registration "00000".
                if (!string.IsNullOrEmpty(registrationEnvironmentVariable) && registrationEnvironmentVariable.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase))
                {
                    result = "00000";
                }
                else if (!String.IsNullOrEmpty(registrationEnvironmentVariable) && registrationEnvironmentVariable.Length >= 5)
                {
                    // Unlike the cloud path, the prefix is not checked for digits, e.g. "ABCDEF"
                    // yields "ABCDE"; values shorter than five characters fall back to "00000".
                    result = registrationEnvironmentVariable.Left(5);
                }
                else // Fallback: wenn nichts in der Umgebungsvariable, dann DEMO (00000)
                {
                    result = "00000";
                }

                logger.Trace("Serial found: {0}, Registration used: {1}", registrationEnvironmentVariable, result);
            }

            // Ergebnis abschließend prüfen
            if (string.IsNullOrEmpty(result))
            {
                // Reachable only from the cloud-service branch; the other branch always sets a
                // five-character value.
                throw new InvalidOperationException($"Die Registriernummer konnte nicht ermittelt werden.");
            }

            return result;
        }
    }
}
