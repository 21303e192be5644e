// Plain stand-in for DevExpress.Xpf.Core (DevExpress WPF core): window, splash screen service,
// dialog service, message box helper, theme helpers and layout serializer, with the members the
// WPF parts call.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    /// <summary>What the splash screen view binds to.</summary>
    public class DXSplashScreenViewModel : INotifyPropertyChanged
    {
        private object state;
        private double progress;
        private double maxProgress = 100;

        public event PropertyChangedEventHandler PropertyChanged;

        public object State { get { return state; } set { state = value; Raise(nameof(State)); } }
        public double Progress { get { return progress; } set { progress = value; Raise(nameof(Progress)); } }
        public double MaxProgress { get { return maxProgress; } set { maxProgress = value; Raise(nameof(MaxProgress)); } }

        private void Raise(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>Shows the view named in ShowSplashScreen (found by the ViewLocator) as a borderless
    /// window whose DataContext carries state and progress.</summary>
    public class DXSplashScreenService : ServiceBase, ISplashScreenService
    {
        private readonly DXSplashScreenViewModel viewModel = new DXSplashScreenViewModel();
        private Window window;

        public bool IsSplashScreenActive => window != null;

        public void ShowSplashScreen(string documentType)
        {
            if (window != null) return;
            var view = ViewLocator.Default.ResolveView(documentType);
            window = view as Window ?? new Window
            {
                Content = view,
                WindowStyle = WindowStyle.None,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Topmost = true;
            window.DataContext = viewModel;
            window.Show();
        }

        public void HideSplashScreen()
        {
            window?.Close();
            window = null;
        }

        public void SetSplashScreenState(object state)
        {
            viewModel.State = state;
        }

        public void SetSplashScreenProgress(double progress, double maxProgress)
        {
            viewModel.MaxProgress = maxProgress;
            viewModel.Progress = progress;
        }
    }

    /// <summary>Shows a view model in a modal window built from ViewTemplate, with an OK and a
    /// Cancel button bound to the given commands.</summary>
    public class DialogService : ServiceBase
    {
        public WindowStartupLocation DialogWindowStartupLocation { get; set; }
        public DataTemplate ViewTemplate { get; set; }
        public Style DialogStyle { get; set; }

        public void ShowDialog(ICommand okCommand, string okText, ICommand cancelCommand, string cancelText, string title,
            Func<object, object> createViewModel, Func<object> createParameter)
        {
            var viewModel = createViewModel(createParameter());
            var dialog = new Window { Title = title, Style = DialogStyle, WindowStartupLocation = DialogWindowStartupLocation, SizeToContent = SizeToContent.WidthAndHeight };
            var ok = new Button { Content = okText, IsDefault = true, Command = okCommand, CommandParameter = (viewModel as IDialogContent)?.Model ?? viewModel, MinWidth = 75 };
            var cancel = new Button { Content = cancelText, IsCancel = true, Command = cancelCommand, MinWidth = 75 };
            ok.Click += (s, e) => dialog.DialogResult = true;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new ContentControl { Content = viewModel, ContentTemplate = ViewTemplate });
            dialog.Content = panel;
            dialog.ShowDialog();
        }
    }

    /// <summary>A dialog view model that hands its inner model to the OK command.</summary>
    internal interface IDialogContent
    {
        object Model { get; }
    }

    public static class DXMessageBoxHelper
    {
        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var window = owner == null ? null : Window.GetWindow(owner);
            return window == null
                ? MessageBox.Show(messageBoxText, caption, button, icon)
                : MessageBox.Show(window, messageBoxText, caption, button, icon);
        }
    }

    /// <summary>The stand-in has no themes: the theme name stays as set.</summary>
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }

        public static void UpdateApplicationThemeName()
        {
        }
    }

    public static class ThemeHelper
    {
        public static string GetEditorThemeName(DependencyObject d)
        {
            return ApplicationThemeHelper.ApplicationThemeName;
        }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public class RenderTemplate
    {
    }

    public class FrameworkRenderElementContext
    {
    }
}

namespace DevExpress.Xpf.Core.Serialization
{
    /// <summary>Stores the size of an element under its application name in an XML file and reads
    /// it back.</summary>
    public static class DXSerializer
    {
        public static readonly DependencyProperty SerializationIDProperty =
            DependencyProperty.RegisterAttached("SerializationID", typeof(string), typeof(DXSerializer), new PropertyMetadata(string.Empty));

        public static void Serialize(DependencyObject dObj, string path, string applicationName, object options)
        {
            var element = dObj as FrameworkElement;
            new XElement("Layout",
                new XAttribute("Application", applicationName ?? string.Empty),
                new XAttribute("Type", dObj.GetType().FullName),
                element == null ? null : new XAttribute("Width", element.Width),
                element == null ? null : new XAttribute("Height", element.Height)).Save(path);
        }

        public static void Deserialize(DependencyObject dObj, string path, string applicationName, object options)
        {
            var layout = XElement.Load(path);
            if ((string)layout.Attribute("Application") != (applicationName ?? string.Empty)) return;
            if (dObj is FrameworkElement element && layout.Attribute("Width") != null)
            {
                element.Width = (double)layout.Attribute("Width");
                element.Height = (double)layout.Attribute("Height");
            }
        }
    }
}
