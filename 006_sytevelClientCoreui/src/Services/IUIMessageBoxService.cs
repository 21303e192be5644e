using System;
using System.Windows;
using sytevel.Client.Core.ui.MessageBox;

namespace sytevel.Client.Core.ui.Services
{
    /// <summary>
    /// Message boxes of the client. ShowExtended opens the dialog view named by its class name and
    /// returns the button pressed together with the values the dialog collected.
    /// </summary>
    public interface IUIMessageBoxService
    {
        MessageBoxResult Show(string message, string caption, MessageBoxButton button,
            MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, bool isUACElevationRequired = false);

        MessageBoxResult Show(Exception exception);

        ExtendedMessageBoxResult ShowExtended(string viewName, object parentViewModel, string message, string caption,
            MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult);

        ExtendedMessageBoxResult ShowExtended(string viewName, object parentViewModel, object parameter, string message, string caption,
            MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult);
    }
}
