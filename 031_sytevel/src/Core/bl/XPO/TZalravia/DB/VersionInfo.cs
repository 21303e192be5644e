using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using DevExpress.Xpo;
using NLog;
using Microsoft.Extensions.DependencyInjection.Extensions;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DB.Enumerations;
using sytevel.Service.Core;
using CloudService = sytevel.Service.Core.CloudService;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [Persistent("_VERSION")]
    public class VersionInfo : sytevel.Common.Core.Xpo.DBEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string version;
        private string alterScript;
        private string locationSecret;
        private string secret;
        private string applicationVersion;

        public VersionInfo(Session session)
            : base(session)
        {
        }

        [Persistent("Version")]
        [Size(4)]
        public string VersionAsString
        {
            get
            {
                return version;
            }
            set
            {
                base.SetPropertyValue(nameof(VersionAsString), ref version, value);
            }
        }

        [Persistent("AlterScript")]
        [Size(12)]
        public string AlterScript
        {
            get
            {
                return alterScript;
            }
            set
            {
                base.SetPropertyValue(nameof(AlterScript), ref alterScript, value);
            }
        }

        [Persistent("LocationSecret")]
        [Size(50)]
        public string LocationSecret
        {
            get
            {
                return locationSecret;
            }
            set
            {
                base.SetPropertyValue(nameof(LocationSecret), ref locationSecret, value);
            }
        }

        [Persistent("Secret")]
        [Size(50)]
        public string Secret
        {
            get
            {
                return secret;
            }
            set
            {
                base.SetPropertyValue(nameof(Secret), ref secret, value);
            }
        }

        [Persistent("ApplicationVersion")]
        [Size(15)]
        public string ApplicationVersion
        {
            get
            {
                return applicationVersion;
            }
            set
            {
                base.SetPropertyValue(nameof(ApplicationVersion), ref applicationVersion, value);
            }
        }

        [NonPersistent()]
        public StorageType StorageType
        {
            get
            {
                // Only the exact value "BLOB" means blob storage; null or anything else means file
                // storage.
                if (AlterScript == "BLOB")
                {
                    return StorageType.Blob;
                }

                return StorageType.File;
            }
        }

        [NonPersistent()]
        public double Version
        {
            get
            {
                // Parsed with the invariant culture so "7.28" reads as a decimal point on every
                // machine; a null version gives 0.
                return Convert.ToDouble(VersionAsString, CultureInfo.InvariantCulture);
            }
        }

        public void Verify()
        {
            var syrevanInterfaceExe = Path.Combine(this.Session.GetDataLayer<TZalraviaDataLayer>().ConfigurationSettings.GetBin32Directory(), "SYREVANInterface", "SYREVANInterface.exe");

            string applicationVersion = string.Empty;
            if (File.Exists(syrevanInterfaceExe))
            {
                applicationVersion = FileVersionInfo.GetVersionInfo(syrevanInterfaceExe).FileVersion;
            }

            logger.Debug("current application version: '{0}'", applicationVersion);

            if (CloudService.CurrentEnvironment.EnvironmentType == Common.Core.CloudService.Enumerations.EnvironmentType.Market)
            {
                // Throws when the file version is empty, as it is when SYREVANInterface.exe is
                // missing.
                Version applVersion = new Version(applicationVersion);
                // Only major and minor take part in the Market check; for 4.870.6230.2837 this
                // gives 4.870.0.0.
                var applVersionFlat = string.Format("{0}.{1}.{2}.{3}", applVersion.Major, applVersion.Minor, 0, 0);

                var dbApplVersion = "4.870.6230.2837";
                if (!string.IsNullOrEmpty(ApplicationVersion))
                {
                    dbApplVersion = ApplicationVersion.Replace("T", "4");
                }

                Version dbApplVer = new Version(dbApplVersion);
                var dbApplVersionFlat = string.Format("{0}.{1}.{2}.{3}", dbApplVer.Major, dbApplVer.Minor, 0, 0);

                Version dbAppVer = new Version(dbApplVersionFlat);
                Version applVer = new Version(applVersionFlat);

                // Fails only when the database needs a newer application; an application newer
                // than the database passes.
                if (dbAppVer.CompareTo(applVer) > 0)
                {
                    throw new InvalidOperationException($"Die Datenbank erfordert die Anwendungsversion '{dbApplVersionFlat}', die Anwendung trägt die Version '{applVersionFlat}'.{Environment.NewLine}{Environment.NewLine}Sie benötigen ein Update, bitte wenden Sie sich an Ihren Systembetreuer.");
                }
            }
            else if (CloudService.CurrentEnvironment.EnvironmentType == Common.Core.CloudService.Enumerations.EnvironmentType.GermanHosting)
            {
                Version applVer = new Version(applicationVersion);

                var dbApplVersion = "4.870.6230.2837";
                if (!string.IsNullOrEmpty(ApplicationVersion))
                {
                    // Here only "T." is replaced, and the full four-part version is compared
                    // rather than major and minor alone.
                    dbApplVersion = ApplicationVersion.Replace("T.", "4.");
                }

                Version dbAppVer = new Version(dbApplVersion);

                if (dbAppVer.CompareTo(applVer) > 0)
                {
                    throw new InvalidOperationException($"Die Datenbank erfordert die Anwendungsversion '{dbApplVersion}', die Anwendung trägt die Version '{applicationVersion}'.{Environment.NewLine}{Environment.NewLine}Sie benötigen ein Update, bitte wenden Sie sich an Ihren Systembetreuer.");
                }
            }

            // Any other environment skips the checks and only records the version; an empty
            // version is stored as an empty string.
            if (!string.Equals(applicationVersion, this.ApplicationVersion, StringComparison.OrdinalIgnoreCase))
            {
                // Written through a separate unit of work so no other pending change on this
                // session is committed; Reload then picks up the stored value.
                using (var uow = new UnitOfWork(base.Session.DataLayer))
                {
                    VersionInfo versionInfo = uow.GetObjectByKey<VersionInfo>(this.Identity);
                    versionInfo.ApplicationVersion = applicationVersion;
                    uow.CommitChanges();
                }
                base.Reload();
            }
        }
    }
}
