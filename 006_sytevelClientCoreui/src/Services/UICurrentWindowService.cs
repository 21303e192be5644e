using System.Windows;
using sytevel.Client.Core.ui.Settings;
using sytevel.Client.Core.ui.ViewModel.Interfaces;

namespace sytevel.Client.Core.ui.Services
{
    /// <summary>
    /// IUICurrentWindowService for one window. Window settings are kept under the window's type
    /// name in ClientWindowSettings.Default and are skipped while that is not initialized.
    /// </summary>
    public class UICurrentWindowService : IUICurrentWindowService
    {
        private readonly Window window;

        public UICurrentWindowService(Window window)
        {
            this.window = window;
        }

        public void Close()
        {
            window.Close();
        }

        public void Hide()
        {
            window.Hide();
        }

        public void RestoreWindowSettings(object viewModel)
        {
            var settings = ClientWindowSettings.Default?.GetWindowSettings<MainWindowSettings>(window.GetType().FullName);
            if (settings != null && viewModel is IMainViewModel mainViewModel)
            {
                settings.Restore(window, mainViewModel);
            }
        }

        public void SaveWindowSettings(object viewModel)
        {
            var settings = ClientWindowSettings.Default?.GetWindowSettings<MainWindowSettings>(window.GetType().FullName);
            if (settings != null && viewModel is IMainViewModel mainViewModel)
            {
                settings.Save(ClientWindowSettings.Default, window, mainViewModel);
            }
        }
    }
}
