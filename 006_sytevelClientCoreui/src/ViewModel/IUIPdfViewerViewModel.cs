using DevExpress.Pdf;
using sytevel.Client.Core.ui.View;

namespace sytevel.Client.Core.ui.ViewModel {
    /// <summary>
    /// What the PDF viewer control hands its view model: itself as view, and the printer settings
    /// before printing.
    /// </summary>
    public interface IUIPdfViewerViewModel {
        IUIPdfViewerView View { get; set; }
        void OnPageSetupDialogShowing(PdfPrinterSettings pdfPrinterSettings);
    }
}
