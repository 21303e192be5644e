/*
 * Exposes a settable zoom factor as a double, and no range is enforced here.
 */
namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportZoomLevelViewModel {
        double ZoomLevel { get; set; }
    }
}
