/*
 * Read-only access to a view model's typed data object.
 */
namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportDataViewModel<TData> where TData : class {
        TData Data { get; }
    }
}
