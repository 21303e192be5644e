/*
 * Compares the data dictionary versions of the TPBCL database and every XMIG location database
 * against target versions read from configuration. It returns a DBUpdateSchema entry for each
 * database that is older than its target. It throws if a database is newer than its target, except
 * in the Mobile environment. The TPBCL pass also reads the DBLOCATN table to build a map of
 * location keys to folders. The location pass then opens each folder's XMIG.ADD and checks it the
 * same way. Execute must supply the account before any verification runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Extensions;
using SA = System.Reflection;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    public class DBVerify
    {
        #region FIELDS

        /// <summary>
        /// Target versions stored as major.minor doubles, for example 3.05. The four properties
        /// split them into integer major and minor parts.
        /// </summary>
        Double DB_VERSION_TPBCL;
        Double DB_VERSION_XMIG;

        #endregion

        #region CONSTRUCTORS

        public DBVerify()
        {
            // Config lesen
            sytevel.Config.Service.SYREVAN.Database.Settings dbConfig = new sytevel.Config.Service.SYREVAN.Database.Settings();
            // The value is parsed with the invariant culture, so the configuration must use '.' as
            // the decimal separator. Text that is not a number throws FormatException here, at
            // construction time.
            DB_VERSION_TPBCL = Convert.ToDouble(dbConfig.DB_VERSION_TPBCL, CultureInfo.InvariantCulture);
            DB_VERSION_XMIG = Convert.ToDouble(dbConfig.DB_VERSION_XMIG, CultureInfo.InvariantCulture);
        }

        #endregion

        #region PROPERTIES

        public Int32 TPBCL_DDVersionMajor
        {
            get
            {
                // The absolute value is truncated to the whole-number part. For example, 3.05
                // becomes 3, and so does -3.05.
                return (Int32)Math.Abs(DB_VERSION_TPBCL);
            }
        }

        public Int32 TPBCL_DDVersionMinor
        {
            get
            {
                // The minor part is the digits after the decimal point after rounding to two
                // decimal places. 3.05 gives 5, but 3.5 gives 50.
                return GetDecimals(DB_VERSION_TPBCL);
            }
        }

        public Int32 XMIG_DDVersionMajor
        {
            get
            {
                return (Int32)Math.Abs(DB_VERSION_XMIG);
            }
        }

        public Int32 XMIG_DDVersionMinor
        {
            get
            {
                return GetDecimals(DB_VERSION_XMIG);
            }
        }

        public IAccountInfo AccountInfo
        {
            get;
            private set;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Stores the account for use by VerifyDatabaseVersion. It returns the pending updates, and
        /// an empty list means every reachable database already matches its target. A null account
        /// throws before any connection is opened.
        /// </summary>
        public List<DBUpdateSchema> Execute(IAccountInfo accountInfo)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(accountInfo, nameof(accountInfo));

            AccountInfo = accountInfo;

            Logging.Write(String.Format("Verify Database ..."), LoggingSeverity.Debug);
            var schemaDatabase = VerifyDatabaseVersion();
            
            Logging.Write(String.Format("Verify Database finished successfully."), LoggingSeverity.Debug);
            return schemaDatabase;
        }

        private List<DBUpdateSchema> VerifyDatabaseVersion()
        {
            var schemaDatabase = new List<DBUpdateSchema>();
            // The data directory serves as the root for location folders given relative to ".\".
            var configurationSettings = AccountInfo.ConfigurationSettings;
            String rootDirectory = configurationSettings.GetDataDirectory();            
            String logDirectory = configurationSettings.GetLogDirectory();
            String tpbclDataSourceDirectory = String.Empty;
            String xmigDataSourceDirectory = String.Empty;

            var databaseLocationMap = new Dictionary<string, string>();

            #region PRÜFE TPBCL

            Logging.Write(String.Format("Verify TPBCL Database ..."), LoggingSeverity.Debug);

            // The TPBCL database is opened with the first fixed user ID string, which is used only
            // to read versions and the DBLOCATN table.
            using (var tZalraviaSimpleDataLayer = TZalraviaConnectionHelper.GetTZalraviaSimpleDataLayer(AccountInfo, "EAAAAMbtDOUF68qIoQJeYviuYOEcPI3teMPBYSjNdWe8dVCj0", AutoCreateOption.SchemaAlreadyExists))
            {
                tZalraviaSimpleDataLayer.ClearOnDispose = true;
                Logging.Write(String.Format("Database Version: {0}.{1}", tZalraviaSimpleDataLayer.DDVersionMajor, tZalraviaSimpleDataLayer.DDVersionMinor), LoggingSeverity.Debug);
                // This value is the TPBCL layer's DataDictionary. It is passed unchanged to every
                // DBUpdateSchema, both TPBCL and XMIG.
                xmigDataSourceDirectory = tZalraviaSimpleDataLayer.DataDictionary;

                // Versions compare major first, then minor. Against a target of 3.5, database 3.4
                // or 2.9 needs an update, 3.6 or 4.0 is newer, and 3.5 is current.
                if ((tZalraviaSimpleDataLayer.DDVersionMajor < TPBCL_DDVersionMajor) || (tZalraviaSimpleDataLayer.DDVersionMajor == TPBCL_DDVersionMajor && tZalraviaSimpleDataLayer.DDVersionMinor < TPBCL_DDVersionMinor))
                {
                    // Datenbank Update erforderlich
                    using (var adsSimpleDataLayer = TZalraviaConnectionHelper.GetTZalraviaSimpleDataLayer(AccountInfo, "EAAAAO7_J28-eVi_MjN37BGlZdPVLjDK9gZ9HOrK6jhHWGDa0", AutoCreateOption.SchemaAlreadyExists))
                    {
                        adsSimpleDataLayer.ClearOnDispose = true;
                        var schema = new DBUpdateSchema(AccountInfo, null, adsSimpleDataLayer.ConnectionString, xmigDataSourceDirectory, "DATA", Database.Enumerations.DatabaseType.TPBCL, tZalraviaSimpleDataLayer.DDVersionMajor, tZalraviaSimpleDataLayer.DDVersionMinor, TPBCL_DDVersionMajor, TPBCL_DDVersionMinor);
                        schemaDatabase.Add(schema);
                    }
                }
                else if ((tZalraviaSimpleDataLayer.DDVersionMajor > TPBCL_DDVersionMajor || (tZalraviaSimpleDataLayer.DDVersionMajor == TPBCL_DDVersionMajor && tZalraviaSimpleDataLayer.DDVersionMinor > TPBCL_DDVersionMinor)) && (global::sytevel.Service.Core.CloudService.CurrentEnvironment.EnvironmentType != EnvironmentType.Mobile))
                {
                    // Datenbank hat eine höhere Version als die Anwendung ausweißt
                    throw new InvalidOperationException(String.Format(
                        "Die Anwendung erfordert die TPBCL Datenbankversion '{0}.{1}'. Die Version der Datenbank '{2}.{3}' ist neuer als die Version der Anwendung. Es ist ein Update der Anwendung erforderlich."
                        + Environment.NewLine
                        + Environment.NewLine
                        + "Bitte wenden Sie sich an Ihren Systembetreuer.", TPBCL_DDVersionMajor, TPBCL_DDVersionMinor, tZalraviaSimpleDataLayer.DDVersionMajor, tZalraviaSimpleDataLayer.DDVersionMinor));
                }
                else if ((tZalraviaSimpleDataLayer.DDVersionMajor == TPBCL_DDVersionMajor) && (tZalraviaSimpleDataLayer.DDVersionMinor == TPBCL_DDVersionMinor))
                {
                    // Datenbank ist aktuell
                    Logging.Write(String.Format("No Database Update required."), LoggingSeverity.Debug);
                }

                // This directory is needed later to resolve relative location folders. It is read
                // only after the version checks, so a thrown exception skips it.
                tpbclDataSourceDirectory = tZalraviaSimpleDataLayer.DataSourceDirectory;

                // Lade DBLOCATN Tabelle mit XMIG Daten
                using (var uow = new UnitOfWork(tZalraviaSimpleDataLayer))
                {
                    string query = String.Format("SELECT * FROM [DBLOCATN] WHERE CLUSTERCLASSSYM = 'XMIG';");
                    // ExecuteQueryWithMetadata returns column metadata in result set 0 and the
                    // data rows in result set 1, so the rows are read from index 1. Column
                    // positions are looked up by name.
                    SelectedData selectedData = uow.ExecuteQueryWithMetadata(query);
                    Dictionary<String, Int32> indexMap = selectedData.GetColumnNames();
                    if (selectedData.ResultSet[1].Rows.Count() > 0)
                    {
                        foreach (SelectStatementResultRow row in selectedData.ResultSet[1].Rows)
                        {
                            string key = string.Empty;
                            string value = string.Empty;

                            if (row.Values[indexMap["USERKEY"]] != null)
                            {
                                key = row.Values[indexMap["USERKEY"]].ToString();
                            }

                            if (row.Values[indexMap["CONNECTIONSTRING"]] != null)
                            {
                                value = row.Values[indexMap["CONNECTIONSTRING"]].ToString();
                            }

                            // Rows whose key or connection string is null or empty are skipped. A
                            // duplicate USERKEY makes Dictionary.Add throw ArgumentException.
                            if ((!String.IsNullOrEmpty(key)) && (!String.IsNullOrEmpty(value)))
                            {
                                databaseLocationMap.Add(key, value);
                            }
                        }
                    }
                    else
                    {
                        // Eintrag in Tabelle "DBLOCATN" fehlt. Default '.\TPX' setzen
                        databaseLocationMap.Add("XMIG", ".\\TPX");
                    }
                }
            }

            Logging.Write(String.Format("Verify TPBCL Database successfully finished."), LoggingSeverity.Debug);

            #endregion

            #region PRÜFE LOCATION

            Logging.Write(String.Format("Verify Location Databases ..."), LoggingSeverity.Debug);

            foreach (var map in databaseLocationMap)
            {
                string key = map.Key;
                string value = map.Value;
                // Each location folder is expected to hold an XMIG.ADD file.
                String currentDatabaseDataSource = Path.Combine(value, "XMIG.ADD");
                String currentDatabaseRootDirectory = value;

                // The folder is relative when it starts with ".\". For ".\TPX", the data source
                // becomes the TPBCL source directory plus "TPX\XMIG.ADD", the root becomes the
                // data directory plus "TPX", and the log directory becomes that root plus "LOG".
                if (currentDatabaseDataSource.StartsWith(".\\") == true)
                {
                    currentDatabaseDataSource = Path.Combine(tpbclDataSourceDirectory, currentDatabaseDataSource.Substring(2));
                    currentDatabaseRootDirectory = Path.Combine(rootDirectory, currentDatabaseRootDirectory.Substring(2));
                }

                String currentDatabaseLogDirectory = Path.Combine(currentDatabaseRootDirectory, "LOG");
                SecureString connectionString = null;

                using (var connectionInfo = new AdsConnectionInfo()
                {
                    DataSource = currentDatabaseDataSource,
                    ServerType = global::sytevel.Service.Core.Xpo.Ads.Enumerations.AdsServerType.LOCAL,
                    UserID = "EAAAAKw57d9OGGexNxrNJXG6rBdqosjuej_u7hxlXEeazDpw0"
                })
                {
                    // If the connection attempt fails, the location is skipped with no schema
                    // entry and no finish log line.
                    if (connectionInfo.AdsTryConnect(out connectionString) == true)
                    {
                        using (var connection = AdsConnectionHelper.GetAdsSimpleDataLayer(connectionString, AutoCreateOption.SchemaAlreadyExists))
                        {
                            connection.ClearOnDispose = true;
                            Logging.Write(String.Format("Verify Location Database: {0} ...", key), LoggingSeverity.Debug);
                            Logging.Write(String.Format("Database Version: {0}.{1}", connection.DDVersionMajor, connection.DDVersionMinor), LoggingSeverity.Debug);

							// Same major-then-minor comparison as for TPBCL, here against the XMIG
							// target version.
							if ((connection.DDVersionMajor < XMIG_DDVersionMajor) || (connection.DDVersionMajor == XMIG_DDVersionMajor && connection.DDVersionMinor < XMIG_DDVersionMinor))
							{
								using (var connectionInfoEx = new AdsConnectionInfo()
								{
									DataSource = currentDatabaseDataSource,
									ServerType = global::sytevel.Service.Core.Xpo.Ads.Enumerations.AdsServerType.LOCAL,
									UserID = "EAAAAO7_J28-eVi_MjN37BGlZdPVLjDK9gZ9HOrK6jhHWGDa0"
								})
								{
									// The update layer for this location is opened with the second
									// fixed user ID string, matching the TPBCL update path. If
									// that connection fails, no entry is added.
									if (connectionInfoEx.AdsTryConnect(out SecureString connectionStringNew) == true)
									{
                                        using (var adsSimpleDataLayer = AdsConnectionHelper.GetAdsSimpleDataLayer(connectionStringNew, AutoCreateOption.SchemaAlreadyExists))
                                        {
                                            adsSimpleDataLayer.ClearOnDispose = true;
                                            // Datenbank Update erforderlich
                                            var schema = new DBUpdateSchema(AccountInfo, currentDatabaseLogDirectory, adsSimpleDataLayer.ConnectionString, xmigDataSourceDirectory, key, Database.Enumerations.DatabaseType.XMIG, connection.DDVersionMajor, connection.DDVersionMinor, XMIG_DDVersionMajor, XMIG_DDVersionMinor);
                                            schemaDatabase.Add(schema);
                                        }
                                    }
								}
							}
							else if ((connection.DDVersionMajor > XMIG_DDVersionMajor || (connection.DDVersionMajor == XMIG_DDVersionMajor && connection.DDVersionMinor > XMIG_DDVersionMinor)) && (global::sytevel.Service.Core.CloudService.CurrentEnvironment.EnvironmentType != EnvironmentType.Mobile))
							{
								// Datenbank hat eine höhere Version als die Anwendung ausweißt
								throw new InvalidOperationException(String.Format(
									"Die Anwendung erfordert die XMIG Datenbankversion '{0}.{1}'. Die Version der Datenbank '{2}.{3}' ist neuer als die Version der Anwendung. Es ist ein Update der Anwendung erforderlich."
									+ Environment.NewLine
									+ Environment.NewLine
									+ "Bitte wenden Sie sich an Ihren Systembetreuer.", XMIG_DDVersionMajor, XMIG_DDVersionMinor, connection.DDVersionMajor, connection.DDVersionMinor));
							}
							else if ((connection.DDVersionMajor == XMIG_DDVersionMajor) && (connection.DDVersionMinor == XMIG_DDVersionMinor))
							{
								// Datenbank ist aktuell
								Logging.Write(String.Format("No Database Update required."), LoggingSeverity.Debug);
							}
						}

                        Logging.Write(String.Format("Verify Location Database: {0} successfully finished.", key), LoggingSeverity.Debug);
                    }
                }
            }

            #endregion

            return schemaDatabase;
        }
       
        /// <summary>
        /// The number is formatted with the invariant culture and two decimal places, and the text
        /// after '.' is parsed as an integer. For 3.05 that text is "05", giving 5. If no '.' is
        /// found after position 0, the result is 0.
        /// </summary>
        private static Int32 GetDecimals(double input)
        {
            string s = input.ToString("0:0.00", CultureInfo.InvariantCulture);
            int splitPos = s.IndexOf('.');
            string result = "0";
            if (splitPos > 0)
            {
                result = s.Substring(splitPos + 1);
            }

            return Convert.ToInt32(result);
        }
        #endregion
    }
}
