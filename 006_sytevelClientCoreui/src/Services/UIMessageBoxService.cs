using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using sytevel.Client.Core.ui.MessageBox;
using sytevel.Client.Core.ui.MessageBox.View;
using sytevel.Client.Core.ui.MessageBox.ViewModel;

namespace sytevel.Client.Core.ui.Services
{
    /// <summary>
    /// Shows the message box views modally. The view is found by its class name (ViewLocator.Default,
    /// then this assembly); its view model is the class named like the view plus "Model", created
    /// through ViewModelSource, unless the view brings its own DataContext. The view model closes
    /// its window through the ICurrentWindowService registered for it here.
    /// </summary>
    public class UIMessageBoxService : IUIMessageBoxService
    {
        public MessageBoxResult Show(string message, string caption, MessageBoxButton button,
            MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, bool isUACElevationRequired = false)
        {
            var viewModel = ShowDialog(nameof(UIMessageBoxView), null, null, message, caption, button, image, defaultResult,
                vm => vm.IsUACElevationRequired = isUACElevationRequired);
            return viewModel.MessageBoxResult;
        }

        public MessageBoxResult Show(Exception exception)
        {
            var viewModel = ShowDialog(nameof(UIErrorMessageBoxView), null, null, null, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK,
                vm => ((UIErrorMessageBoxViewModel)vm).Exception = exception);
            return viewModel.MessageBoxResult;
        }

        public ExtendedMessageBoxResult ShowExtended(string viewName, object parentViewModel, string message, string caption,
            MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            return ShowExtended(viewName, parentViewModel, null, message, caption, button, image, defaultResult);
        }

        public ExtendedMessageBoxResult ShowExtended(string viewName, object parentViewModel, object parameter, string message, string caption,
            MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            var viewModel = ShowDialog(viewName, parentViewModel, parameter, message, caption, button, image, defaultResult, null);
            return (viewModel as IExtendedMessageBoxViewModel)?.ExtendedMessageBoxResult
                ?? new ExtendedMessageBoxResult(viewModel.MessageBoxResult, null);
        }

        private static UIMessageBoxViewModel ShowDialog(string viewName, object parentViewModel, object parameter, string message, string caption,
            MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, Action<UIMessageBoxViewModel> setup)
        {
            var window = (ViewLocator.Default.ResolveView(viewName) ?? new ViewLocator(typeof(UIMessageBoxService).Assembly).ResolveView(viewName)) as Window;
            if (window == null)
            {
                throw new InvalidOperationException(string.Format("Die Ansicht '{0}' für das Meldungsfenster wurde nicht gefunden.", viewName));
            }

            var viewModel = window.DataContext as UIMessageBoxViewModel ?? CreateViewModel(window.GetType());
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(new UICurrentWindowService(window));
            viewModel.ParentViewModel = parentViewModel;
            if (message != null) viewModel.Message = message;
            viewModel.Caption = caption;
            viewModel.MessageBoxButton = button;
            viewModel.MessageBoxImage = image;
            viewModel.MessageBoxDefaultResult = defaultResult;
            setup?.Invoke(viewModel);
            if (parameter != null) viewModel.Parameter = parameter;

            window.DataContext = viewModel;
            window.Closing += (s, e) => viewModel.Close(e);
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
            if (owner != null) window.Owner = owner;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                viewModel.Dispose();
            }

            return viewModel;
        }

        private static UIMessageBoxViewModel CreateViewModel(Type viewType)
        {
            string name = viewType.Name + "Model";
            var type = viewType.Assembly.GetTypes().Concat(typeof(UIMessageBoxService).Assembly.GetTypes())
                .FirstOrDefault(t => t.Name == name && typeof(UIMessageBoxViewModel).IsAssignableFrom(t));
            if (type == null)
            {
                throw new InvalidOperationException(string.Format("Das ViewModel '{0}' für das Meldungsfenster wurde nicht gefunden.", name));
            }

            return (UIMessageBoxViewModel)Activator.CreateInstance(ViewModelSource.GetPOCOType(type));
        }
    }
}
