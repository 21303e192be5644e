using sytevel.Client.Core.ui.Services;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces
{
    /// <summary>
    /// A view model whose view's grids pause redrawing while it changes their data.
    /// </summary>
    public interface ISupportAsyncProcessingService
    {
        IUIAsyncProcessingService AsyncProcessingService { get; }
    }
}
