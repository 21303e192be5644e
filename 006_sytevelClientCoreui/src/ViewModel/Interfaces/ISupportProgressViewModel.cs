/*
 * Lets a view show a progress message and cancel a running task, with a separate CanCancelTask
 * query beside the CancelTask action.
 */
namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportProgressViewModel {
        string ProgressMessage { get; }
        bool IsProgressVisible { get; }
        void CancelTask();
        bool CanCancelTask();
    }
}
