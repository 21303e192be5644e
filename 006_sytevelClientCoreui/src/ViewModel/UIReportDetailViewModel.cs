/*
 * Holds one report as Data and lets the user reset its parameters, print it, export it to a PDF
 * opened from the temp folder, or open it in a preview document. Print, export and preview each
 * build a new instance of Data's runtime type, copy Data's parameter values onto it by name and
 * turn off the parameter prompt, so Data serves only as the holder of parameter values. Each of
 * these runs through ExecuteAsync with a waiting message. All commands are disabled while
 * IsProgressVisible is true. A parameter change always triggers Reset, replacing Data with a fresh
 * instance.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Printing;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using sytevel.Client.Core.Reporting;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace sytevel.Client.Core.ui.ViewModel
{
    [POCOViewModel]
    public class UIReportDetailViewModel : UIDataViewModel<XPBaseReport>
    {
        #region FACTORY METHODS

        public static UIReportDetailViewModel Create()
        {
            return ViewModelSource.Create<UIReportDetailViewModel>();
        }

        #endregion FACTORY METHODS

        #region CONSTRUCTORS

        public UIReportDetailViewModel() : base()
        {
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES
        #endregion PROPERTIES

        #region PROPERTIES CALCULATED

        #endregion PROPERTIES CALCULATED

        #region COMMANDS
        public virtual void Reset()
        {
            // Requires Data to be set, since its runtime type picks the report class. The new
            // instance's parameters are cleared, except DateTime parameters, which are set to
            // today.
            XPBaseReport report = Activator.CreateInstance(Data.GetType()) as XPBaseReport;
            foreach (DevExpress.XtraReports.Parameters.Parameter parameter in report.Parameters)
            {
                if (parameter.Type == typeof(DateTime))
                {
                    parameter.Value = DateTime.Today;
                }
                else
                {
                    parameter.Value = null;
                }
            }
            // The old report is disposed before the fresh one replaces it, so nothing should keep
            // using the previous Data.
            Data.Dispose();
            Data = report;
        }

        public bool CanReset()
        {
            if (IsProgressVisible == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual async Task Print()
        {
            await PrintDocumentAsync();
        }
        public bool CanPrint()
        {
            if (IsProgressVisible == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual async Task Export()
        {
            using (MemoryStream memoryStream = await ExportDocumentAsync())
            {
                // GetTempFileName creates an empty .tmp file. The same name with a .pdf extension
                // is used in the same folder, so tmpA1B2.tmp becomes tmpA1B2.pdf, and the .tmp
                // file is then deleted.
                string tempFile = Path.GetTempFileName();
                string tempFilePdf = Path.Combine(Path.GetDirectoryName(tempFile), Path.GetFileNameWithoutExtension(tempFile) + ".pdf");
                File.Delete(tempFile);
                // If Data was null the stream is empty and a zero-byte PDF is written.
                File.WriteAllBytes(tempFilePdf, memoryStream.ToArray());

                using (Process process = new Process())
                {
                    // Starts a process with the PDF path itself as the file to open; disposing the
                    // Process object right afterwards does not end the started program.
                    process.StartInfo = new ProcessStartInfo(tempFilePdf);
                    process.Start();
                }
            }
        }
        public bool CanExport()
        {
            if (IsProgressVisible == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task Preview()
        {
            await OpenPreviewDocumentAsync();
        }
        public bool CanPreview()
        {
            if (IsProgressVisible == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion COMMANDS

        #region METHODS

        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();

            // Runs after the base handling; Reset reads Data, so Data must be set by then.
            Reset();
        }

        private async Task PrintDocumentAsync()
        {
            // The work is queued on the current synchronization context's scheduler, unlike export
            // and preview, which pass no scheduler.
            await ExecuteAsync(() =>
            {
                if (Data != null)
                {
                    XPBaseReport report = Activator.CreateInstance(Data.GetType()) as XPBaseReport;
                    // Parameter values come from Data, so the new report is told not to ask for
                    // them.
                    report.RequestParameters = false;
                    foreach (DevExpress.XtraReports.Parameters.Parameter parameter in Data.Parameters)
                    {
                        // Matched by name, so each of Data's parameters must also exist on the new
                        // instance.
                        report.Parameters[parameter.Name].Value = parameter.Value;
                    }
                    report.PageColor = Color.Transparent;
                    // Shows the print status dialog while PrintHelper prints.
                    report.ShowPrintStatusDialog = true;
                    PrintHelper.Print(report);
                }
            }
            , "Der Ausdruck wird erstellt. Bitte haben Sie einen Moment Geduld.", TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async Task<MemoryStream> ExportDocumentAsync()
        {
            return await ExecuteAsync(() =>
            {
                MemoryStream memoryStream = new MemoryStream();
                if (Data != null)
                {
                    XPBaseReport report = Activator.CreateInstance(Data.GetType()) as XPBaseReport;
                    report.RequestParameters = false;
                    foreach (DevExpress.XtraReports.Parameters.Parameter parameter in Data.Parameters)
                    {
                        report.Parameters[parameter.Name].Value = parameter.Value;
                    }
                    report.PageColor = Color.Transparent;
                    // Exports without PDF/A conformance into the memory stream returned to Export,
                    // which disposes it after writing the file.
                    report.ExportToPdf(memoryStream, new PdfExportOptions() { PdfACompatibility = PdfACompatibility.None });
                }
                return memoryStream;
            }, "Der Ausdruck wird erstellt. Bitte haben Sie einen Moment Geduld.");
        }

        private async Task OpenPreviewDocumentAsync()
        {
            // Declared outside the lambda so that the report built inside ExecuteAsync can be
            // shown after it completes; it stays null when Data is null, and then no preview
            // opens.
            XPBaseReport report = null;
            await ExecuteAsync(() =>
            {
                if (Data != null)
                {
                    report = Activator.CreateInstance(Data.GetType()) as XPBaseReport;
                    report.RequestParameters = false;
                    foreach (DevExpress.XtraReports.Parameters.Parameter parameter in Data.Parameters)
                    {
                        report.Parameters[parameter.Name].Value = parameter.Value;
                    }
                    report.PageColor = Color.Transparent;
                }
            }, "Die Vorschau wird geöffnet. Bitte haben Sie einen Moment Geduld.");

            if (report != null)
            {
                // Opens a UIReportViewerDocumentView with the report as its parameter, parented to
                // the view model above the enclosing report center, or to null if no report center
                // is found.
                var document = DocumentManagerService.CreateDocument("UIReportViewerDocumentView", report, this.GetParentViewModel<UIReportCenterDocumentViewModel>()?.ParentViewModel);
                // Gives every preview document a distinct 32-digit hex id.
                document.Id = Guid.NewGuid().ToString("N");
                document.Show();
            }
        }

        #endregion METHODS
    }

}
