/*
 * Builds the account context for one registration number. In the CloudService environment the
 * constructor reads the user's home directory, display name and release from Active Directory, and
 * finds the licence and ini files in the home directory's Windows subfolder. In every other
 * environment it takes those paths from CurrentEnvironment. Both branches point the process-wide
 * adsini_path variable at a configuration folder. Licence info, configuration settings, direction
 * center, e-mail address and group flags are built on first access and cached in fields.
 * ConnectAppDirectory and ConnectDataDirectory remap drive letters to the account's shares,
 * dropping mismatched mappings first. The SendMail methods hand a CloudServiceMailMessage to SMTP,
 * and Dispose unregisters the instance from CurrentEnvironment.
 */
using NLog;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Net.Mail;
using System.ServiceModel;
using System;
using System.Diagnostics;
using static System.Environment;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;
using sytevel.Common.Core.Win32;
using DirectoryServices = sytevel.Common.Core.DirectoryServices;
using Settings = sytevel.Config.Service.Core.CloudService.Settings;

namespace sytevel.Service.Core.CloudService.Model
{
    /// <summary>
    /// Hidden from IntelliSense by EditorBrowsable(Never). Construction does all the file, Active
    /// Directory and environment-variable work, so creating an instance can throw or change process
    /// state.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class AccountInfo : IAccountInfo
    {
        #region fields

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing caches for the lazy properties below; Dispose resets them to null, so a later
        /// access rebuilds them.
        /// </summary>
        private ILicenceInfo licenceInfo;
        private IConfigurationSettings configurationSettings;
        private string emailAddress;

        /// <summary>
        /// Tri-state caches: null means Active Directory has not been asked yet, and once set the
        /// answer is kept for the lifetime of this instance, even if group membership changes.
        /// </summary>
        private bool? isMemberOfMailversand;
        private bool? isMemberOfCodierbelegRechenzentrum;
        private bool? isMemberOfAbrechnungsdienst;

        private IDirectionCenter directionCenter;

        #endregion

        #region constructors

        /// <summary>
        /// Throws if the registration is null, empty or fails validation, and in CloudService also
        /// if the licence or ini file is missing or no release group matches.
        /// </summary>
        public AccountInfo(string registration)
        {
            Init(registration);
        }

        #endregion

        #region properties

        public string Registration { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Example: Registration "1234" and DisplayName "Ann" give "(1234) Ann"; with a null
        /// DisplayName the text "(1234) " is trimmed to "(1234)". Returns null while Registration
        /// is empty.
        /// </summary>
        public string Caption
        {
            get
            {
                if (!string.IsNullOrEmpty(Registration))
                {
                    return $"({Registration}) {DisplayName}".Trim();
                }

                return null;
            }
        }

        /// <summary>
        /// Only the CloudService branch of Init assigns this; elsewhere it stays null, which also
        /// feeds into GetGlobalDirectionCenterFile and ConnectAppDirectory.
        /// </summary>
        public string Release { get; private set; }

        public string IniFile { get; private set; }

        public string LicenceFile { get; private set; }

        /// <summary>
        /// Nothing is cached while LicenceFile is empty, so the getter returns null and tries again
        /// on the next access.
        /// </summary>
        public ILicenceInfo LicenceInfo
        {
            get
            {
                if (licenceInfo == null)
                {   
                    if (!string.IsNullOrEmpty(LicenceFile))
                    {
                        licenceInfo = new LicenceInfo(CurrentEnvironment.EnvironmentType, LicenceFile, CurrentEnvironment.GetGlobalLicenceFile());
                    }
                }

                return licenceInfo;
            }
        }

        /// <summary>
        /// Same lazy pattern as LicenceInfo: built from IniFile on first access, null while IniFile
        /// is empty.
        /// </summary>
        public IConfigurationSettings ConfigurationSettings
        {
            get
            {
                if (configurationSettings == null)
                {
                    if (!string.IsNullOrEmpty(IniFile))
                    {
                        configurationSettings = new ConfigurationSettings(IniFile);
                    }
                }

                return configurationSettings;
            }
        }

        public string HomeDirectory { get; private set; }

        /// <summary>
        /// Only a non-empty result is cached; an account without an address triggers a new
        /// directory lookup on every access.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                if (string.IsNullOrEmpty(emailAddress))
                {
                    emailAddress = GetEmailAddress();
                }

                return emailAddress;
            }
        }

