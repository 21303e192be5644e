/*
 * A wizard view model that exposes its data only as object, so consumers must cast it.
 */
namespace sytevel.Client.Core.ui.Wizard.ViewModel {
    public interface IUIWizardViewModel {
        object Data { get; }
    }
}
