/*
 * Shows a report as a PDF by exporting it and handing the result to a child PDF viewer. When the
 * parameter changes and Data is set, the caption becomes the report's display name. PrintAsync
 * then exports Data to a PDF memory stream inside ExecuteAsync and assigns that stream as the
 * Parameter of the child UIPdfViewerViewModel, which loads it as its document source.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.XtraPrinting;
using sytevel.Client.Core.Reporting;
using sytevel.Client.Core.ui.Extensions;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace sytevel.Client.Core.ui.ViewModel
{

    [POCOViewModel]
    public class UIReportViewerDocumentViewModel : UIDataDocumentViewModel<XPBaseReport>
    {
        #region FACTORY METHODS

        public static UIReportViewerDocumentViewModel Create()
        {
            return ViewModelSource.Create<UIReportViewerDocumentViewModel>();
        }

        #endregion FACTORY METHODS

        #region CONSTRUCTORS

        public UIReportViewerDocumentViewModel()
        {
            // Replaced by the report's display name once a report arrives.
            Caption = "Vorschau";
            RibbonBarContext = "ReportViewer";
            CaptionImage = ImageSourceExtensions.GetImage("Images.Default.print.print_preview_16x16");
            AllowClose = true;
            AllowDock = true;
            AllowFloat = false;
            ShowCloseButton = true;
        }
        #endregion CONSTRUCTORS
        #region PROPERTIES
        #endregion PROPERTIES
        #region PROPERTIES CALCULATED
        #endregion PROPERTIES CALCULATED
        #region COMMANDS
        #endregion COMMANDS
        #region METHODS

        protected async override void OnParameterChanged()
        {
            base.OnParameterChanged();

            if (Data != null)
            {
                Caption = Data.DisplayName;
                await PrintAsync();
            }
        }

        private async Task PrintAsync()
        {
            await base.ExecuteAsync(() =>
            {
                MemoryStream memoryStream = new MemoryStream();
                Data.ExportToPdf(memoryStream, new PdfExportOptions() { PdfACompatibility = PdfACompatibility.None });
                // Setting Parameter triggers the viewer's OnParameterChanged; GetChildViewModel
                // must find a UIPdfViewerViewModel child for this to work.
                this.GetChildViewModel<UIPdfViewerViewModel>().Parameter = memoryStream;
            }, "Der Ausdruck wird erstellt.");
        }

        #endregion METHODS
        #region INTERFACE IMPLEMENTATION
        #endregion INTERFACE IMPLEMENTATION
    }

}
