/*
 * Starts the WPF client. On startup it loads shared resource dictionaries and the theme, parses
 * command-line arguments, and asks SingleInstanceExtensions whether this is the first launch. If
 * it is, it shows a splash screen and hands the arguments to a CloudService launcher. The message
 * box and splash screen services are fields shared by the startup code and the dispatcher
 * exception handler, and isShutdown tells both that shutdown was already requested. Startup
 * failures exit with code 1 and unhandled dispatcher exceptions with code 2.
 */
using sytevel.Applications.CloudService.Launcher.app;
using sytevel.Applications.CloudService.Launcher.app.Model;
using sytevel.Applications.CloudService.Launcher.app.View;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using sytevel.Client.Core.ui;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.View;
using sytevel.Client.Core.ui.Launcher;
using sytevel.Client.Core.ui.Services;
using sytevel.Components.Dateitransfer.ui.Client.View;
using sytevel.Common.Core;
using sytevel.Common.Core.CommandLineParser.Model;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace sytevel.Client.CloudService.Launcher.app
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private IUIMessageBoxService messageBoxService = new UIMessageBoxService();
    private ISplashScreenService splashScreenService = new DXSplashScreenService();
    /// <summary>
    /// Set once shutdown has been requested. It stops OnStartup from launching and makes the
    /// exception handler skip logging and a second Shutdown call.
    /// </summary>
    private bool isShutdown = false;

    protected override void OnStartup(StartupEventArgs e)
    {
      try
      {
        ResourceDictionary resourceDict = new ResourceDictionary();
        // WPF searches merged dictionaries from last to first, so for a duplicate key the
        // dictionary added later wins.
        resourceDict.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/sytevel.Client.Core.ui.Images;component/Images.xaml", UriKind.RelativeOrAbsolute)));
        resourceDict.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/sytevel.Client.Core.ui;component/Styles/UIStyles.xaml", UriKind.RelativeOrAbsolute)));
        resourceDict.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/sytevel.Client.Core.ui;component/Styles/UIDockingStyles.xaml", UriKind.RelativeOrAbsolute)));
        resourceDict.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/sytevel.Client.Dateitransfer.ui;component/Resources/Images.xaml", UriKind.RelativeOrAbsolute)));
        resourceDict.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("Resources/Icons.xaml", UriKind.RelativeOrAbsolute)));
        this.Resources = resourceDict;
        ApplicationThemeHelper.UpdateApplicationThemeName();
        this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        // With OnExplicitShutdown, closing windows does not end the process; only a Shutdown call
        // does.
        this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        string[] args = e.Args;
        ClientOptions clientOptions = new ClientOptions();
        CommandOptions<string> commandOptions = null;
        // Parsing only runs when arguments exist; with none, commandOptions stays null and no
        // command is executed. A failed parse shows the usage text instead.
        if (args.Length > 0 && !clientOptions.ParseArguments<CommandOptions<string>>(args, out commandOptions))
        {
          if (splashScreenService.IsSplashScreenActive)
            splashScreenService.HideSplashScreen();
          messageBoxService.Show(clientOptions.GetUsage(), "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          this.isShutdown = true;
          // Shutdown does not leave OnStartup, so the isShutdown flag is what keeps the launch
          // code below from running.
          Shutdown();
        }
        string executionMessage = string.Empty;
        if (commandOptions != null)
          executionMessage = commandOptions.Execute();
        if (!this.isShutdown)
        {
          if (SingleInstanceExtensions.IsOneTimeLaunch(this, executionMessage))
          {
            // Views are resolved by name from these three assemblies, which lets the splash screen
            // be requested by its type name.
            ViewLocator.Default = (IViewLocator)new ViewLocator(new Assembly[]
            {
              typeof(UISplashScreenView).Assembly,
              typeof(UploadServiceMainView).Assembly,
              typeof(CertRequestMessageBoxView).Assembly
            });

            // Raises the Startup event, so Startup handlers run before the splash screen appears.
            base.OnStartup(e);

            splashScreenService.ShowSplashScreen(nameof(UISplashScreenView));

            new Properties.Settings();

            IAppLauncher appLauncher = new CloudServiceLauncher(this.messageBoxService, this.splashScreenService);
            appLauncher.Start(args);
          }
          else
          {
            // A second launch shows a notice and requests shutdown without starting the launcher.
            this.isShutdown = true;
            this.messageBoxService.Show(
              String.Format("Die Anwendung ist bereits gestartet."), 
              "Information", 
              MessageBoxButton.OK, 
              MessageBoxImage.Asterisk, 
              MessageBoxResult.OK);
            Shutdown();
          }
        }
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        Logging.Write(Environment.StackTrace, LoggingSeverity.Error);
        // The splash is hidden first so the error box is not left behind it.
        if (splashScreenService.IsSplashScreenActive)
          splashScreenService.HideSplashScreen();
        messageBoxService.Show(new ApplicationException(String.Format("Fehler beim starten der Anwendung."),
          ex));
        Shutdown(exitCode: 1);
      }
    }
    
    protected override void OnExit(ExitEventArgs e)
    {
      base.OnExit(e);
    }

    private void App_DispatcherUnhandledException(
      object sender, 
      DispatcherUnhandledExceptionEventArgs e)
    {
      // Marking the exception handled keeps WPF from ending the process itself. Once shutdown is
      // underway, later exceptions are swallowed without logging.
      e.Handled = true;
      if (!this.isShutdown)
      {
        Logging.WriteException(e.Exception);
        Logging.Write(Environment.StackTrace, LoggingSeverity.Error);
        if (this.splashScreenService.IsSplashScreenActive)
          this.splashScreenService.HideSplashScreen();
        // Falls back to the plain WPF MessageBox if the service field is null.
        if (this.messageBoxService != null)
          this.messageBoxService.Show(new Exception(
            String.Format("Es ist ein unerwarteter Fehler aufgetreten."),
            e.Exception
            ));
        else
          MessageBox.Show("Es ist ein unerwarteter Fehler aufgetreten.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        Shutdown(2);
      }
    }

    /// <summary>
    /// Refreshes the theme name when the Startup event fires; OnStartup also calls this directly
    /// before parsing arguments.
    /// </summary>
    private void OnAppStartup_UpdateThemeName(object sender, StartupEventArgs e) => ApplicationThemeHelper.UpdateApplicationThemeName();
  }
}
