using System.Windows.Input;
using DevExpress.Xpf.DocumentViewer;

namespace sytevel.Client.Core.ui.View {
    /// <summary>
    /// What UIPdfViewerViewModel drives on its view: the viewer's commands, page count and zoom.
    /// </summary>
    public interface IUIPdfViewerView {
        ICommand FirstPageCommand { get; }
        ICommand LastPageCommand { get; }
        ICommand PreviousPageCommand { get; }
        ICommand NextPageCommand { get; }
        ICommand CloseDocumentCommand { get; }
        ICommand OpenDocumentCommand { get; }
        ICommand PrintDocumentCommand { get; }
        ICommand PrintDocumentExtendedCommand { get; }
        ICommand SetPageNumberCommand { get; }
        ICommand SetZoomFactorCommand { get; }
        ICommand SetZoomModeCommand { get; }
        ICommand ZoomInCommand { get; }
        ICommand ZoomOutCommand { get; }
        int PageCount { get; }
        double ZoomFactor { get; }
        ZoomMode ZoomMode { get; }
        int MaxPrintingDpi { get; set; }
    }
}
