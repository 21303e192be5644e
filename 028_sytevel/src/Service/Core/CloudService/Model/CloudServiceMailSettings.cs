/*
 * Loads the SMTP and address settings for outgoing mail from the JSON file named by
 * Settings.MailSettings, reading its "CloudServiceMailSettings" section. GetCurrentSettings
 * rereads the file on every call. The constructor then copies each key into a property.
 */
using Microsoft.Extensions.Configuration;
using NLog;
using System;

namespace sytevel.Service.Core.CloudService.Model
{
    using System.IO;
    using System.Runtime.CompilerServices;
    using Settings = Config.Service.Core.CloudService.Settings;

    public class CloudServiceMailSettings
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public string Sender { get; set; } = "\"Cloud-Service\" <extranet-admin@mailhost.example>";
        public string From { get; set; } = "";
        public string ReplyTo { get; set; } = "";
        public string SmtpServer { get; set; } = "smtp.mailhost.example";
        public string SmtpUser { get; set; } = "";
        public string SmtpPassword { get; set; } = "";
        public string Kundendienst { get; set; } = "\"Kundendienst\" <kundendienst@mailhost.example>";

        /// <summary>
        /// Every property is assigned here, so the initializer values never survive. A missing key
        /// gives null for strings and 0 for SmtpPort.
        /// </summary>
        public CloudServiceMailSettings(IConfiguration config)
        {
            Sender = config.GetValue<string>("Sender");
            From = config.GetValue<string>("From");
            ReplyTo = config.GetValue<string>("ReplyTo");
            SmtpServer = config.GetValue<string>("SmtpServer");
            SmtpPort = config.GetValue<int>("SmtpPort");
            SmtpUser = config.GetValue<string>("SmtpUser");
            SmtpPassword = config.GetValue<string>("SmtpPassword");
            Kundendienst = config.GetValue<string>("Kundendienst");

            logger.Debug("CloudServiceMailSettings:");
            logger.Debug("SmtpServer {0}", SmtpServer);
            logger.Debug("SmtpPort {0}", SmtpPort);
            logger.Debug("SmtpUser {0}", SmtpUser);
            // The password itself is never logged, only asterisks when one is set.
            logger.Debug("SmtpPassword {0}", string.IsNullOrEmpty(SmtpPassword) ? string.Empty : "********");
            logger.Debug("Kundendienst {0}", Kundendienst);
            logger.Debug("Sender {0}", Sender);
            logger.Debug("From {0}", From);
            logger.Debug("ReplyTo {0}", ReplyTo);

        }

        public int SmtpPort { get; set; }

        /// <summary>
        /// Builds fresh settings on each call with no caching and reloadOnChange off, so edits to
        /// the file take effect on the next send.
        /// </summary>
        public static CloudServiceMailSettings GetCurrentSettings()
        {
            var s = new Settings();

            // The explicit existence check only runs for a non-empty path; the JSON file is added
            // as non-optional, so Build also fails when it is absent.
            if (!string.IsNullOrEmpty(s.MailSettings) && !File.Exists(s.MailSettings))
            {
                throw new InvalidOperationException("Die Einstelungsdatei '" + s.MailSettings + "' existiert nicht.");
            }

            string dir = System.IO.Path.GetDirectoryName(s.MailSettings);
            string fileName = System.IO.Path.GetFileName(s.MailSettings);
            var builder = new ConfigurationBuilder()
             .SetBasePath(dir)
            .AddJsonFile(fileName, optional: false, reloadOnChange: false);
            IConfigurationRoot configuration = builder.Build();
            
            return new CloudServiceMailSettings(configuration.GetSection("CloudServiceMailSettings"));
        }
    }
}
