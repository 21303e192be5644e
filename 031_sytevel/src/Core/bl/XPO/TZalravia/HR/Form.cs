/*
 * Renders a PDF for a single-record local ADS table file and opens it in the system's default
 * viewer. The constructor needs an existing file. Open first reads CLASSID and ADDRSALUT from that
 * table through UnSerialize, then picks a Crystal report by ClassID. It passes the salutation and
 * the file path as report parameters and exports a PDF next to the source. A lock file is written
 * beside the source while the viewer runs, and both the lock file and the PDF are deleted when the
 * viewer process exits.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HR
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Security;
  using CrystalDecisions.CrystalReports.Engine;
  using DevExpress.Xpo;
  using DevExpress.Xpo.DB;
  using sytevel.Common.Core;
  using sytevel.Common.Core.Xpo;
  using sytevel.Core.bl.Reporting.Model;
  using sytevel.Core.bl.XPO.TZalravia.Database;
  using sytevel.Service.Core.Xpo.Ads;
  using sytevel.Service.Core.Xpo.Ads.Enumerations;
  using sytevel.Service.Core.Xpo.Extensions;

  public class Form : IDisposable
  {
    public string ClassID { get; private set; }

    public string AddressSalutation { get; private set; }

    public FileInfo DataSourceFileInfo { get; private set; }

    /// <summary>
    /// Folder of the source file, which is also used as the ADS data source and as the PDF target
    /// folder.
    /// </summary>
    public string DataSourceDirectory
    {
      get
      {
        if (this.DataSourceFileInfo == null)
        {
          return null;
        }

        return this.DataSourceFileInfo.Directory.FullName;
      }
    }

    /// <summary>
    /// Fails early for a missing file, so the later steps can rely on DataSourceFileInfo being set.
    /// </summary>
    public Form(string dataSource)
    {
      if (!File.Exists(dataSource))
      {
        throw new FileNotFoundException($"Die Datei '{dataSource}' existiert nicht.");
      }

      this.DataSourceFileInfo = new FileInfo(dataSource);
    }

    /// <summary>
    /// Opens this instance.
    /// </summary>
    public bool Open()
    {
      bool retVal = false;

      try
      {
        // Must run first because it fills ClassID and AddressSalutation, which the report choice
        // and parameters below depend on.
        UnSerialize();

        #region CreateReport
        string reportID = string.Empty;

        // The comparison ignores case, so "d13" also selects HR1318New.rpt.
        if (this.ClassID.Equals("D13", StringComparison.OrdinalIgnoreCase))
        {
          reportID = "HR1318New.rpt";
        }
        else if (this.ClassID.Equals("D14", StringComparison.OrdinalIgnoreCase))
        {
          reportID = "HR14New.rpt";
        }

        if (!string.IsNullOrEmpty(reportID))
        {
          // The report file is expected in the Reports subfolder of the data layer's Bin32
          // directory.
          string fileName = Path.Combine
            (
            CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings.GetBin32Directory(),
            "Reports",
            reportID
            );

          CrystalReport report = CrystalReport.Load(fileName);
          
          report.SetParameterValue("FlagString", this.AddressSalutation);
          report.SetParameterValue("FromString", this.DataSourceFileInfo.FullName);

          #region Pdf Export

          // The PDF takes the source name with a .PDF extension in the same folder; for example, a
          // source named FORM.DBF gives FORM.PDF.
          string exportFile = Path.Combine(this.DataSourceDirectory, $"{Path.GetFileNameWithoutExtension(this.DataSourceFileInfo.Name)}.PDF");

          if (report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, exportFile))
          {
            // The lock file name is the full source path with ".LCK" appended, and its content is
            // that path.
            string lockFile = string.Format("{0}.LCK", this.DataSourceFileInfo.FullName);

            File.WriteAllText(lockFile, this.DataSourceFileInfo.FullName);
            if (!File.Exists(lockFile))
            {
              throw new FileNotFoundException($"Die Sperrdatei '{lockFile} existiert nicht.");
            }

            Process p = new Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo()
            {
              UseShellExecute = true,
              FileName = exportFile
            };
            // EnableRaisingEvents is required for Exited to fire, and that handler is what removes
            // the lock file and the PDF.
            p.EnableRaisingEvents = true;
            p.Exited += (s, e) =>
            {
              File.Delete(lockFile);
              File.Delete(exportFile);
              Logging.Write($"process '{p.StartInfo.FileName}' finished", LoggingSeverity.Debug);
            };

            // When Start reports that no process was started, only the lock file is removed and
            // the result stays false.
            if (!p.Start())
            {
              File.Delete($"{this.DataSourceFileInfo.FullName}.LCK");
              Logging.Write($"process '{p.StartInfo.FileName}' failed to start", LoggingSeverity.Debug);
            }
            else
            {
              Logging.Write($"process '{p.StartInfo.FileName}' started", LoggingSeverity.Debug);
              retVal = true;
            }
          }

          #endregion
        }

        #endregion
      }
      catch (Exception)
      {
        throw;
      }

      return retVal;
    }

    /// <summary>
    /// Opens the source folder as a local ADS data source and reads the first row of the table
    /// named after the source file. The connection, the data layer and the unit of work are each
    /// disposed when the read ends. If the table has no rows, ClassID and AddressSalutation keep
    /// their previous values.
    /// </summary>
    private void UnSerialize()
    {
      try
      {
        using (SecureString connectionString = this.GetConnectionString(this.DataSourceDirectory, AdsServerType.LOCAL))
        {
          IDisposable[] disposables;

          using (AdsSimpleDataLayer adsDataLayer = new AdsSimpleDataLayer(AdsConnectionHelper.GetAdsProvider(connectionString, AutoCreateOption.SchemaAlreadyExists, out disposables), disposables))
          {
            using (UnitOfWork session = new UnitOfWork(adsDataLayer))
            {
              // Double quotes in the file name are doubled so that the name stays valid inside the
              // quoted identifier; for example, A"B becomes "A""B".
              string tableName = Path.GetFileName(this.DataSourceFileInfo.FullName).Replace("\"", "\"\"");
              string selectSQLStatement = $"SELECT * FROM \"{tableName}\";";

              // With ExecuteQueryWithMetadata, ResultSet[0] describes the columns and ResultSet[1]
              // holds the data rows, which is why index 1 is read below.
              SelectedData data = session.ExecuteQueryWithMetadata(selectSQLStatement);
              Dictionary<string, int> columns = data.GetColumnNames();

              if (data.ResultSet[1].Rows.Count() > 0)
              {
                // Only the first row is used; break stops after it.
                foreach (SelectStatementResultRow row in data.ResultSet[1].Rows)
                {
                  this.ClassID = row.Values[columns["CLASSID"]].ToString();
                  this.AddressSalutation = row.Values[columns["ADDRSALUT"]].ToString();
                  break;
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Gets the connection string.
    /// </summary>
    /// <param name="datasource">The datasource.</param>
    /// <param name="serverType">Type of the server.</param>
    private SecureString GetConnectionString(string datasource, AdsServerType serverType)
    {
      SecureString retVal = null;

      try
      {
        using (var info = new AdsConnectionInfo()
        {
          DataSource = datasource,
          ServerType = serverType,
          TableType = global::sytevel.Service.Core.Xpo.Ads.Enumerations.AdsTableType.CDX,
          CharType = global::sytevel.Service.Core.Xpo.Ads.Enumerations.AdsCharType.OEM,
          AutoDiscovery = false
        })
        {
          info.AdsTryConnect(out retVal);
        }
      }
      catch (Exception)
      {
        throw;
      }

      return retVal;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
