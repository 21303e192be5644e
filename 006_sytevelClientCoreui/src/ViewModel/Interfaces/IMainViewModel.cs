using DevExpress.Mvvm;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    /// <summary>
    /// The view model of a main window: its default size, the status bar holding the zoom level,
    /// and the notice that a document was closed.
    /// </summary>
    public interface IMainViewModel {
        double DefaultWidth { get; }
        double DefaultHeight { get; }
        ISupportZoomLevelViewModel StatusBarViewModel { get; }
        void OnDocumentClosed(IDocumentContent documentViewModel);
    }
}