        public bool IsMemberOfMailversand
        {
            get
            {
                if (isMemberOfMailversand == null)
                {
                    // Settings are read fresh and the group list is split on ';' with empty
                    // entries dropped, e.g. "A;;B" gives ["A","B"]; membership in any one of them
                    // is enough.
                    var settings = new Settings();
                    var groups = settings.MailversandGroup.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    isMemberOfMailversand = DirectoryServices.ActiveDirectoryHelper.IsMemberOfAny(Registration, groups);
                }

                return isMemberOfMailversand.Value;
            }
        }

        public bool IsMemberOfCodierbelegRechenzentrum
        {
            get
            {
                if (isMemberOfCodierbelegRechenzentrum == null)
                {
                    var settings = new Settings();
                    var groups = settings.CodierbelegRechenzentrumGroup.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    isMemberOfCodierbelegRechenzentrum = DirectoryServices.ActiveDirectoryHelper.IsMemberOfAny(Registration, groups);
                }

                return isMemberOfCodierbelegRechenzentrum.Value;
            }
        }

        public bool IsMemberOfAbrechnungsdienst
        {
            get
            {
                if (isMemberOfAbrechnungsdienst == null)
                {
                    var settings = new Settings();
                    // Unlike the two flags above, this setting is treated as a single group name
                    // and is not split.
                    isMemberOfAbrechnungsdienst = DirectoryServices.ActiveDirectoryHelper.IsMemberOf(Registration, settings.AbrechnungsdienstGroup);
                }

                return isMemberOfAbrechnungsdienst.Value;
            }
        }

        #endregion

        #region public API methods

        /// <summary>
        /// The first access needs Release when in CloudService, because the template file name is
        /// built from it. If the template is missing, the exception leaves the field null, so the
        /// next access tries again.
        /// </summary>
        public IDirectionCenter DirectionCenter
        {
            get
            {
                if (directionCenter == null)
                {
                    directionCenter = new DirectionCenter(LicenceFile, GetGlobalDirectionCenterFile());
                }

                return directionCenter;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Runs once from the constructor and fixes Registration, the file paths and, in
        /// CloudService, the home directory, display name and release.
        /// </summary>
        private void Init(string registration)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));

            // The boolean result is discarded; with throwOnException set, the call is relied on to
            // reject an invalid number by throwing.
            registration.IsValidRegistrationNo(throwOnException: true);

            var settings = new Settings();

            // Only the file names are kept from the configured paths. In the CloudService branch
            // they are re-rooted, e.g. a configured "C:\cfg\a.ini" becomes
            // HomeDirectory\Windows\a.ini.
            var iniFile = Path.GetFileName(settings.IniFile);
            var licenceFile = Path.GetFileName(settings.LicenceFile);

