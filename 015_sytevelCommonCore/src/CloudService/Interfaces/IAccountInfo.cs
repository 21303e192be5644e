/*
 * Describes a logged-in cloud-server account: its ini and licence file paths, the parsed licence,
 * configuration and menu layout, its group memberships and release, and the actions taken on it.
 * Callers connect the application and data directories through the Connect methods and send mail
 * through the account. ConnectDataDirectory reports success as a bool. The account is disposable
 * both directly and through IAccountInfoBase.
 */
using System;

using sytevel.Common.Core.CloudService.Enumerations;

namespace sytevel.Common.Core.CloudService.Interfaces
{
    public interface IAccountInfo : IAccountInfoBase, IDisposable
    {
        string Caption { get; }

        /// <summary>
        /// Pfad zum Ini-File.
        /// </summary>
        string IniFile { get; }
        /// <summary>
        /// Pfad zum Lizenz-File.
        /// </summary>
        string LicenceFile { get; }

        ILicenceInfo LicenceInfo { get; }

        /// <summary>
        /// Konfigurations-Einstellungen.
        /// </summary>
        IConfigurationSettings ConfigurationSettings { get; }
        IDirectionCenter DirectionCenter { get; }

        /// <summary>
        /// Home-Verzeichnis des Benutzers am Cloud-Server.
        /// </summary>
        string HomeDirectory { get; }

        /// <summary>
        /// E-Mail-Adresse des Benutzers am Cloud-Server.
        /// </summary>
        string EmailAddress { get; }

        bool IsMemberOfMailversand { get; }

        bool IsMemberOfCodierbelegRechenzentrum { get; }

        bool IsMemberOfAbrechnungsdienst { get; }

        string Release { get; }
        /// <summary>
        /// Takes the active application directory, the active share and the application directory
        /// as three separate strings and returns nothing, unlike the two ConnectDataDirectory
        /// overloads.
        /// </summary>
        void ConnectAppDirectory(string activeAppDirectory, string activeShare, string applicationDirectory);
        bool ConnectDataDirectory();
        bool ConnectDataDirectory(string accountDataDirectoryShare);

        /// <summary>
        /// Both overloads take any number of attachment file names as trailing arguments, and
        /// sendCopy defaults to false. Only the second takes a recipient address.
        /// </summary>
        void SendMail(string senderEMail, string subject, string body, bool sendCopy = false, params string[] attachementFileNames);
        void SendMail(string senderEMail, string recipientEMail, string subject, string body, bool sendCopy = false, params string[] attachementFileNames);

        void SendMailToCustomerService(string senderEMail, string subject, string body);

        bool IsLegacyMode();
    }
}
