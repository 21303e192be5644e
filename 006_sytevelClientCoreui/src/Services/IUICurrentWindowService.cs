using DevExpress.Mvvm;

namespace sytevel.Client.Core.ui.Services
{
    /// <summary>
    /// The window showing a view model: close or hide it, and restore or save its position and
    /// size (with the zoom level of a main view model) in the client window settings.
    /// </summary>
    public interface IUICurrentWindowService : ICurrentWindowService
    {
        void Hide();
        void RestoreWindowSettings(object viewModel);
        void SaveWindowSettings(object viewModel);
    }

    /// <summary>
    /// Grids of the view stop redrawing between BeginUpdate and EndUpdate while a view model
    /// changes their data in the background.
    /// </summary>
    public interface IUIAsyncProcessingService
    {
        void BeginUpdate();
        void EndUpdate();
    }

    /// <summary>
    /// The service through which a view model opens a wizard.
    /// </summary>
    public interface IUIWizardService
    {
    }
}
