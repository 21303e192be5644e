/*
 * Wraps a Crystal Reports file together with an XML sidecar that caches its title, description,
 * keywords, paper size, margins and prompt parameters. Load reads the sidecar and reopens the
 * report file only when the file's write time is later than LastUpdate. OpenReport copies metadata
 * out of the engine document and then closes it. ExportToDisk and PrintToPDF load the document on
 * demand, then apply logon, orientation, paper size and margins, fill missing parameters, clear
 * and rerun the per-machine report script, and export. The engine document is held in
 * reportDocument until Close, which also saves the sidecar and client settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using DevExpress.Xpo;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Core.Xml;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Extensions;
using sytevel.Config.Service.SYREVAN.Reporting;
using sytevel.Core.bl.Reporting.Model.Enumerations;
using sytevel.Service.Core;
using sytevel.Service.Core.Xpo.Ads;
using CloudService = sytevel.Service.Core.CloudService;

namespace sytevel.Core.bl.Reporting.Model
{
    /// <summary>
    /// Uses FileInfo, XmlFileName and Identity from the base class; Dispose closes the engine
    /// document before the base class disposes.
    /// </summary>
    public class CrystalReport : _Report
    {
        /// <summary>
        /// Keyword values read from the report's SummaryInfo keywords. In PrintToPDF, A6L forces
        /// landscape and A6P forces portrait, overriding Orientation; the comparison ignores case.
        /// </summary>
        private const string CORRECTIONTAG_A6L = "A6L";
        private const string CORRECTIONTAG_A6P = "A6P";

        #region Fields
        /// <summary>
        /// Null means not loaded, so IsClosed returns true. LoadReport creates the document on
        /// demand and Close releases it and sets it back to null, which is why each method that
        /// reads it calls LoadReport first.
        /// </summary>
        private CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument;
        /// <summary>
        /// Set by OpenReport when the report file's write time differs from LastUpdate; it makes
        /// Save rewrite the sidecar even when the sidecar already exists.
        /// </summary>
        private bool isDescriptionUpdated;
        /// <summary>
        /// Data layer for the report script and the script-table cleanup; while it is null, both
        /// steps do nothing.
        /// </summary>
        private IAdsDataLayer dataLayer;
        #endregion Fields

        #region Constructors

        public CrystalReport()
        {
        }

        public CrystalReport(string fileName) : base(fileName)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Logon values set by SetDatabaseLogon and kept out of the sidecar; UpdateDatabaseLogon
        /// applies them only when UserID is not empty.
        /// </summary>
        [XmlIgnore]
        private string UserID { get; set; }
        [XmlIgnore]
        private string Password { get; set; }
        [XmlIgnore]
        private string Database { get; set; }
        public DatabaseType DatabaseType { get; set; }
        public string ReportScriptTable { get; set; }
        public DateTime LastUpdate { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string Topics { get; set; }
        public string DialogSym { get; set; }
        public string CorrectionTag { get; set; }
        public List<Parameter> Parameters { get; set; }
        /// <summary>
        /// Margins and paper size as stored in the report file; PrintToPDF compares LeftMargin and
        /// TopMargin against LMOriginal and TMOriginal before changing margins.
        /// </summary>
        public int LMOriginal { get; set; }
        public int TMOriginal { get; set; }
        public int OrgSize { get; set; }
        /// <summary>
        /// Holds the int value of PaperOrientation; when exporting, any value other than Portrait
        /// is applied as Landscape.
        /// </summary>
        public int Orientation { get; set; }

        /// <summary>
        /// Runtime margin overrides that are not serialized; zero means keep the report's own
        /// margins.
        /// </summary>
        [XmlIgnore]
        public int LeftMargin { get; set; }
        [XmlIgnore]
        public int TopMargin { get; set; }
        [XmlIgnore]
        public string ParametersAsString
        {
            // Concatenates each parameter as ~Name~%Prompt%, leaving nothing between the percent
            // signs when there is no prompt. For example, A with prompt From and B with no prompt
            // give ~A~%From%~B~%%. A null Parameters list throws in the foreach.
            get
            {
                string str = string.Empty;
                foreach (var item in Parameters)
                {
                    str += string.Format("~{0}~%{1}%", item.Name, string.IsNullOrEmpty(item.Prompt) ? "" : item.Prompt);
                }

                return str;
            }
        }
        /// <summary>
        /// Left null for YOUCASH reports; Load looks it up by Identity, and OpenReport looks it up
        /// by file name if it is still null.
        /// </summary>
        [XmlIgnore]
        public ReportClientSettings ReportClientSettings { get; protected set; }

        [XmlIgnore]
        public bool IsDelayedPreviewPrint { get; set; }
        [XmlIgnore]
        public bool IsSuccessfullyCompleted { get; set; }
        [XmlIgnore]
        public string ExportFileName { get; set; }
        [XmlIgnore]
        public bool IsPreviewClosed { get; set; }
        /// <summary>
        /// Re-entry guard for PrintToPDF, set for one export and reset in that method's finally
        /// block.
        /// </summary>
        [XmlIgnore]
        public bool IsPrinting { get; private set; }
        [XmlIgnore]
        public bool IsClosed
        {
            get
            {
                if (reportDocument == null)
                    return true;

                return false;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// When the sidecar exists it is deserialized, and the metadata is refreshed only if the
        /// report file is newer than LastUpdate. Without a sidecar, the report file is opened and a
        /// new sidecar is written. FileInfo is set again from fileName after deserialization so it
        /// points at the requested file.
        /// </summary>
        public static CrystalReport Load(string fileName)
        {
            CrystalReport report = new CrystalReport(fileName);
            if (new FileInfo(report.XmlFileName).Exists)
            {
                report = XmlHelper.XmlUnSerialize<CrystalReport>(report.XmlFileName);
                report.FileInfo = new FileInfo(fileName);

                // YOUCASH reports get no client settings; ClientSettings.Default may be null, in
                // which case the settings stay null.
                if (report.DatabaseType != DatabaseType.YOUCASH)
                    report.ReportClientSettings = ClientSettings.Default?.GetReportClientSettings(report.Identity, report.Caption);

                if (report.FileInfo.LastWriteTime > report.LastUpdate)
                {
                    report.OpenReport();
                    report.Save();
                }
            }
            else
            {
                report.OpenReport();
                report.Save();
            }

            return report;
        }

        /// <summary>
        /// The finally block calls Close, so the engine document is closed even when reading fails,
        /// and Close's Save persists the harvested metadata.
        /// </summary>
        public void OpenReport()
        {
            try
            {
                LoadReport();

                // A changed write time marks the description as updated, so the Save inside Close
                // rewrites the sidecar.
                if (LastUpdate != FileInfo.LastWriteTime)
                {
                    LastUpdate = FileInfo.LastWriteTime;
                    isDescriptionUpdated = true;
                }

                Caption = reportDocument.SummaryInfo.ReportTitle;
                Description = reportDocument.SummaryInfo.ReportComments;
                Topics = reportDocument.SummaryInfo.ReportSubject;
                CorrectionTag = reportDocument.SummaryInfo.KeywordsInReport;

                // A DialogSym kept from the sidecar is preserved; only an empty one gets the
                // pctcpRLNoParameters default.
                if (string.IsNullOrEmpty(DialogSym))
                    DialogSym = "pctcpRLNoParameters";

                if (reportDocument.PrintOptions.PaperOrientation == PaperOrientation.Portrait)
                    Orientation = (int)PaperOrientation.Portrait;
                else
                    Orientation = (int)PaperOrientation.Landscape;

                OrgSize = (int)reportDocument.PrintOptions.PaperSize;
                LMOriginal = reportDocument.PrintOptions.PageMargins.leftMargin;
                TMOriginal = reportDocument.PrintOptions.PageMargins.topMargin;

                if (DatabaseType != DatabaseType.YOUCASH)
                {
                    if (ReportClientSettings == null)
                        ReportClientSettings = ClientSettings.Default?.GetReportClientSettings(FileInfo.Name, Caption);

                    if (ReportClientSettings != null)
                    {
                        // Fills in a default printer name when the client settings have none.
                        if (string.IsNullOrEmpty(ReportClientSettings.Printer))
                            ReportClientSettings.Printer = "Standarddrucker";

                        // The paper bin is copied from the report file each time the report is
                        // opened, so it replaces any stored value.
                        ReportClientSettings.PaperBin = (int)reportDocument.PrintOptions.PaperSource;

                        // A paper size of zero counts as unset and falls back to the report's own
                        // size; with OrgSize 9, PaperSize becomes 9.
                        if (ReportClientSettings.PaperSize == 0)
                        {
                            Logging.Write(string.Format("report '{0}' in file '{1}': set papersize to original papersize '{2}'", Caption, Identity, OrgSize), LoggingSeverity.Info);
                            ReportClientSettings.PaperSize = OrgSize;
                        }
                    }
                }

                // The list is rebuilt from scratch. Linked parameters and those whose usage is
                // NotInUse are skipped, and braces are stripped, so {Datum} is stored as Datum.
                Parameters = new List<Parameter>();
                foreach (ParameterFieldDefinition param in reportDocument.DataDefinition.ParameterFields)
                {
                    if (!param.IsLinked())
                    {
                        if (param.ParameterFieldUsage2.ToString() != (string)"NotInUse")
                        {
                            string paramName = param.Name.Replace("{", "").Replace("}", "");
                            Parameters.Add(new Parameter { Name = paramName, Prompt = param.PromptText });
                        }
                    }
                }
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Does nothing, not even Save, when the document is already closed. Otherwise it saves the
        /// sidecar and client settings before closing the engine document.
        /// </summary>
        public void Close()
        {
            if (reportDocument != null)
            {
                Save();
                reportDocument.Close();
                reportDocument = null;
                Logging.Write(string.Format("report '{0}' in file '{1}' closed", Caption, Identity), LoggingSeverity.Info);
            }
        }

        /// <summary>
        /// Leaves the document loaded. The match against engine parameter names is exact and
        /// case-sensitive, unlike the case-insensitive lookup into Parameters in SetParameterValue.
        /// </summary>
        public bool IsParameter(string name)
        {
            bool result = false;

            LoadReport();
            if (reportDocument != null)
            {
                foreach (CrystalDecisions.Shared.ParameterField item in reportDocument.ParameterFields)
                {
                    if (item.Name == name)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        // set an initial value for a parameter.  
        public bool SetParameterValue(string name, object value)
        {
            // A null value for a string parameter becomes an empty string. The value is also
            // copied into the matching Parameters entry, matched without regard to case, so
            // ValidateParameters and the report script see it. Returns true once the document is
            // loaded.
            bool result = false;

            LoadReport();
            if (reportDocument != null)
            {
                CrystalDecisions.Shared.ParameterField param = reportDocument.ParameterFields[name];
                if (param != null && param.ParameterValueType == ParameterValueKind.StringParameter && value == null)
                    value = string.Empty;

                reportDocument.SetParameterValue(name, value);
                Logging.Write(string.Format("set parameter '{2}' for report '{0}' in file '{1}' to value: '{3}'", Caption, Identity, name, value), LoggingSeverity.Info);

                // set ParameterField value to preview param.
                Parameter frSame = Parameters.Where(item => item.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                // Names not in Parameters, such as linked or unused fields, are still set on the
                // document but not mirrored.
                if (frSame != null)
                    frSame.Value = value;
                                
                result = true;
            }

            return result;
        }

        public string GetDatabaseServer()
        {
            string result = string.Empty;

            LoadReport();
            // Reads the server name from the connection of the first table only.
            if (reportDocument != null)
                result = reportDocument.Database.Tables[0].LogOnInfo.ConnectionInfo.ServerName;

            return result;
        }

        // set the database logon for this report.
        public void SetDatabaseLogon(string userID, string password, string database)
        {
            // Only stores the values; UpdateDatabaseLogon applies them during export or print. A
            // null or empty password is stored as an empty string.
            UserID = userID;
            Password = string.IsNullOrEmpty(password) ? "" : password;
            Database = database;
        }

        public void SetDataLayer(IAdsDataLayer datalayer)
        {
            try
            {
                // Assigning a data layer turns on the report script and the script-table cleanup
                // for later exports.
                dataLayer = datalayer;
                Logging.Write(string.Format("report '{0}' in file '{1}': set datalayer to: '{2}'", Caption, Identity, dataLayer?.GetType()), LoggingSeverity.Debug);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ExecuteReportScript()
        {
            try
            {
                if (dataLayer != null)
                { 
                    // Searches the report's own directory, top level only, for a script named
                    // after the report with a .CQL extension; for example, Orders.rpt looks for
                    // Orders.CQL.
                    FileInfo fileInfo = Enumerable.FirstOrDefault(Enumerable.OrderByDescending(Enumerable.ToList(FileInfo.Directory.GetFiles(string.Format("{0}.CQL", Path.GetFileNameWithoutExtension(FileInfo.Name)), SearchOption.TopDirectoryOnly)), file => file.LastWriteTime));
                    if (fileInfo != null && fileInfo.Exists)
                    {
                        DBScriptFile script = new DBScriptFile(dataLayer);
                        script.ReadScriptFile(fileInfo.FullName);

                        // Every cached parameter, including those whose Value is null, is passed
                        // to the script, followed by NETNAME set to the client machine name.
                        foreach (Parameter param in Parameters)
                        {
                            script.AddParameter(param.Name, param.Value);
                        }
                        script.AddParameter("NETNAME", RemoteDesktopServicesHelper.GetClientMachineName(true));

                        script.ExecuteScript();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes this client machine's rows from ReportScriptTable. Both export paths call it
        /// before the script runs and again after export, so the table keeps only the current run's
        /// rows for this machine.
        /// </summary>
        private void CleanUpReportScriptTable()
        {
            try
            {
                if (dataLayer != null)
                {
                    if (!string.IsNullOrEmpty(ReportScriptTable))
                    {
                        // validate ReportScriptTable.
                        Settings settings = new Settings();

                        var reportScriptTableName = Path.GetFileNameWithoutExtension(FileInfo.Name);

                        // The table must match the report's file name or appear in
                        // ValidReportScriptTables, both compared without regard to case, and must
                        // exist in the data layer. These checks run before the name is formatted
                        // into the DELETE command. Orders.rpt with ReportScriptTable ORDERS passes
                        // the first check.
                        if (!ReportScriptTable.Equals(reportScriptTableName, StringComparison.OrdinalIgnoreCase) && !settings.ValidReportScriptTables.Contains(ReportScriptTable, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidOperationException($"Die Tabelle '{ReportScriptTable}' für das ReportScript '{reportScriptTableName}' in der Datenbank '{DatabaseType}' ist ungültig.");

                        if (!dataLayer.HasTable(ReportScriptTable, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidOperationException($"Die Tabelle '{ReportScriptTable}' für das ReportScript '{reportScriptTableName}' in der Datenbank '{DatabaseType}' existiert nicht.");

                        string script = string.Format(CLEANUP_REPORTSCRIPTTABLE_CMD, ReportScriptTable);

                        using (var reportScriptUnitOfWork = new ExplicitUnitOfWork(dataLayer))
                        { 
                            // The machine name is bound as the named parameter NETNAME; only the
                            // checked table name is placed into the command text.
                            reportScriptUnitOfWork.ExecuteNonQuery(script, new string[] { "NETNAME" }, new object[] { RemoteDesktopServicesHelper.GetClientMachineName(true) });
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private const string CLEANUP_REPORTSCRIPTTABLE_CMD = "DELETE FROM [{0}] WHERE NETNAME = :NETNAME;";
        
        /// <summary>
        /// Applies the stored logon to every data source connection with an empty server name and a
        /// DataDirectory connection string built from Database. When UserID is empty, the
        /// connections are left as stored in the report.
        /// </summary>
        private void UpdateDatabaseLogon()
        {
            try
            {
                if (reportDocument != null)
                {
                    if (!string.IsNullOrEmpty(UserID))
                    {
                        Logging.Write(string.Format("report '{0}' in file '{1}': set database logon to user: '{2}', database: '{3}'", Caption, Identity, UserID, Database), LoggingSeverity.Info);
                        foreach (CrystalDecisions.Shared.IConnectionInfo conInfo in reportDocument.DataSourceConnections)
                        {
                            conInfo.SetLogon(UserID, Password);
                            conInfo.SetConnection("", string.Format("DataDirectory={0};RightsChecking=Off;TrimTrailingSpaces=True;", Database), false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        // export to disk; set any parameters before calling this method.
        public bool ExportToDisk(ExportFormatType exportFormatType, string exportFileName)
        {
            // Returns false when a YOUCASH report has no records, and no file is written in that
            // case; other database types export even when empty. Unlike PrintToPDF, it applies
            // margins whenever either one is non-zero and ignores CorrectionTag. The document
            // stays open afterwards, so Close or Dispose must follow.
            bool result = false;

            try
            {
                LoadReport();

                if (reportDocument != null)
                {
                    // Logon must be set before the script runs and before export, since both read
                    // data.
                    UpdateDatabaseLogon();

                    Logging.Write(string.Format("start exporting report '{0}' in file '{1}' to file '{3}', format type '{2}'.", Caption, Identity, exportFormatType, exportFileName), LoggingSeverity.Info);

                    if (Orientation == (int)PaperOrientation.Portrait)
                        reportDocument.PrintOptions.PaperOrientation = PaperOrientation.Portrait;
                    else
                        reportDocument.PrintOptions.PaperOrientation = PaperOrientation.Landscape;

                    if (LeftMargin != 0 || TopMargin != 0)
                        reportDocument.PrintOptions.ApplyPageMargins(new PageMargins(LeftMargin, TopMargin, 0, 0));

                    if (ReportClientSettings != null)
                        reportDocument.PrintOptions.PaperSize = GetPaperSizeFromInt(ReportClientSettings.PaperSize);

                    // Missing parameters are filled before the script runs, because the script
                    // receives the values from Parameters.
                    ValidateParameters();
                    CleanUpReportScriptTable();
                    ExecuteReportScript();

                    if (DatabaseType == DatabaseType.YOUCASH)
                    {
                        if (reportDocument.HasRecords)
                        {
                            reportDocument.ExportToDisk(exportFormatType, exportFileName);
                            result = true;
                        }
                    }
                    else
                    {
                        reportDocument.ExportToDisk(exportFormatType, exportFileName);
                        result = true;
                    }
                    CleanUpReportScriptTable();
                    Logging.Write(string.Format("report '{0}' in file '{1}' successfully exported to file {3}, format type '{2}'.", Caption, Identity, exportFormatType, exportFileName), LoggingSeverity.Info);
                }

            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Runs PrintToPDF on a thread-pool thread. The token only stops the task from starting if
        /// it is already cancelled; a running export is not interrupted.
        /// </summary>
        public async Task<Stream> PrintPDFAsync(CancellationToken cancellationToken)
        {
            Logging.Write(string.Format("report '{0}' in file '{1}': start exporting to pdf stream asynchron.", Caption, Identity), LoggingSeverity.Info);

            Stream pdf = await Task.Run(() => PrintToPDF(), cancellationToken).ConfigureAwait(false);

            Logging.Write(string.Format("report '{0}' in file '{1}': successfully exported to pdf stream asynchron.", Caption, Identity), LoggingSeverity.Info);

            return pdf;
        }

        /// <summary>
        /// Returns null without exporting when another PrintToPDF call is still running on this
        /// instance.
        /// </summary>
        public Stream PrintPDF()
        {
            Stream pdf = null;

            try
            {

                Logging.Write(string.Format("report '{0}' in file '{1}': start exporting to pdf stream.", Caption, Identity), LoggingSeverity.Info);

                pdf = PrintToPDF();

                Logging.Write(string.Format("report '{0}' in file '{1}': successfully exported to pdf stream.", Caption, Identity), LoggingSeverity.Info);
            }
            catch (Exception)
            {
                throw;
            }

            return pdf;
        }

        public void Save(bool forceUpdate=false)
        {
            // The sidecar is written when XmlFileName is set and the file is missing, when the
            // description was updated, or when forceUpdate is set. Unless forced, it is written
            // only outside the Customer environment. With an unchanged existing sidecar, only the
            // client settings are saved.
            if ((!string.IsNullOrEmpty(XmlFileName) && !File.Exists(XmlFileName) || isDescriptionUpdated) | forceUpdate)
            {
                if (forceUpdate || (CloudService.CurrentEnvironment.EnvironmentType != EnvironmentType.Customer))
                    XmlHelper.XmlSerialize(this, XmlFileName);
            }

            if (ReportClientSettings != null && DatabaseType != DatabaseType.YOUCASH)
                ClientSettings.Default.SaveReportClientSettings(ReportClientSettings);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Does nothing when a document is already loaded; otherwise it opens the report file at
        /// FileInfo.FullName.
        /// </summary>
        private void LoadReport()
        {
            if (reportDocument == null)
            {
                reportDocument = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                reportDocument.Load(FileInfo.FullName);
                Logging.Write(string.Format("report '{0}' in file '{1}': loaded", Caption, Identity), LoggingSeverity.Info);
            }
        }

        // validate any wrong/missing params and replace them.
        private void ValidateParameters()
        {
            // For each cached parameter whose engine field has no current value, it uses
            // Parameter.Value if present, otherwise a default by type. Fields that already have
            // values, for example from SetParameterValue, are left unchanged, and types not listed
            // get null. A time parameter gets "12:00:00", because hh formats midnight in 12-hour
            // form.
            LoadReport();

            if (reportDocument != null)
            {
                foreach (Parameter reportParam in Parameters)
                {
                    CrystalDecisions.Shared.ParameterField param = reportDocument.ParameterFields[reportParam.Name];

                    if (param.HasCurrentValue == false)
                    {
                        object value = null;

                        if (reportParam.Value != null)
                        {
                            Logging.Write($"report '{Caption}' in file '{Identity}': set parameter '{param.Name}' to value '{reportParam.Value}'");
                            reportDocument.SetParameterValue(param.Name, reportParam.Value);
                        }
                        else
                        {
                            if (param.ParameterValueType == ParameterValueKind.StringParameter)
                                value = string.Empty;
                            else if (param.ParameterValueType == ParameterValueKind.BooleanParameter)
                                value = false;
                            else if (param.ParameterValueType == ParameterValueKind.DateParameter)
                                value = default(DateTime).Date;
                            else if (param.ParameterValueType == ParameterValueKind.DateTimeParameter)
                                value = default(DateTime);
                            else if (param.ParameterValueType == ParameterValueKind.NumberParameter)
                                value = 0;
                            else if (param.ParameterValueType == ParameterValueKind.TimeParameter)
                                value = default(DateTime).ToString("hh:mm:ss");

                            Logging.Write($"report '{Caption}' in file '{Identity}': set parameter '{param.Name}' to default value '{value}'");
                            reportDocument.SetParameterValue(param.Name, value);
                        }
                    }
                }
            }
        }

        private PaperSize GetPaperSizeFromInt(int paperSizeAsInt)
        {
            PaperSize result = PaperSize.PaperA4;
            // 256 is mapped to PaperA4; every other int is cast straight to PaperSize without a
            // range check.
            if (paperSizeAsInt == 256)
                result = PaperSize.PaperA4;
            else
                result = (PaperSize)paperSizeAsInt;

            return result;
        }
        
        /// <summary>
        /// Returns null when a print is already running. The order of steps matters: Orientation is
        /// applied first and CorrectionTag then overrides it, and margins change only when a value
        /// is non-zero and differs from the original. With LeftMargin 0, TopMargin 500 and
        /// TMOriginal 360, margins (0, 500, 0, 0) are applied. The document stays open after
        /// export.
        /// </summary>
        private Stream PrintToPDF()
        {
            Stream pdf = null;
            try
            {
                if (!IsPrinting)
                {
                    IsPrinting = true;
                    if (reportDocument == null)
                        LoadReport();

                    UpdateDatabaseLogon();

                    if (Orientation == (int) PaperOrientation.Portrait)
                        reportDocument.PrintOptions.PaperOrientation = PaperOrientation.Portrait;
                    else
                        reportDocument.PrintOptions.PaperOrientation = PaperOrientation.Landscape;

                    if (!string.IsNullOrEmpty(CorrectionTag) && CorrectionTag.Equals(CORRECTIONTAG_A6L, StringComparison.OrdinalIgnoreCase))
                        reportDocument.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
                    else if (!string.IsNullOrEmpty(CorrectionTag) && CorrectionTag.Equals(CORRECTIONTAG_A6P, StringComparison.OrdinalIgnoreCase))
                        reportDocument.PrintOptions.PaperOrientation = PaperOrientation.Portrait;

                    Logging.Write(string.Format("report '{0}' in file '{1}': set orientation to: '{2}'", Caption, Identity, reportDocument.PrintOptions.PaperOrientation), LoggingSeverity.Info);

                    // YOUCASH reports have no client settings; they keep the report's paper size.
                    if (ReportClientSettings != null)
                    {
                        PaperSize paperSize = GetPaperSizeFromInt(ReportClientSettings.PaperSize);
                        Logging.Write(string.Format("report '{0}' in file '{1}': set papersize to: '{2}'", Caption, Identity, paperSize), LoggingSeverity.Info);
                        reportDocument.PrintOptions.PaperSize = paperSize;
                    }

                    if ((LeftMargin != 0 && LeftMargin != LMOriginal) || (TopMargin != 0 && TopMargin != TMOriginal))
                    {
                        Logging.Write(string.Format("report '{0}' in file '{1}': set margins LeftMargin: '{2}', TopMargin: '{3}'", Caption, Identity, LeftMargin, TopMargin), LoggingSeverity.Info);
                        reportDocument.PrintOptions.ApplyPageMargins(new PageMargins(LeftMargin, TopMargin, 0, 0));
                    }

                    ValidateParameters();
                    CleanUpReportScriptTable();
                    ExecuteReportScript();                    

                    // A YOUCASH report without records leaves pdf null, so the check below throws.
                    if (DatabaseType == DatabaseType.YOUCASH)
                    {
                        if (reportDocument.HasRecords)
                        {
                            pdf = reportDocument.ExportToStream(ExportFormatType.PortableDocFormat);
                        }
                    }
                    else
                    {
                        // throw if report has no records.
                        if (!reportDocument.HasRecords && !Identity.Equals("dummy.rpt", StringComparison.OrdinalIgnoreCase))
                            throw new InvalidOperationException($"Der Report '{Caption}' enthält keine Daten.");

                        // Other database types throw when there are no records, except for a
                        // report whose Identity is dummy.rpt.
                        pdf = reportDocument.ExportToStream(ExportFormatType.PortableDocFormat);
                    }

                    if (pdf == null)
                        throw new InvalidOperationException($"Der Report '{Caption}' enthält keine gültigen Daten.");

                    // Reached only when the export succeeded; if an exception is thrown, the rows
                    // written by the script are not deleted here.
                    CleanUpReportScriptTable();
                }
            }
            catch (ParameterFieldCurrentValueException)
            {
                // For reports with subreports, a missing-parameter error is reported through
                // ExceptionFactory with a message about missing values or no data; otherwise the
                // original exception is rethrown.
                if (reportDocument.Subreports.Count > 0)
                {
                    ExceptionFactory.ThrowIf(true, "Fehlende Parameterwerte oder der Report '{0}' enthält keine Daten.", Caption);
                }
                else
                {
                    throw;
                }
            }
            catch(System.NullReferenceException)
            {
                Logging.Write(string.Format("report '{0}' in file '{1}': failed to export to Stream with a NullReferenceException.", Caption, Identity), LoggingSeverity.Debug);
                throw;
            }
            finally
            {
                // Resetting the flag here lets a later PrintPDF call run again after a failed
                // export.
                IsPrinting = false;
            }
            
            return pdf;
        }

        public override void Dispose()
        {
            // Close saves the sidecar and client settings and releases the engine document before
            // the base class disposes.
            Close();
            base.Dispose();
        }

        #endregion Private Methods

    }
}
