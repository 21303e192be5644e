using System;
using System.Windows;
using sytevel.Client.Core.ui.MessageBox;

namespace sytevel.Client.Core.ui.COM
{
    /// <summary>
    /// A WPF application that serves as automation (COM) server of the legacy program; entities
    /// reach its dialogs through Application.Current.
    /// </summary>
    public interface ICOMControllerApp
    {
        ICOMController COMController { get; }
    }

    public interface ICOMController
    {
        ICOMMessageBoxService MessageBoxService { get; }
    }

    /// <summary>
    /// Message boxes owned by a window of the legacy program, given by its handle.
    /// </summary>
    public interface ICOMMessageBoxService
    {
        ExtendedMessageBoxResult ShowExtended(IntPtr ownerHandle, string viewName, object parentViewModel, object parameter, string message, string caption,
            MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult);
    }
}
