/*
 * Holds the settings for an ADS connection, checks them, finds a server that accepts them and
 * returns the working connection string as a SecureString. AdsTryConnect drives the flow:
 * Validate, then either a direct attempt with the configured data source, or, in the cloud
 * environment with a UNC source and AutoDiscovery on, alias resolution followed by attempts
 * against the source's host and then the discovered servers. Every attempt goes through
 * BuildConnectionString and TryConnect, with one password retry after error 7078. DataSourceUri
 * and UserInfo are built lazily and cached, and Dispose releases the credentials.
 */
using Advantage.Data.Provider;
using NLog;
using sytevel.Config.Service.Core.Xpo.Ads;
using sytevel.Service.Core.CloudService;
using sytevel.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using System.ComponentModel;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Enumerations;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsConnectionInfo : IDisposable
    {
        #region Fields #############################################################################################
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Caches for DataSourceUri and UserInfo; once set, they no longer follow later changes to
        /// DataSource, UserID or Password.
        /// </summary>
        private Uri dataSourceUri;
        private AdsUserInfo userInfo;
        
        #endregion
        #region Properties #########################################################################################
        
        public string DataSource { get; set; }
        public string UserID { get; set; }
        public string ServerSideAlias { get; set; }

        public AdsServerType ServerType { get; set; }

        /// <summary>
        /// The getter returns the GetEnumValue form, the same one BuildConnectionString writes; the
        /// setter parses case-insensitively, so "local_remote" and "LOCAL_REMOTE" give the same
        /// value, and any text it cannot parse falls back to LOCAL_REMOTE.
        /// </summary>
        public string ServerTypeAsString
        {
            get
            {
                return ServerType.GetEnumValue();
            }
            set
            {
                AdsServerType serverType = AdsServerType.LOCAL_REMOTE;
                if (Enum.TryParse(value, true, out serverType))
                {
                    ServerType = serverType;
                }
                else
                {
                    ServerType = AdsServerType.LOCAL_REMOTE;
                }
            }
        }

        /// <summary>
        /// Only read by AdsTryConnect in the cloud environment with a UNC source; in every other
        /// case it has no effect.
        /// </summary>
        public bool AutoDiscovery { get; set; }
        
        /// <summary>
        /// Dispose disposes this SecureString, so the instance takes over the one assigned here.
        /// </summary>
        public SecureString Password { get; set; }

        public AdsTableType TableType { get; set; }

        public AdsCharType CharType { get; set; }

        public bool TrimTrailingSpaces { get; set; }

        /// <summary>
        /// Built on first read from DataSource with any port removed, e.g. \\srv:6262\share gives
        /// the UNC Uri for \\srv\share. It stays null while DataSource is empty and is then
        /// recomputed on each read. A malformed source throws UriFormatException, which
        /// AdsTryConnect turns into an ArgumentException.
        /// </summary>
        public Uri DataSourceUri
        {
            get
            {
                if (dataSourceUri == null)
                {
                    if (!string.IsNullOrEmpty(DataSource))
                    {
                        dataSourceUri = new Uri(RemovePortFromDataSource(DataSource));
                    }
                }
                return dataSourceUri;
            }
        }

        /// <summary>
        /// Null when UserID is empty; otherwise built once, with a password only when Password is
        /// set, which is what lets Validate detect a missing password.
        /// </summary>
        private AdsUserInfo UserInfo
        {
            get
            {
                if (userInfo == null)
                {
                    if (!string.IsNullOrEmpty(UserID))
                    {
                        if (Password == null)
                        {
                            userInfo = new AdsUserInfo(UserID);
                        }
                        else
                        {
                            userInfo = new AdsUserInfo(UserID, Password);
                        }
                    }
                }

                return userInfo;
            }
        }

        public bool IsReadOnly { get; set; }
        #endregion

        #region Constructors #######################################################################################
        /// <summary>
        /// Defaults: LOCAL_REMOTE server type, no alias, no discovery, ANSI characters, ADT tables
        /// and trimmed trailing spaces.
        /// </summary>
        public AdsConnectionInfo()
        {
            ServerType = AdsServerType.LOCAL_REMOTE;
            ServerSideAlias = string.Empty;
            AutoDiscovery = false;
            CharType = AdsCharType.ANSI;
            TableType = AdsTableType.ADT;
            TrimTrailingSpaces = true;
        }
        #endregion

        #region Methods ############################################################################################

        /// <summary>
        /// A source with a file extension is treated as a table or dictionary file and needs a user
        /// ID and a password; a source without an extension, such as a directory, passes with only
        /// DataSource set. Every failure propagates as an exception.
        /// </summary>
        private void Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(DataSource))
                {
                    throw new ArgumentNullException(DataSource, string.Format("Die Angabe einer Datenquelle ist erforderlich."));
                }

                if (!string.IsNullOrEmpty(Path.GetExtension(DataSource)))
                {
                    //condition for DataSource is a file
                    if (string.IsNullOrEmpty(UserID))
                    {
                        throw new ArgumentNullException(UserID, string.Format("Die Angabe eines Benutzernamens ist erforderlich."));
                    }

                    if (UserInfo == null)
                    {
                        throw new InvalidOperationException(string.Format("Das ADS Benutzerobjekt darf nicht leer sein."));
                    }

                    if (UserInfo != null)
                    {
                        if (UserInfo.Password == null)
                        {
                            throw new ArgumentNullException(DataSource, string.Format("Die Angabe eines Kennworts ist erforderlich."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Try to find an ADS server and verify the connection
        /// </summary>
        public bool AdsTryConnect(out SecureString connectionString)
        {
            // Ends true only after an Open succeeded; connectionString then holds the string that
            // worked.
            bool connected = false;
            connectionString = null;
            // Holds the error of the latest failed attempt; TryConnect resets it to null on
            // success, so a non-null value at the end means the last attempt failed.
            AdsException adsException = null;

            try
            {
                Validate();
                
                // The password is never logged; both password slots receive a fixed mask.
                logger.Trace(
                 "try connection to dataSource: '{0}', serverSideAlias: '{1}', serverType '{2}', userID: '{3}', password: '{4}', autoDiscovery: '{5}', password_secure: '{6}', isReadOnly: '{7}'",
                 DataSource,
                 ServerSideAlias,
                 ServerType,
                 UserInfo != null ? UserInfo.UserID.ToUnsecureString() : string.Empty,
                 "*****",
                 AutoDiscovery,
                 "*****",
                 IsReadOnly);

                // Discovery runs only when all three conditions hold: cloud environment, a UNC
                // data source and AutoDiscovery; every other case connects directly to DataSource
                // as given.
                if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService &&
                    DataSourceUri != null &&
                    DataSourceUri.IsUnc && AutoDiscovery)
                {
                    logger.Trace("use AutoDiscovery for uri: '{0}'", DataSourceUri);

                    // The resolved alias stays empty unless a branch below grants one: a public
                    // alias, an alias the cloud user may use, the user's registration when no
                    // alias is set, or whatever an admin requested.
                    string serverSideAlias = string.Empty;
                    if (CurrentEnvironment.IsPublicDatabaseAlias(ServerSideAlias))
                    {                       
                        //condition for load a public stuff
                        serverSideAlias = ServerSideAlias;
                        logger.Trace("'{0}' is a PublicDatabaseAlias, set ServerSideAlias to '{0}'", serverSideAlias);
                    }
                    else if (CurrentUserInfo.Current.IsCloudServiceUser())
                    {
                        //condition for CloudService user           
                        if (!string.IsNullOrEmpty(ServerSideAlias))
                        {
                            logger.Trace("try to find alias: '{0}' for currentUsername: '{1}' in AvailableAccounts", ServerSideAlias, CurrentUserInfo.Current.UserName);
                            if (CurrentUserInfo.Current.VerifyAccountPermissions(ServerSideAlias))
                            {
                                serverSideAlias = ServerSideAlias;
                                logger.Trace("alias: '{0}' found in AvailableAccounts for currentUsername: '{1}'", serverSideAlias, CurrentUserInfo.Current.UserName);
                                logger.Trace("set ServerSideAlias to: '{0}' for currentUsername: '{1}'", serverSideAlias, CurrentUserInfo.Current.UserName);
                            }
                            else
                            {
                                logger.Trace("alias: '{0}' not found in AvailableAccounts for currentUsername: '{1}'", serverSideAlias, CurrentUserInfo.Current.UserName);                            
                            }
                        }
                        else
                        {
                            // A cloud user without an explicit alias gets the registration as the
                            // alias.
                            serverSideAlias = CurrentUserInfo.Current.Registration;
                            logger.Trace("set ServerSideAlias to: '{0}' for currentUsername: '{1}'", serverSideAlias, CurrentUserInfo.Current.UserName);
                        }
                    }
                    else if (CurrentUserInfo.Current.IsCloudServiceAdminUser())
                    {
                        //condition for CloudService admin
                        serverSideAlias = ServerSideAlias;
                        logger.Trace("set ServerSideAlias to: '{0}', by CloudService Admin'", serverSideAlias);
                    }

                    // A requested alias that resolved to nothing means the user may not use it, so
                    // the call fails before any server is tried.
                    if (!string.IsNullOrEmpty(ServerSideAlias) && string.IsNullOrEmpty(serverSideAlias))
                    {
                        throw new SecurityException(string.Format("Sie haben nicht die erforderlichen Rechte für den Zugriff auf die Datenquelle '{0}'.", DataSource));
                    }

                    //try first from dataSource
                    string defaultServer = DataSourceUri.Host;
                    if (!string.IsNullOrEmpty(defaultServer))
                    {
                        logger.Trace("try defaultServer: '{0}' first ", defaultServer);
                        connectionString = BuildConnectionString(defaultServer, serverSideAlias);
                        if (!TryConnect(connectionString, out adsException))
                        {
                            // Error 7078 with extra user info available leads to one retry on the
                            // same server with ExtraInfo as the password; any other error moves
                            // on.
                            if (adsException != null && adsException.Number == 7078
                                && UserInfo != null && UserInfo.ExtraInfo != null)
                            {
                                connectionString = BuildConnectionString(defaultServer, serverSideAlias, UserInfo.ExtraInfo);
                                if (TryConnect(connectionString, out adsException))
                                {
                                    connected = true;
                                }
                            }
                        }
                        else
                        {
                            connected = true;
                        }
                    }

                    if (!connected)
                    {
                        // Network discovery runs only when the source's host failed or was empty;
                        // the first server that accepts the connection ends the loop.
                        foreach (AdsServerInfo adsServerInfo in AdsFindServers())
                        {
                            // Skips the server already tried, comparing names without regard to
                            // case.
                            if (!adsServerInfo.Server_Name.Equals(defaultServer, StringComparison.OrdinalIgnoreCase))
                            {
                                logger.Trace("try server: '{0}'", adsServerInfo.Server_Name);
                                connectionString = BuildConnectionString(adsServerInfo.Server_Name, serverSideAlias);
                                if (!TryConnect(connectionString, out adsException))
                                {
                                    if (adsException != null && adsException.Number == 7078
                                        && UserInfo != null && UserInfo.ExtraInfo != null)
                                    {
                                        connectionString = BuildConnectionString(adsServerInfo.Server_Name, serverSideAlias, UserInfo.ExtraInfo);
                                        if (TryConnect(connectionString, out adsException))
                                        {
                                            connected = true;
                                            break;
                                        }
                                    }

                                    continue;
                                }
                                else
                                {
                                    connected = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    logger.Trace("try direct connect: '{0}'", DataSource);
                    connectionString = BuildConnectionString();
                    if (!TryConnect(connectionString, out adsException))
                    {
                        if (adsException != null && adsException.Number == 7078
                            && UserInfo != null && UserInfo.ExtraInfo != null)
                        {
                            // In the direct path, the retry keeps DataSource as it is and only
                            // swaps the password.
                            connectionString = BuildConnectionString(null, null, UserInfo.ExtraInfo);
                            if (TryConnect(connectionString, out adsException))
                            {
                                connected = true;
                            }
                        }
                    }
                    else
                    {
                        connected = true;
                    }
                }

                // Reached with a non-null error only when connected is false, since every success
                // leaves adsException null; the last error is wrapped and thrown. If no attempt
                // was made at all, e.g. an empty host and no other servers found, the method
                // returns false instead.
                if (adsException != null)
                {
                    throw new Exception(string.Format("Fehler beim verbinden mit der Datenbank '{0}'.", DataSource), adsException);
                }

                if (connected)
                {
                    logger.Trace("connection successfull to: '{0}'", DataSource);
                }
            }
            catch (UriFormatException e)
            {
                throw new ArgumentException(string.Format("Das Format der Datenquelle '{0}' ist ungültig.", DataSource),  e);
            }
            catch (Exception)
            {
                throw;
            }
            return connected;
        }

        /// <summary>
        /// Releases the cached user object, then the Password assigned to the instance.
        /// </summary>
        public void Dispose()
        {
            if (UserInfo != null)
            {
                UserInfo.Dispose();
            }
            if (Password != null)
            {
                Password.Dispose();
            }
        }

        /// <summary>
        /// Without a server name, or for a non-UNC source, the data source is copied as it is;
        /// otherwise the UNC path is rebuilt on the given server. The optional password replaces
        /// the stored one, which is how the ExtraInfo retry works. When UserInfo is null, no
        /// credentials are written.
        /// </summary>
        private SecureString BuildConnectionString(string serverName = null, string serverSideAlias = null, SecureString password= null)
        {
            SecureString connectionString = null;
            try
            {
                
                AdsConnectionStringBuilder connectionStringBuilder = new AdsConnectionStringBuilder();

                if (!string.IsNullOrEmpty(serverName) && DataSourceUri.IsUnc)
                {
                    // Splits the Uri path into segments, e.g. /share/data/t.adt gives share, data
                    // and t.adt.
                    List<string> dataSourceDirs = DataSourceUri.AbsolutePath.Replace('/', '\\').Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    string tableExt = Path.GetExtension(DataSource);
                    // For a file (table or dictionary), drops a leading path segment that equals the
                    // alias so it is not duplicated when the alias is inserted below.
                    // Example: \\srv\ACME\data\t.adt with alias ACME gives absPath "data\t.adt",
                    // then \\srv.domain\ACME\data\t.adt.
                    if (dataSourceDirs.IndexOf(serverSideAlias) == 0 && !string.IsNullOrEmpty(tableExt))
                    {
                        dataSourceDirs.RemoveAt(0);
                    }
                    string absPath = Path.Combine(dataSourceDirs.ToArray());

                    // The alias is inserted only for a file; a directory keeps
                    // its whole path, share included, on the new server.
                    if (!string.IsNullOrEmpty(serverSideAlias) && !string.IsNullOrEmpty(tableExt))
                    {
                        // GetFullQualifiedServerName adds the domain and port in the cloud
                        // environment.
                        connectionStringBuilder.DataSource = string.Format(@"\\{0}\{1}\{2}", GetFullQualifiedServerName(serverName), serverSideAlias, absPath);
                    }
                    else
                    {
                        connectionStringBuilder.DataSource = string.Format(@"\\{0}\{1}", GetFullQualifiedServerName(serverName), absPath);
                    }
                }
                else
                {
                    connectionStringBuilder.DataSource = DataSource;
                }

                if (UserInfo != null)
                {
                    connectionStringBuilder.UserID = UserInfo.UserID.ToUnsecureString();
                    if (password==null)
                    {
                        connectionStringBuilder.Password = UserInfo.Password.ToUnsecureString();
                    }
                    else
                    {
                        connectionStringBuilder.Password = password.ToUnsecureString();
                    }
                    
                }

                // Server, table, character and read-only settings are written for every attempt,
                // so all servers receive the same options.
                connectionStringBuilder.TrimTrailingSpaces = TrimTrailingSpaces;
                connectionStringBuilder.ServerType = ServerType.GetEnumValue();
                connectionStringBuilder.TableType = TableType.GetEnumValue();
                connectionStringBuilder.CharType = CharType.GetEnumValue();
                connectionStringBuilder.ReadOnly = IsReadOnly;
                connectionString = connectionStringBuilder.ToString().ToSecureString();
            }
            catch (Exception)
            {
                throw;
            }
            return connectionString;
        }

        /// <summary>
        /// Opens and immediately closes a connection to test the string. An AdsException comes back
        /// through adsException and yields false; any other exception propagates. Log lines mask
        /// the password.
        /// </summary>
        private bool TryConnect(SecureString connectionString, out AdsException adsException)
        {
            bool connected = false;
            adsException = null;
            try
            {
                logger.Trace("try connection with '{0}'", GetConnectionStringWithoutPassword(connectionString.ToUnsecureString()));
                using (AdsConnection adsConnection = new AdsConnection(connectionString.ToUnsecureString()))
                {
                    adsConnection.Open();
                    connected = true;
                    logger.Trace("connection with '{0}' successfull.", GetConnectionStringWithoutPassword(connectionString.ToUnsecureString()));
                    adsConnection.Close();
                }
            }
            catch (AdsException e)
            {
                adsException = e;
                logger.Trace("connection with '{0}' failed.", GetConnectionStringWithoutPassword(connectionString.ToUnsecureString()));
                logger.Trace(e);
            }
            catch (Exception)
            {
                throw;
            }
            return connected;
        }

        /// <summary>
        /// Outside the cloud environment, the name is returned unchanged. In the cloud, the domain
        /// is appended when the name does not already contain it, and the configured LAN_PORT is
        /// appended when the name has no colon and the port is not 0, e.g. srv with domain
        /// corp.local and port 6262 gives srv.corp.local:6262.
        /// </summary>
        private string GetFullQualifiedServerName(string serverName)
        {
            string fullQualifiedServerName = string.Empty;

            try
            {
                Settings settings = new Settings();

                if (CurrentEnvironment.EnvironmentType == EnvironmentType.CloudService)
                {
                    //if the DataSource has the format Server\Dir\Sub\test.adt servername needs a DNS Suffix   
                    string domainName = CurrentEnvironment.GetDomainName();
                    if (!serverName.Contains(domainName, StringComparison.OrdinalIgnoreCase))
                    {
                        fullQualifiedServerName = string.Format("{0}.{1}", serverName, CurrentEnvironment.GetDomainName());
                    }
                    else
                    {
                        fullQualifiedServerName = serverName;
                    }

                    //if servername has no ADS-Server-TCPIP-Port, append the configured LAN_PORT
                    if (!serverName.Contains(":") && settings.LAN_PORT != 0)
                    {
                        fullQualifiedServerName = string.Format("{0}:{1}", fullQualifiedServerName, settings.LAN_PORT);
                    }
                }
                else
                {
                    fullQualifiedServerName = serverName;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return fullQualifiedServerName;
        }

        /// <summary>
        /// Removes the text from the first colon up to the next backslash, e.g.
        /// \\srv:6262\share\t.adt (colon at index 5, backslash at 10) becomes \\srv\share\t.adt. A
        /// colon at index 0 or 1, as in the drive letter of C:\data, is left alone. An empty source
        /// throws.
        /// </summary>
        private string RemovePortFromDataSource(string datasource)
        {
            string cleanedDataSource = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(datasource))
                {
                    throw new ArgumentException(string.Format("Die Datenquelle darf nicht leer sein."));
                }

                if (datasource.Contains(":") && datasource.IndexOf(":") > 1)
                {
                    int startIndex = datasource.IndexOf(':');
                    int endIndex = datasource.IndexOf('\\', startIndex);

                    cleanedDataSource = datasource.Remove(startIndex, endIndex - startIndex);
                }
                else
                {
                    cleanedDataSource = datasource;
                }

            }
            catch (Exception)
            {
                throw;

            }

            return cleanedDataSource;
        }

        /// <summary>
        /// Runs server discovery through the native client engine: the result handle is copied as
        /// an ADT file in the temp directory over a local server connection, then read back with
        /// SQL into AdsServerInfo objects. If discovery or the local connection fails, the list is
        /// empty. Both temp files are deleted in finally, whatever happens.
        /// </summary>
        public static List<AdsServerInfo> AdsFindServers()
        {
            List<AdsServerInfo> adsServers = new List<AdsServerInfo>();
            string tempFileName = Path.GetTempFileName();
            // Same base name as the temp file but with .adt, so the table lands in the temp
            // directory under a unique name.
            string dataFileName = Path.Combine(Path.GetDirectoryName(tempFileName), Path.GetFileNameWithoutExtension(tempFileName) + ".adt");
            try
            {
                logger.Trace("execute AdsFindServers");
                bool serverExists = false;
                IntPtr serverHandle;
                IntPtr pConnHandle;
                string tempPath = Path.GetTempPath();

                if (AdvantageClientEngine.ACE.AdsFindServers(1, out serverHandle) == AdvantageClientEngine.ACE.AE_SUCCESS)
                {                 
                    if (AdvantageClientEngine.ACE.AdsConnect60(tempPath, AdvantageClientEngine.ACE.ADS_LOCAL_SERVER, null, null, AdvantageClientEngine.ACE.ADS_DEFAULT, out pConnHandle) == AdvantageClientEngine.ACE.AE_SUCCESS)
                    {
                        AdvantageClientEngine.ACE.AdsCopyTable(serverHandle, 2, dataFileName);
                        AdvantageClientEngine.ACE.AdsDisconnect(pConnHandle);
                        serverExists = true;
                    }
                    // The discovery handle is closed whether or not the copy succeeded.
                    AdvantageClientEngine.ACE.AdsCloseTable(serverHandle);
                }
            
                if (serverExists)
                {
                    // A successful copy is expected to leave the file behind; its absence is
                    // treated as an error.
                    if (!File.Exists(dataFileName))
                    {
                        throw new Exception(string.Format("Die Datei '{0}' existiert nicht oder ist ungültig.", dataFileName));
                    }

                    using (AdsConnection conn = new AdsConnection(string.Format("Data source={0};servertype={1};TableType=ADT;TrimTrailingSpaces={2}", tempPath, AdsServerType.LOCAL.ToString(), true)))
                    {
                        conn.Open();
                        string sqlSelect = string.Format("SELECT * FROM \"{0}\";", Path.GetFileName(dataFileName));
                        AdsCommand cmdSelect = new AdsCommand(sqlSelect, conn);

                        DataTable dtServer = new DataTable();
                        DataSet dataSet = new DataSet();

                        var command = new AdsCommand(sqlSelect, conn);
                        // Extends the timeout while the read reports progress, as
                        // command_ProgressMessage does.
                        command.ProgressMessage += command_ProgressMessage;
                        DbDataAdapter adapter = new AdsDataAdapter(command);
                        dtServer = new DataTable();
                        dataSet.Tables.Add(dtServer);
                        // Loads the schema first so column types come from the table; Port is then
                        // cast directly to int.
                        dtServer = adapter.FillSchema(dtServer, SchemaType.Source);
                        adapter.Fill(dtServer);

                        conn.Close();

                        for (int i = 0; i < dtServer.Rows.Count; i++)
                        {
                            var dr = dtServer.Rows[i];
                            AdsServerInfo adsServerInfo = new AdsServerInfo();
                            adsServerInfo.IP_Address = dr["IP Addr"].ToString();
                            adsServerInfo.Port = (int)dr["Port"];
                            adsServerInfo.Multicast_Address = dr["Multicast Addr"].ToString();
                            adsServerInfo.Server_Name = dr["Server Name"].ToString();

                            logger.Trace("found ADS Server: '{0}', IP Address: '{1}', Port: '{2}'", adsServerInfo.Server_Name, adsServerInfo.IP_Address, adsServerInfo.Port);

                            adsServers.Add(adsServerInfo);
                        }
                    }
                }
            }
            finally
            {

                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }

                if (File.Exists(dataFileName))
                {
                    File.Delete(dataFileName);
                }
            }

            return adsServers;
        }

        /// <summary>
        /// Adds 5 seconds to the sending command's timeout on every progress message.
        /// </summary>
        static void command_ProgressMessage(object sender, AdsInfoMessageEventArgs e)
        {
            if(sender.GetType() == typeof(AdsCommand))
            {
                (sender as AdsCommand).CommandTimeout += 5;
            }
        }

        /// <summary>
        /// Parses the string with the ADS builder and replaces the password value with a mask, for
        /// logging.
        /// </summary>
        public static string GetConnectionStringWithoutPassword(string connectionString)
        {
            AdsConnectionStringBuilder adsConnectionStringBuilder = new AdsConnectionStringBuilder(connectionString);
            adsConnectionStringBuilder.Password = "*****";
            return adsConnectionStringBuilder.ConnectionString;
        }

        public static string GetConnectionStringWithoutPassword(SecureString connectionString)
        {
          return GetConnectionStringWithoutPassword(connectionString.ToUnsecureString());
        }

        /// <summary>
        /// Returns an empty string when the key is absent; the SecureString overload wraps that
        /// result.
        /// </summary>
        public static string GetValueFromConnectionString(string connectionString, string valueName)
        {
            string value = string.Empty;

            AdsConnectionStringBuilder adsConnectionStringBuilder = new AdsConnectionStringBuilder(connectionString);

            object objValue;
            if(adsConnectionStringBuilder.TryGetValue(valueName, out objValue))
            {
                value = objValue.ToString();
            }
            return value;
        }

        public static SecureString GetValueFromConnectionString(SecureString connectionString, string valueName)
        {
            return GetValueFromConnectionString(connectionString.ToUnsecureString(), valueName).ToSecureString();
        }

        #endregion
    }
}
