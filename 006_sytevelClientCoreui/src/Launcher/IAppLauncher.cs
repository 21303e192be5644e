using DevExpress.Mvvm;
using sytevel.Client.Core.ui.Services;

namespace sytevel.Client.Core.ui.Launcher
{
    /// <summary>
    /// Starts a client program from its command line, showing messages and the splash screen
    /// through the services it was given.
    /// </summary>
    public interface IAppLauncher
    {
        IUIMessageBoxService MessageBoxService { get; }
        ISplashScreenService SplashScreenService { get; }
        void Start(string[] args);
    }
}
