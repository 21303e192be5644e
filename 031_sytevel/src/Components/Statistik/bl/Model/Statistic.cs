/*
 * Holds one statistic definition that is XML-serialized to StatisticFile, runs its SQL against
 * Advantage databases, and keeps the result table together with the field list derived from it.
 * Refresh checks the date range and calls RunScript, which substitutes placeholders into
 * SqlCommand (and SqlCommand2 on the XMIG path) and picks the query path by DatabaseType.
 * RefreshDataFields then rebuilds DataFields, and the object is saved back. A ".cube" file beside
 * StatisticFile is loaded, saved and deleted as raw bytes. Layouts are read from template and user
 * folders, and ExportAddresses writes selected address rows to a semicolon-separated file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security;

using Advantage.Data.Provider;
using System.Threading.Tasks;

using sytevel.Components.Statistik.bl.Model.Enumerations;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xml;
using sytevel.Common.Extensions;
using sytevel.Components.Statistik.bl.TPBCL;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Components.Statistik.bl.Model
{
    public class Statistic
    {
        /// <summary>
        /// The collections are created here because their setters are private, so deserialization
        /// fills the DataFields list made here instead of replacing it. Data starts with no
        /// columns, which RefreshDataFields treats as "not yet loaded".
        /// </summary>
        public Statistic()
        {
            Layouts=new List<Layout>();
            DataFields=new List<DataField>();
            Data=new System.Data.DataTable();
        }

        public string Caption { get; set; }
        public string PeriodDescription { get; set; }
        public DatabaseType DatabaseType { get; set; }
        public string ExtensionDatabaseCaption { get; set; }
        [XmlArrayItem(Type=typeof(DataField))]
        public List<DataField> DataFields { get; private set; }
        /// <summary>
        /// Persists SqlCommand inside a CDATA section so SQL text containing characters such as
        /// &lt; or &amp; is stored literally. SqlCommand itself is XmlIgnore with a private setter,
        /// so deserialization sets it only through this property's setter.
        /// </summary>
        [XmlElement(ElementName = "SqlCommand")]
        public XmlCDataSection SqlCommandAsCData
        {
             get
             {
                 XmlDocument xmlDocument = new XmlDocument();
                 return xmlDocument.CreateCDataSection(SqlCommand);
             }
             set
             {
                 SqlCommand = value.Value;
             }
        }
        /// <summary>
        /// The same CDATA round trip for SqlCommand2, which RunScript reads only on the XMIG path,
        /// once per location.
        /// </summary>
        [XmlElement(ElementName = "SqlCommand2")]
        public XmlCDataSection SqlCommandAsCData2
        {
             get
             {
                 XmlDocument xmlDocument = new XmlDocument();
                 return xmlDocument.CreateCDataSection(SqlCommand2);
             }
             set
             {
                 SqlCommand2 = value.Value;
             }
        }
        /// <summary>
        /// FromDate and ThroughDate are persisted and fill %FROMDATE% and %THROUGHDATE% in the
        /// scripts. Refresh rejects a FromDate later than ThroughDate, but equal dates are allowed.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ThroughDate { get; set; }
        /// <summary>
        /// Set to the local time at the end of each successful Refresh.
        /// </summary>
        public DateTime LastRefresh { get; set; }

        [XmlIgnore]
        public string SqlCommand { get; private set; }
        [XmlIgnore]
        public string SqlCommand2 { get; private set; }
        /// <summary>
        /// The result of the last RunScript; after RefreshDataFields its column names are the
        /// DataField captions.
        /// </summary>
        [XmlIgnore]
        public DataTable Data { get; private set; }
        [XmlIgnore]
        public List<Layout> Layouts { get; private set; }
        /// <summary>
        /// The path of the serialized definition; the cube file path is derived from it by swapping
        /// its extension for ".cube".
        /// </summary>
        [XmlIgnore]
        public string StatisticFile { get; set; }
        [XmlIgnore]
        public StatisticCenter StatisticCenter { get; set; }

        #region public void ExportAddresses(List<string> uoidList, string exportFile)

        /// <summary>
        /// Writes one semicolon-separated line per UOID found in blcDIPatientAddress to exportFile,
        /// preceded by a header of column names. Each UOID is queried separately. Only queries
        /// returning exactly one row produce a line, and a UOID listed twice is written once. UOID
        /// and INAKTIV are left out of both the header and the lines. An empty uoidList still
        /// creates exportFile, with no lines in it.
        /// </summary>
        public void ExportAddresses(List<string> uoidList, string exportFile)
        {
            AdsConnection adsConnection=null;
            StreamWriter streamWriter=null;

            try
            {
                // Stays false until the header has been built from the first query's schema, so
                // the header follows the first UOID's query even if that query returns no row.
                bool firstExport=false;
                // Keyed by UOID so repeats are dropped; the header is stored first, under the key
                // "#HEADER".
                Dictionary<string, string> exportLines=new Dictionary<string, string>();
                var accountInfo=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo;
                adsConnection=new AdsConnection(TZalraviaConnectionHelper
                    .GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "CONNECTION_KEY_PLACEHOLDER", false)
                    .ToUnsecureString());
                adsConnection.Open();

                foreach (string uoid in uoidList)
                {
                    string sql="SELECT * FROM blcDIPatientAddress WHERE UOID = :uoid;";

                    DataTable schema=new DataTable();
                    AdsCommand adsCommand=new AdsCommand(sql, adsConnection);
                    // The UOID is bound as the :uoid parameter rather than being written into the
                    // SQL text.
                    adsCommand.Parameters.Add(new AdsParameter("uoid", uoid));
                    AdsDataAdapter da=new AdsDataAdapter(adsCommand);
                    // FillSchema gives the table its columns even when no row matches, which the
                    // header loop below relies on.
                    schema=da.FillSchema(schema, System.Data.SchemaType.Source);
                    da.Fill(schema);
                    if (!firstExport)
                    {
                        string headerLine=String.Empty;
                        foreach (DataColumn item in schema.Columns)
                        {
                            if (item.ColumnName!="UOID"&&item.ColumnName!="INAKTIV")
                            {
                                if (headerLine!=String.Empty)
                                {
                                    headerLine+=";";
                                }

                                headerLine+=String.Format("{0}", item.ColumnName);
                            }
                        }
                        exportLines.Add("#HEADER", headerLine);
                        firstExport=true;
                    }

                    // A UOID with zero or several matching rows is skipped entirely.
                    if (schema.Rows.Count==1)
                    {
                        var line=GetCSVStringFromDataRow(schema.Rows[0]);
                        if (!exportLines.ContainsKey(uoid))
                            exportLines.Add(uoid, line);
                    }
                }

                // The file is opened only after all queries finish, so a failing query leaves an
                // existing exportFile as it was; on success StreamWriter overwrites that file.
                streamWriter=new StreamWriter(exportFile);

                foreach (var item in exportLines)
                {
                    streamWriter.WriteLine(item.Value);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure. The writer is flushed before closing so buffered
                // lines reach the file.
                if (adsConnection!=null)
                    adsConnection.Close();
                if (streamWriter!=null)
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
        }

        #endregion public void ExportAddresses(List<string> uoidList, string exportFile)

        #region public MemoryStream LoadCubeStream()

        /// <summary>
        /// Returns the bytes of the ".cube" file beside StatisticFile, or an empty stream when that
        /// file does not exist. Example: StatisticFile C:\s\Sales.xml gives C:\s\Sales.cube. The
        /// bytes are read straight into the MemoryStream buffer after SetLength, so the returned
        /// stream's Position stays 0 and it can be read at once.
        /// </summary>
        public MemoryStream LoadCubeStream()
        {
            MemoryStream cubeStream=new MemoryStream();
            FileStream fileStream=null;

            try
            {
                FileInfo fileInfo=new FileInfo(StatisticFile);
                // Cutting the extension's length (dot included) from FullName keeps everything
                // before the last dot, so "Sales.xml" becomes "Sales.cube". A file with no
                // extension just has ".cube" appended.
                string cubeFile=fileInfo.FullName.Substring(0, ((fileInfo.FullName.Length)-(fileInfo.Extension.Length)))+".cube";

                if (File.Exists(cubeFile))
                {
                    // FileShare.None keeps other handles from opening the cube while it is being
                    // read.
                    fileStream = new FileStream(cubeFile, FileMode.Open, FileAccess.Read, FileShare.None);
                    cubeStream.SetLength(fileStream.Length);
                    fileStream.Read(cubeStream.GetBuffer(), 0, (int)fileStream.Length);
                }
            }
            catch(UnauthorizedAccessException ue)
            {
                // Rethrown with a message naming StatisticFile rather than the cube path, keeping
                // the original exception as the inner exception.
                throw new UnauthorizedAccessException(string.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", StatisticFile), ue);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (fileStream!=null)
                {
                    fileStream.Close();
                }
            }

            return cubeStream;
        }

        /// <summary>
        /// Writes all of cubeStream to the ".cube" file beside StatisticFile, with the path derived
        /// as in LoadCubeStream. MemoryStream.WriteTo copies the entire contents regardless of
        /// Position, so the caller need not rewind the stream.
        /// </summary>
        public void SaveCubeStream(MemoryStream cubeStream)
        {
            FileStream fileStream=null;

            try
            {
                FileInfo fileInfo=new FileInfo(StatisticFile);
                string cubeFile=fileInfo.FullName.Substring(0, ((fileInfo.FullName.Length)-(fileInfo.Extension.Length)))+".cube";

                // Create truncates an existing file, so a shorter cube written over a longer one
                // leaves no old trailing bytes in the file.
                fileStream=new FileStream(cubeFile, FileMode.Create, FileAccess.ReadWrite);
                cubeStream.WriteTo(fileStream);
                fileStream.Flush();
            }
            catch(UnauthorizedAccessException ue)
            {
                throw new UnauthorizedAccessException(string.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", StatisticFile), ue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fileStream!=null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Removes the ".cube" file beside StatisticFile if it is present; a missing file is not an
        /// error. Unlike the load and save methods, an access error here names the cube path.
        /// </summary>
        public void DeleteCubeFile()
        {
            string cubeFile=String.Empty;
            try
            {
                FileInfo fileInfo=new FileInfo(StatisticFile);
                cubeFile=fileInfo.FullName.Substring(0, ((fileInfo.FullName.Length)-(fileInfo.Extension.Length)))+".cube";
                if (File.Exists(cubeFile))
                {
                    File.Delete(cubeFile);
                }
            }
            catch (UnauthorizedAccessException ue)
            {
                throw new UnauthorizedAccessException(string.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", cubeFile), ue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion public MemoryStream LoadCubeStream()

        /// <summary>
        /// Reruns the query for FromDate through ThroughDate, replaces Data, stamps LastRefresh,
        /// rebuilds DataFields and saves the definition. RunScript returns null for an unhandled
        /// DatabaseType or a failed extension-database connect, which ends here as an
        /// InvalidOperationException before Data is changed.
        /// </summary>
        public void Refresh()
        {
            if (FromDate>ThroughDate)
                throw new ArgumentException(String.Format("Das Von Datum '{0}' darf nicht größer als das Bis Datum '{1}' sein.", FromDate, ThroughDate));

            var data=RunScript(FromDate, ThroughDate);
            if (data==null)
                throw new InvalidOperationException(String.Format("Die Daten der Statistik '{0}' konnten nicht geladen werden.", Caption));
            Data=data;
            LastRefresh=DateTime.Now;

            // Must follow the assignment of Data, because RefreshDataFields builds the fields from
            // Data's columns and renames them.
            RefreshDataFields();
            // Data, Layouts, StatisticFile and the plain SQL properties are XmlIgnore. What is
            // saved is the range, LastRefresh, DataFields and the CDATA-wrapped SQL, not the
            // result rows.
            XmlHelper.XmlSerialize(this, StatisticFile);
        }

        /// <summary>
        /// Rebuilds DataFields from Data, one DataField per column in column order, and renames
        /// each column to that field's Caption.
        /// </summary>
        public void RefreshDataFields()
        {
            try
            {
                // Cleared first so that repeated calls do not accumulate fields.
                DataFields.Clear();

                // With no columns loaded, a one-day refresh for today is run only to obtain the
                // column schema; Refresh calls back into this method, which then takes the else
                // branch, and the original range is restored afterwards. The today-only result
                // stays in Data; the file is saved again with the restored range.
                if (Data.Columns.Count==0)
                {
                    // Daten wurden noch nicht geladen, Felder im Cube sind nicht eindeutig!
                    var currentFromDate=this.FromDate;
                    var currentThroughDate=this.ThroughDate;
                    this.FromDate=DateTime.Now;
                    this.ThroughDate=DateTime.Now;
                    Refresh();
                    this.FromDate=currentFromDate;
                    this.ThroughDate=currentThroughDate;
                    XmlHelper.XmlSerialize(this, StatisticFile);
                }
                else
                {
                    foreach (DataColumn column in Data.Columns)
                    {
                        DataField dataField=new DataField();
                        dataField.Parse(column);
                        // Renaming makes Data's columns match the captions in DataFields.
                        // DataTable rejects duplicate column names, so two columns parsed to the
                        // same caption throw a DuplicateNameException.
                        column.ColumnName=dataField.Caption;
                        DataFields.Add(dataField);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// On a background task, appends to Layouts every top-level *.xml file in
        /// templateDirectory\Caption and userDataDirectory\Caption, each deserialized as a Layout
        /// and linked back to this Statistic. It then drops any layout whose File no longer exists.
        /// Layouts is not cleared first, so entries from earlier calls remain.
        /// </summary>
        public async Task LoadLayoutsAsync(string templateDirectory, string userDataDirectory)
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    string userDataStatisticDirectory="";
                    #region template
                    if (Directory.Exists(Path.Combine(templateDirectory, Caption)))
                    {
                        DirectoryInfo di=new DirectoryInfo(Path.Combine(templateDirectory, Caption));
                        foreach (var item in di.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
                        {
                            var layout=XmlHelper.XmlUnSerialize<Layout>(item.FullName);
                            layout.Statistic=this;
                            // Template IDs carry the folder name, for example "Sales - Top.xml",
                            // while user layouts below get the bare "Top.xml", so the same file
                            // name in both folders gives distinct IDs.
                            layout.ID=item.Directory.Name+" - "+item.Name; // damit zwischen Vorlagen und Benutzer unterschieden werden kann ...
                            layout.File=item.FullName;
                            // A layout file that does not state its type is taken as a template
                            // here and as a user layout in the user folder.
                            if (layout.LayoutType==LayoutType.Unknown)
                                layout.LayoutType=LayoutType.Template;
                            Layouts.Add(layout);
                        }
                    }
                    userDataStatisticDirectory=Path.Combine(userDataDirectory, Caption);
                    if (!Directory.Exists(userDataStatisticDirectory))
                    {
                        // A newly created folder is empty, so nothing is read from it in that
                        // case.
                        Directory.CreateDirectory(userDataStatisticDirectory);
                    }
                    else
                    {
                        DirectoryInfo di=new DirectoryInfo(userDataStatisticDirectory);
                        foreach (FileInfo item in di.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
                        {
                            var layout=XmlHelper.XmlUnSerialize<Layout>(item.FullName);
                            layout.Statistic=this;
                            layout.ID=item.Name;
                            layout.File=item.FullName;
                            if (layout.LayoutType==LayoutType.Unknown)
                                layout.LayoutType=LayoutType.User;
                            Layouts.Add(layout);
                        }
                    }
                    #endregion template

                    #region group by delete
                    // Layouts are collected first and removed afterwards, because removing from
                    // Layouts inside its own foreach would throw an InvalidOperationException.
                    var removeLayouts=new List<Layout>();
                    foreach (var layout in Layouts)
                    {
                        // Layouts loaded in this call come from files just listed, so this pass
                        // drops any whose file has vanished since, and also entries from earlier
                        // calls whose file is gone.
                        if (!File.Exists(layout.File))
                        {
                            removeLayouts.Add(layout);
                        }
                    }
                    foreach (var item in removeLayouts)
                    {
                        Layouts.Remove(item);
                    }
                    #endregion group by delete
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region private string GetCSVStringFromDataRow(DataRow row)

        /// <summary>
        /// Joins the row's values with semicolons in column order, skipping UOID and INAKTIV to
        /// match the header in ExportAddresses. Each value is formatted with String.Format and
        /// trimmed, and DBNull becomes an empty text. Example: columns UOID, NAME, CITY, INAKTIV
        /// holding 7, "X1 ", "Y2", false give "X1;Y2".
        /// </summary>
        private string GetCSVStringFromDataRow(DataRow row)
        {
            string csvString=String.Empty;

            foreach (var item in row.Table.Columns)
            {
                if (((DataColumn)item).ColumnName!="UOID"&&((DataColumn)item).ColumnName!="INAKTIV")
                {
                    if (csvString!=String.Empty)
                    {
                        csvString+=";";
                    }

                    string value=String.Format("{0}", row[(DataColumn)item]).Trim();
                    csvString+=value;
                }
            }

            return csvString;
        }

        #endregion private string GetCSVStringFromDataRow(DataRow row)

        /// <summary>
        /// Runs the statistic query for the given range and returns its rows, choosing the path by
        /// DatabaseType. XMIG queries once per location (plus SqlCommand2 if it is set) and merges
        /// the results. EXTENSION queries the database named by ExtensionDatabaseCaption. TPBCL
        /// queries the main database. Any other type returns null. Exceptions are logged and
        /// rethrown.
        /// </summary>
        private DataTable RunScript(DateTime fromDate, DateTime throughDate)
        {
            DataSet ds=new DataSet();
            // Turning EnforceConstraints off suspends constraint checks for resultTable once it is
            // added to this DataSet, so merging results from several locations does not fail on
            // them.
            ds.EnforceConstraints=false;
            DataTable resultTable=null;

            try
            {
                // Dates are substituted as four-digit year, month and day joined by hyphens. The
                // EXTENSION and TPBCL paths use this script as it is, while XMIG rebuilds it from
                // SqlCommand for each location.
                var script=SqlCommand;
                script=script.Replace("%FROMDATE%", fromDate.ToString("yyyy-MM-dd"));
                script=script.Replace("%THROUGHDATE%", throughDate.ToString("yyyy-MM-dd"));
                Logging.Write(string.Format("SQL Script:"+System.Environment.NewLine+"{0}", script), LoggingSeverity.Debug);

                if (this.DatabaseType==DatabaseType.XMIG)
                {
                    // A successful GetLocations returns at least one entry, so resultTable is
                    // always created on this path.
                    var locations=GetLocations();
                    foreach (var item in locations)
                    {
                        script=SqlCommand;
                        script=script.Replace("%FROMDATE%", fromDate.ToString("yyyy-MM-dd"));
                        script=script.Replace("%THROUGHDATE%", throughDate.ToString("yyyy-MM-dd"));
                        // Besides the dates, the location's values go into %XMIG% and %LOCATION%;
                        // the connection itself always goes to the main database of the default
                        // data layer.
                        script=script.Replace("%XMIG%", item.ConnectionString);
                        script=script.Replace("%LOCATION%", item.Name);
                        Logging.Write(string.Format("SQL Script:"+System.Environment.NewLine+"{0}", script), LoggingSeverity.Debug);
                        var accountInfo=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo;
                        using (var securePassword=TZalraviaConnectionHelper.GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "CONNECTION_KEY_PLACEHOLDER", false))
                        {
                            using (AdsConnection adsConnection=new AdsConnection(securePassword.ToUnsecureString()))
                            {
                                adsConnection.Open();
                                using (AdsCommand adsCommand=new AdsCommand(script, adsConnection))
                                {
                                    adsCommand.ProgressMessage+=command_ProgressMessage;
                                    using (AdsDataAdapter da=new AdsDataAdapter(adsCommand))
                                    {
                                        // Only the first query fixes resultTable's columns through
                                        // FillSchema. Later results are filled into a temporary
                                        // table and merged in, and Merge appends any columns that
                                        // resultTable lacks.
                                        if (resultTable==null)
                                        {
                                            resultTable=new DataTable();
                                            ds.Tables.Add(resultTable);
                                            resultTable=da.FillSchema(resultTable, System.Data.SchemaType.Source);
                                        }

                                        using (DataTable dt=da.FillSchema(new DataTable(), System.Data.SchemaType.Source))
                                        {
                                            da.Fill(dt);
                                            Logging.Write(string.Format("RunScript Merge ..."), LoggingSeverity.Debug);
                                            // If FillSchema set a primary key, Merge updates rows
                                            // with equal key values instead of adding them again.
                                            resultTable.Merge(dt);
                                            Logging.Write(string.Format("RunScript Merge ... successful"), LoggingSeverity.Debug);

                                        }
                                    }
                                }
                                adsConnection.Close();
                            }
                        }

                        // SqlCommand2 is optional. When it is set, it runs for the same location
                        // with the same substitutions, and its rows go into the same resultTable.
                        if (String.IsNullOrEmpty(SqlCommand2))
                            continue;
                        script=SqlCommand2;
                        script=script.Replace("%FROMDATE%", fromDate.ToString("yyyy-MM-dd"));
                        script=script.Replace("%THROUGHDATE%", throughDate.ToString("yyyy-MM-dd"));
                        script=script.Replace("%XMIG%", item.ConnectionString);
                        script=script.Replace("%LOCATION%", item.Name);
                        Logging.Write(string.Format("SQL Script:"+System.Environment.NewLine+"{0}", script), LoggingSeverity.Debug);
                        accountInfo=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo;
                        using (var securePassword=TZalraviaConnectionHelper.GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "CONNECTION_KEY_PLACEHOLDER", false))
                        {
                            using (AdsConnection adsConnection=new AdsConnection(securePassword.ToUnsecureString()))
                            {
                                adsConnection.Open();
                                using (AdsCommand adsCommand=new AdsCommand(script, adsConnection))
                                {
                                    adsCommand.ProgressMessage+=command_ProgressMessage;
                                    using (AdsDataAdapter da=new AdsDataAdapter(adsCommand))
                                    {
                                        if (resultTable==null)
                                        {
                                            resultTable=new DataTable();
                                            ds.Tables.Add(resultTable);
                                            resultTable=da.FillSchema(resultTable, System.Data.SchemaType.Source);
                                        }

                                        using (DataTable dt=da.FillSchema(new DataTable(), System.Data.SchemaType.Source))
                                        {
                                            da.Fill(dt);
                                            Logging.Write(string.Format("RunScript Merge ..."), LoggingSeverity.Debug);
                                            resultTable.Merge(dt);
                                            Logging.Write(string.Format("RunScript Merge ... successful"), LoggingSeverity.Debug);

                                        }
                                    }
                                }
                                adsConnection.Close();
                            }
                        }
                    }
                }
                else if (this.DatabaseType==DatabaseType.EXTENSION)
                {
                    // Throws when no AMMAIN entry for ExtensionDatabaseCaption yields a ".ADD"
                    // path.
                    ExtensionDatabase extensionDatabase=GetExtensionDatabase();
                    if (extensionDatabase==null)
                        throw new InvalidOperationException(String.Format("Die Erweiterungsdatenbank '{0}' wurde nicht gefunden.", ExtensionDatabaseCaption));
                    SecureString securePassword=null;
                    // Connects to the extension database as ADSSYS with an empty password. The
                    // string AdsTryConnect puts into securePassword is used below as the
                    // connection string; when it is null, nothing is queried and null is returned.
                    AdsConnectionInfo adsConnectionInfo=new AdsConnectionInfo()
                    {
                        DataSource=extensionDatabase.ConnectionString,
                        AutoDiscovery=true,
                        ServerType=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ServerType,
                        UserID="ADSSYS",

                        Password=String.Empty.ToSecureString()
                    };
                    // The connection info is disposed right after the connect attempt; only the
                    // output string is used afterwards.
                    using (adsConnectionInfo)
                    {
                        adsConnectionInfo.AdsTryConnect(out securePassword);
                    }
                    if (securePassword != null)
                    {
                        resultTable = new DataTable();
                        using (securePassword)
                        {
                            var connectionString = securePassword.ToUnsecureString();
                            using (AdsConnection adsConnection = new AdsConnection(connectionString))
                            {
                                adsConnection.Open();
                                using (AdsCommand adsCommand = new AdsCommand(script, adsConnection))
                                {
                                    adsCommand.ProgressMessage += command_ProgressMessage;
                                    using (AdsDataAdapter da = new AdsDataAdapter(adsCommand))
                                    {
                                        resultTable = da.FillSchema(resultTable, System.Data.SchemaType.Source);
                                        da.Fill(resultTable);
                                    }
                                }
                                adsConnection.Close();
                            }
                        }
                    }
                }
                else if (this.DatabaseType==DatabaseType.TPBCL)
                {
                    // Runs the date-substituted script once on the main database. A query with no
                    // rows still returns a table with columns, because FillSchema runs first.
                    resultTable=new DataTable();
                    var accountInfo=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo;
                    using (var securePassword=TZalraviaConnectionHelper.GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "CONNECTION_KEY_PLACEHOLDER", false))
                    {
                        using (AdsConnection adsConnection=new AdsConnection(securePassword.ToUnsecureString()))
                        {
                            adsConnection.Open();
                            using (AdsCommand adsCommand=new AdsCommand(script, adsConnection))
                            {
                                adsCommand.ProgressMessage+=command_ProgressMessage;
                                using (AdsDataAdapter da=new AdsDataAdapter(adsCommand))
                                {
                                    resultTable=da.FillSchema(resultTable, System.Data.SchemaType.Source);
                                    da.Fill(resultTable);
                                }
                            }
                            adsConnection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw ex;
            }

            return resultTable;
        }

        /// <summary>
        /// Each progress message raised by an AdsCommand adds five seconds to that command's
        /// CommandTimeout; senders of any other type are ignored.
        /// </summary>
        private void command_ProgressMessage(object sender, AdsInfoMessageEventArgs e)
        {
            if (sender.GetType()==typeof(AdsCommand))
            {
                (sender as AdsCommand).CommandTimeout+=5;
            }
        }

        /// <summary>
        /// Reads each DBLOCATN row into a DatabaseLocation named by USERKEY, pointing at an
        /// XMIG.ADD file. Its folder is CONNECTIONSTRING with the first two characters dropped,
        /// combined with the directory of the connection's DataSource. Example: DataSource
        /// C:\db\MAIN.ADD and CONNECTIONSTRING "ABLOC1" give C:\db\LOC1\XMIG.ADD. A value shorter
        /// than two characters throws, and the error is logged and rethrown.
        /// </summary>
        private List<DatabaseLocation> GetLocations()
        {
            List<DatabaseLocation> dbLocations=new List<DatabaseLocation>();

            AdsConnection adsConnection=null;

            try
            {
                string dataBaseDirectory=string.Empty;
                var accountInfo=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo;
                adsConnection=new AdsConnection(TZalraviaConnectionHelper
                    .GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "CONNECTION_KEY_PLACEHOLDER", false)
                    .ToUnsecureString());
                adsConnection.Open();

                dataBaseDirectory=Path.GetDirectoryName(adsConnection.DataSource);

                AdsDataReader adsDataReader=new AdsCommand("SELECT USERKEY, CONNECTIONSTRING FROM DBLOCATN;", adsConnection).ExecuteReader();
                while (adsDataReader.Read())
                {
                    string locationCaption=adsDataReader["USERKEY"].ToString().Trim();
                    string locationConnectionString=adsDataReader["CONNECTIONSTRING"].ToString().Trim();
                    string xmigFile=Path.Combine(dataBaseDirectory, locationConnectionString.Substring(2, locationConnectionString.Length-2))+"\\XMIG.ADD";
                    DatabaseLocation databaseLocation=new DatabaseLocation(locationCaption, xmigFile);
                    dbLocations.Add(databaseLocation);
                }

                // With no DBLOCATN rows, a single location with an empty name and the TPX folder
                // is used, so a successful call never returns an empty list.
                if (dbLocations.Count==0)
                {
                    // von TPX
                    string locationCaption="";
                    string xmigFile=Path.Combine(dataBaseDirectory, "TPX")+"\\XMIG.ADD";
                    DatabaseLocation databaseLocation=new DatabaseLocation(locationCaption, xmigFile);
                    dbLocations.Add(databaseLocation);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw ex;
            }
            finally
            {
                // The connection is closed whether reading succeeded or threw.
                if (adsConnection!=null)
                {
                    adsConnection.Close();
                }
            }

            return dbLocations;
        }

        /// <summary>
        /// Looks up AMMAIN entries with the given caption, _UOID 'ZE1' and command line
        /// EDCLIENT\EDCLIENT.EXE, and takes the database path from ARGUMENTS up to and including
        /// the first ".ADD" (case-sensitive). Example: arguments "C:\ext\DATA.ADD -x" give
        /// C:\ext\DATA.ADD. Rows without ".ADD" are skipped. With several matches the last row read
        /// wins, and with none null is returned.
        /// </summary>
        private ExtensionDatabase GetExtensionDatabase()
        {
            ExtensionDatabase extensionDatabase=null;

            AdsConnection adsConnection=null;

            try
            {
                var accountInfo=CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().AccountInfo;
                adsConnection=new AdsConnection(TZalraviaConnectionHelper
                    .GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "CONNECTION_KEY_PLACEHOLDER", false)
                    .ToUnsecureString());
                adsConnection.Open();
                AdsCommand adsCommand=new AdsCommand("SELECT CAPTION, ARGUMENTS FROM AMMAIN WHERE CAPTION = :caption AND _UOID = 'ZE1' AND TRIM(COMMANDLINE) = 'EDCLIENT\\EDCLIENT.EXE';", adsConnection);
                // A null caption is sent as an empty string, so the parameter always has a value.
                adsCommand.Parameters.Add(new AdsParameter("caption", this.ExtensionDatabaseCaption ?? string.Empty));
                AdsDataReader adsDataReader=adsCommand.ExecuteReader();
                while (adsDataReader.Read())
                {
                    string caption=adsDataReader["CAPTION"].ToString().Trim();
                    string argument=adsDataReader["ARGUMENTS"].ToString().Trim();
                    int indexOf=argument.IndexOf(".ADD", 0);
                    string database=string.Empty;
                    if (indexOf>=0)
                    {
                        database=argument.Substring(0, indexOf+4);
                    }
                    if (database!=string.Empty)
                    {
                        extensionDatabase=new ExtensionDatabase(caption, database);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw ex;
            }
            finally
            {
                if (adsConnection!=null)
                {
                    adsConnection.Close();
                }
            }

            return extensionDatabase;
        }
    }
}
