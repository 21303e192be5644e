using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;

namespace sytevel.Client.Core.ui.Extensions
{
    /// <summary>
    /// Finding the document of a view model, and the docking panel that shows a document.
    /// </summary>
    public static class DocumentExtensions
    {
        public static IDocument FindDocumentByViewModel(this IDocumentManagerService service, object viewModel)
        {
            return service?.Documents.FirstOrDefault(document => document.Content == viewModel);
        }

        public static DocumentPanel GetDocumentPanel(this IDocument document)
        {
            return (document as DockingDocument)?.DocumentPanel;
        }
    }
}
