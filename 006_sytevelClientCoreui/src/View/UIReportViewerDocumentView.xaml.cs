using System.Windows.Controls;
using sytevel.Client.Core.ui.ViewModel;

namespace sytevel.Client.Core.ui.View
{
    /// <summary>
    /// Document showing a report as PDF: the document's view model exports the report and hands
    /// the PDF to its child, the PDF viewer's view model.
    /// </summary>
    public partial class UIReportViewerDocumentView : UserControl
    {
        public UIReportViewerDocumentView()
        {
            InitializeComponent();
            var viewModel = UIReportViewerDocumentViewModel.Create();
            var pdfViewerViewModel = UIPdfViewerViewModel.Create();
            pdfViewerViewModel.ParentViewModel = viewModel;
            PdfViewer.DataContext = pdfViewerViewModel;
            DataContext = viewModel;
        }
    }
}