            if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService && !string.IsNullOrEmpty(registration))
            {
                Registration = registration;

                // Must be set before the two Path.Combine calls below, which depend on it.
                HomeDirectory = GetHomeDirectory();

                LicenceFile = Path.Combine(HomeDirectory, "Windows", licenceFile);
                IniFile = Path.Combine(HomeDirectory, "Windows", iniFile);

                // Checking both files here makes a broken account fail at construction rather than
                // later, when LicenceInfo or ConfigurationSettings are first read.
                if (!File.Exists(LicenceFile))
                {
                    throw new FileNotFoundException($"Die Lizenzdatei '{LicenceFile}' existiert nicht.");
                }

                if (!File.Exists(IniFile))
                {
                    throw new FileNotFoundException($"Die Konfigurationsdatei '{IniFile}' existiert nicht.");
                }

                // Looks the account up by SAM account name in the current domain; if it is not
                // found, DisplayName stays null and Caption falls back to "(registration)".
                using (var context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, CurrentEnvironment.GetDomainName()))
                using (var userPrincipal = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, System.DirectoryServices.AccountManagement.IdentityType.SamAccountName, Registration))
                {
                    if (userPrincipal != null)
                    {
                        DisplayName = userPrincipal.DisplayName;
                    }
                }

                // GetRelease throws when the account is in no release group, so such a
                // registration cannot be constructed in CloudService.
                Release = GetRelease();

                // The directory comes from CurrentEnvironment's ini path. The Windows folder
                // replaces it only for cloud-admin users or inside a WCF operation call; otherwise
                // the missing path is passed on unchanged.
                var adsIniPath = Path.GetDirectoryName(CurrentEnvironment.GetIniFile());

                //if the ini directory does not exist use windows dir
                if (!System.IO.Directory.Exists(adsIniPath))
                {
                    if (CurrentUserInfo.Current.IsCloudServiceAdminUser() || OperationContext.Current != null)
                    {
                        adsIniPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    }

                }

                SetAdsConfigurationFilePath(adsIniPath);
            }
            else
            {
                // Non-cloud branch: paths come straight from the environment with no existence
                // checks, and HomeDirectory, DisplayName and Release are left unset.
                LicenceFile = CurrentEnvironment.GetLicenceFile();
                IniFile = CurrentEnvironment.GetIniFile();
                Registration = registration;

                SetAdsConfigurationFilePath(Path.GetDirectoryName(IniFile));
            }

            logger.Debug("licenceFile used: '{0}'", LicenceFile);
            logger.Debug("configurationFile used: '{0}'", IniFile);
        }

        /// <summary>
        /// Returns an empty string before Registration is set, which keeps Active Directory from
        /// being queried with an empty name.
        /// </summary>
        private string GetHomeDirectory()
        {
            if (string.IsNullOrEmpty(Registration))
            {
                return string.Empty;
            }

            return DirectoryServices.ActiveDirectoryHelper.GetHomeDirectory(Registration);
        }

        private string GetEmailAddress()
        {
            if (string.IsNullOrEmpty(Registration))
            {
                return string.Empty;
            }

            return DirectoryServices.ActiveDirectoryHelper.GetEmailAddress(Registration);
        }

        /// <summary>
        /// The checks run in order and the first match wins. An account in both the progressive and
        /// default release groups gets the default release if it is also in an exclude group, and
        /// the legacy release if it is in a force-legacy group. With none of these, the progressive
        /// group takes precedence over the default group.
        /// </summary>
        private string GetRelease()
        {
            var release = string.Empty;

            if (!string.IsNullOrEmpty(Registration))
            {
                var settings = new Settings();

                // Release group names are built as "Ausgabe " followed by the configured release
                // value.
                string progressiveReleaseGroup = $"Ausgabe {settings.ProgressiveRelease}";

                string defaultReleaseGroup = $"Ausgabe {settings.DefaultRelease}";

                string legacyReleaseGroup = $"Ausgabe {settings.LegacyRelease}";

                //"XXXX-USERS"
                var codeInGroup = $"{Registration}-USERS";

                var forceLegacyReleaseGroupNames = settings.ForceLegacyReleaseGroups.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                var progressiveReleaseExcludeGroups = settings.ProgressiveReleaseExcludeGroups.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (DirectoryServices.ActiveDirectoryHelper.IsMemberOfAny(codeInGroup, forceLegacyReleaseGroupNames) && DirectoryServices.ActiveDirectoryHelper.IsMemberOf(codeInGroup, defaultReleaseGroup))
                {
                    release = settings.LegacyRelease;

                    logger.Debug("Register: '{0}' is Member of ForceLegacyReleaseGroups: '{1}', use LegacyRelease: '{2}' ...", codeInGroup, settings.ForceLegacyReleaseGroups, settings.LegacyRelease);
                }
                else if (DirectoryServices.ActiveDirectoryHelper.IsMemberOfAny(codeInGroup, progressiveReleaseExcludeGroups) && DirectoryServices.ActiveDirectoryHelper.IsMemberOf(codeInGroup, defaultReleaseGroup))
                {
                    release = settings.DefaultRelease;
                    logger.Debug("Register: '{0}' is Member of ProgressiveReleaseExcludeGroups: '{1}', use DefaultRelease: '{2}' ...", codeInGroup, settings.ProgressiveReleaseExcludeGroups, settings.DefaultRelease);
                }
                else if (DirectoryServices.ActiveDirectoryHelper.IsMemberOf(codeInGroup, progressiveReleaseGroup))
                {
                    release = settings.ProgressiveRelease;
                    logger.Debug("Register: '{0}' is Member of ProgressiveReleaseGroup: '{1}', use ProgressiveRelease: '{2}' ...", codeInGroup, progressiveReleaseGroup, settings.ProgressiveRelease);
                }
                else if (DirectoryServices.ActiveDirectoryHelper.IsMemberOf(codeInGroup, defaultReleaseGroup))
                {
                    release = settings.DefaultRelease;

                    logger.Debug("Register: '{0}' is Member of DefaultReleaseGroup: '{1}', use DefaultRelease: '{2}' ...", codeInGroup, defaultReleaseGroup, settings.DefaultRelease);
                }
                else if (DirectoryServices.ActiveDirectoryHelper.IsMemberOf(codeInGroup, legacyReleaseGroup))
                {
                    release = settings.LegacyRelease;

                    logger.Debug("Register: '{0}' is Member of LegacyReleaseGroup: '{1}', use LegacyRelease: '{2}' ...", codeInGroup, legacyReleaseGroup, settings.LegacyRelease);
                }
                else
                {
                    // The condition is the constant true, so this branch always throws and never
                    // returns an empty release.
                    ExceptionFactory.ThrowIf(true, "Die Ausgabe für die Registriernummer '{0}' kann nicht ermittelt werden.", Registration);
                }
            }

            // Empty only when Registration is empty.
            return release;
        }

        /// <summary>
        /// Maps the drive letter formed by the first two characters of applicationDirectory (e.g.
        /// "P:\App" gives "P:") to the active app path plus this account's Release. The active app
        /// path is activeAppDirectory if that exists, otherwise activeShare.
        /// </summary>
        public void ConnectAppDirectory(string activeAppDirectory, string activeShare, string applicationDirectory)
        {
            // Allowed for cloud-service users and cloud-service admin users only; anyone else gets
            // InvalidOperationException before any drive is touched.
            if (!CurrentUserInfo.Current.IsCloudServiceUser() && !CurrentUserInfo.Current.IsCloudServiceAdminUser())
            {
                throw new InvalidOperationException($"Der aktuelle Benutzer '{System.Environment.UserName}' hat nicht die benötigten Rechte für diesen Vorgang.");
            }

            if (string.IsNullOrEmpty(Registration))
            {
                throw new InvalidOperationException($"Der aktuelle Benutzer wurde nicht initialisiert.");
            }

            Uri activeAppDirectoryUri = null;

            if (System.IO.Directory.Exists(activeAppDirectory))
            {
                // Uri construction throws UriFormatException for a string that is not a valid
                // absolute path or URI.
                activeAppDirectoryUri = new Uri(activeAppDirectory);
            }
            else
            {
                activeAppDirectoryUri = new Uri(activeShare);
            }

            logger.Debug("activeAppDirectoryUri: '{0}'.", activeAppDirectoryUri.LocalPath);
            ExceptionFactory.ThrowIf(activeAppDirectoryUri == null, "Das aktive Anwendungsverzeichnis '{0}' ist ungültig.", activeAppDirectoryUri.LocalPath);

            // A UNC target is connected as a network drive; a local target goes through
            // MapDrive/DisconnectDrive in the branch further down.
            if (activeAppDirectoryUri != null && activeAppDirectoryUri.IsUnc)
            {
                var driveLetter = applicationDirectory.Left(2);
                var release = this.Release;
                var accountAppDirectoryShare = Path.Combine(activeAppDirectoryUri.LocalPath, release);

                if (DriveHelper.IsPathNetworkDrive(applicationDirectory))
                {
                    var mappedDriveFolder = DriveHelper.GetUNCPath(applicationDirectory);

                    // disconnect mapped drive if a wrong share is mapped
                    if (!string.Equals(accountAppDirectoryShare, mappedDriveFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        DriveHelper.DisconnectNetworkDrive(driveLetter, forceDisconnect: true);
                    }
                }
                else if (System.IO.Directory.Exists(applicationDirectory))
                {
                    var mappedDrivePath = DriveHelper.GetDriveMapping(driveLetter);

                    if (!string.IsNullOrEmpty(mappedDrivePath))
                    {
                        DriveHelper.DisconnectDrive(driveLetter);
                    }
                }

                // If the directory is still reachable, the existing mapping already points to the
                // right share and nothing is remapped.
                if (!System.IO.Directory.Exists(applicationDirectory))
                {
                    DriveHelper.MapNetworkDrive(driveLetter, accountAppDirectoryShare);

                    // Success is verified by asking whether the path is now a network drive, not
                    // by directory existence.
                    if (!DriveHelper.IsPathNetworkDrive(applicationDirectory))
                    {
                        throw new InvalidOperationException($"Das aktive Anwendungsverzeichnis '{accountAppDirectoryShare}' kann nicht verbunden werden.");
                    }
                }
            }
            else if (activeAppDirectoryUri != null && !activeAppDirectoryUri.IsUnc)
            {
                var release = this.Release;
                var accountAppDirectoryShare = Path.Combine(activeAppDirectoryUri.LocalPath, release);
                var driveLetter = applicationDirectory.Left(2);

                // In the local-target case any network drive on the letter is removed outright,
                // while an existing local mapping is kept if it already points to the target
                // (case-insensitive).
                if (DriveHelper.IsPathNetworkDrive(driveLetter))
                {
                    DriveHelper.DisconnectNetworkDrive(driveLetter, forceDisconnect: true);
                }

                var mappedPath = DriveHelper.GetDriveMapping(driveLetter);

                if (!string.IsNullOrEmpty(mappedPath) && !string.Equals(mappedPath, accountAppDirectoryShare, StringComparison.OrdinalIgnoreCase))
                {
                    DriveHelper.DisconnectDrive(driveLetter);
                }

                if (!System.IO.Directory.Exists(applicationDirectory))
                {
                    DriveHelper.MapDrive(driveLetter, accountAppDirectoryShare);

                    // Here success is verified by directory existence, because MapDrive does not
                    // produce a network drive.
                    if (!System.IO.Directory.Exists(applicationDirectory))
                    {
                        throw new InvalidOperationException($"Das aktive Anwendungsverzeichnis '{accountAppDirectoryShare}' kann nicht verbunden werden.");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the account's Active Directory home directory as the share for the data drive.
        /// </summary>
        public bool ConnectDataDirectory()
        {
            var homeDirectory = GetHomeDirectory();

            return ConnectDataDirectory(homeDirectory);
        }

        /// <summary>
        /// Never returns false: every failure throws, so a caller only ever sees true. In
        /// CloudService the caller's rights to this registration are verified first.
        /// </summary>
        public bool ConnectDataDirectory(string accountDataDirectoryShare)
        {
            if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService)
            {
                CurrentUserInfo.Current.VerifyAccountPermissions(Registration, throwOnException: true);
            }

            var settings = new Settings();

            if (DriveHelper.IsPathNetworkDrive(settings.DataDrive))
            {
                var mappedDriveFolder = DriveHelper.GetUNCPath(settings.DataDrive);

                // Plain string inequality here is case-sensitive, unlike ConnectAppDirectory, so a
                // mapping that differs only in casing is disconnected and remapped.
                if (accountDataDirectoryShare != mappedDriveFolder)
                {
                    DriveHelper.DisconnectNetworkDrive(settings.DataDrive, forceDisconnect: true);
                }
            }

            if (!Directory.Exists(settings.DataDrive))
            {
                DriveHelper.MapNetworkDrive(settings.DataDrive, accountDataDirectoryShare);
                if (!DriveHelper.IsPathNetworkDrive(settings.DataDrive))
                {
                    throw new InvalidOperationException($"Das Datenverzeichnis '{accountDataDirectoryShare}' kann nicht verbunden werden.");
                }
            }
            
            // For cloud-admin users, the configured licence and ini files are copied into a local
            // Windows folder, overwriting existing copies. On a Remote Desktop session host that
            // folder sits under the user profile; elsewhere it is the system Windows folder.
            if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService && CurrentUserInfo.Current.IsCloudServiceAdminUser() )
            {
                var localUnitAppDir = System.Environment.GetFolderPath(SpecialFolder.Windows);
                if (RemoteDesktopServicesHelper.IsRemoteDesktopSessionHost())
                {
                    localUnitAppDir = Path.Combine(System.Environment.GetFolderPath(SpecialFolder.UserProfile), "Windows");
                }
                logger.Debug("Profile Folder Path: {0}", localUnitAppDir);

                // If the target folder does not exist, copying is skipped silently.
                if (Directory.Exists(localUnitAppDir))
                {
                    ExceptionFactory.ThrowIf(!File.Exists(settings.LicenceFile), "Die Lizenzdatei '{0}' existiert nicht.", settings.LicenceFile);
                    ExceptionFactory.ThrowIf(!File.Exists(settings.IniFile), "Die Konfigurationsdatei '{0}' existiert nicht.", settings.IniFile);
                    logger.Debug("Copy Licence File {0} to {1}", settings.LicenceFile, localUnitAppDir);
                    File.Copy(settings.LicenceFile, Path.Combine(localUnitAppDir, Path.GetFileName(settings.LicenceFile)), true);
                    logger.Debug("Copy INI File {0} to {1}", settings.IniFile, localUnitAppDir);
                    File.Copy(settings.IniFile, Path.Combine(localUnitAppDir, Path.GetFileName(settings.IniFile)), true);
                }
            }

            ExceptionFactory.ThrowIf(!Directory.Exists(Path.Combine(settings.DataDrive, "\\")), "Das Datenverzeichnis '{0}' für die Registernummer '{1}' konnte nicht verbunden werden.", settings.DataDrive, Registration);

            return true;
        }

        /// <summary>
        /// The recipient is the account's own directory e-mail, fetched directly and not through
        /// the cached EmailAddress property; when it is empty, the customer-service address from
        /// the mail settings is used.
        /// </summary>
        public void SendMail(string senderEMail, string subject, string body, bool sendCopy = false, params string[] attachementFileNames)
        {
            var settings = new Settings();

            var receipientEMail = GetEmailAddress();
            if (string.IsNullOrEmpty(receipientEMail))
            {
                receipientEMail = CloudServiceMailSettings.GetCurrentSettings().Kundendienst;
            }

            SendMail(senderEMail, receipientEMail, subject, body, sendCopy, attachementFileNames);
        }

        /// <summary>
        /// An empty sender falls back to the configured Sender; an empty sender, recipient or
        /// subject then throws. With sendCopy, the customer-service address is added as Bcc.
        /// </summary>
        public void SendMail(string senderEMail, string recipientEMail, string subject, string body, bool sendCopy = false, params string[] attachementFileNames)
        {
            var settings = new Settings();

            if (string.IsNullOrEmpty(senderEMail))
            {
                senderEMail = CloudServiceMailSettings.GetCurrentSettings().Sender;
            }

            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(senderEMail, nameof(senderEMail), "Bitte geben Sie einen Absender an.");
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(recipientEMail, nameof(recipientEMail), "Bitte geben Sie einen Empfänger an.");
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(subject, nameof(subject), "Bitte geben Sie einen Betreff an.");

            var recipientBcc = string.Empty;
            if (sendCopy)
            {
                recipientBcc = CloudServiceMailSettings.GetCurrentSettings().Kundendienst;
            }

            var mailMsg = new CloudServiceMailMessage
            {
                SenderEMail = senderEMail,
                RecipientEMail = recipientEMail,
                Subject = subject,
                Body = body,
                Bcc = recipientBcc,
                AttachementFiles = attachementFileNames.ToList()
            };

            mailMsg.Send();
        }

        /// <summary>
        /// Always addresses the configured customer-service mailbox, without Bcc or attachments.
        /// Unlike SendMail, an empty body throws here as well.
        /// </summary>
        public void SendMailToCustomerService(string senderEMail, string subject, string body)
        {
            var settings = new Settings();

            var mailSettings = CloudServiceMailSettings.GetCurrentSettings();
            var recipientEMail = mailSettings.Kundendienst;

            if (string.IsNullOrEmpty(senderEMail))
            {
                senderEMail = mailSettings.Sender;
            }

            if (string.IsNullOrEmpty(subject))
            {
                throw new ArgumentNullException(nameof(subject));
            }

            if (string.IsNullOrEmpty(body))
            {
                throw new ArgumentNullException("body");
            }

            var mailMsg = new CloudServiceMailMessage
            {
                SenderEMail = senderEMail,
                RecipientEMail = recipientEMail,
                Subject = subject,
                Body = body
            };

            mailMsg.Send();
        }

        /// <summary>
        /// In CloudService with a registration, the file is
        /// GlobalDirectionCenterDirectory\&lt;Release&gt;.lic, e.g. Release "R1" gives "R1.lic"; it
        /// throws if that file is missing. Otherwise returns an empty string.
        /// </summary>
        private string GetGlobalDirectionCenterFile()
        {
            string file = string.Empty;

            if (!string.IsNullOrEmpty(Registration) && CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService)
            {
                var settings = new Settings();
                file = Path.Combine(settings.GlobalDirectionCenterDirectory, Release+".lic");

                ExceptionFactory.ThrowIf(!string.IsNullOrEmpty(file) && !File.Exists(file), "Die Vorlagendatei '{0}' für das Regiezentrum existiert nicht.", file);
            }

            return file;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsLegacyMode()
        {
            return false;
        }


        /// <summary>
        /// Sets adsini_path for the whole process, to the directory itself rather than a file path,
        /// and only when the value changes (compared case-insensitively). Every construction calls
        /// this, so the most recently constructed instance decides the value.
        /// </summary>
        private void SetAdsConfigurationFilePath(string configurationFilePath)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(configurationFilePath, nameof(configurationFilePath));

            var oldAdsConfigPath = Environment.GetEnvironmentVariable("adsini_path", EnvironmentVariableTarget.Process);

            if (string.IsNullOrEmpty(oldAdsConfigPath) || !string.Equals(oldAdsConfigPath, configurationFilePath, StringComparison.OrdinalIgnoreCase))
            {
                var newAdsConfigPath = Path.Combine(configurationFilePath, "ADS.INI");

                Environment.SetEnvironmentVariable("adsini_path", configurationFilePath, EnvironmentVariableTarget.Process);

                logger.Debug("Set adsini_path from '{0}' to '{1}'", oldAdsConfigPath, configurationFilePath);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Removes this instance from CurrentEnvironment and clears the lazy caches. The other
        /// properties keep their values.
        /// </summary>
        public void Dispose()
        {
            CurrentEnvironment.RemoveAccountInfo(this);

            this.licenceInfo = null;
            this.configurationSettings = null;
            this.directionCenter = null;
        }

        #endregion
    }
}
