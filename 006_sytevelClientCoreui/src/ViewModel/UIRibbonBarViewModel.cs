/*
 * Base for ribbon view models that act on whatever document is active. Commands are looked up by
 * name and sent to the active document's view model and to the parent view model when its type
 * derives from UIMainViewModel. GetActiveViewModel returns the active document's content typed as
 * the requested view model, or null.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Controls;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.ViewModel.Interfaces;

namespace sytevel.Client.Core.ui.ViewModel
{
    public abstract class UIRibbonBarViewModel : UIViewModel
    {
        protected TViewModel GetActiveViewModel<TViewModel>() where TViewModel :class, Interfaces.IUIViewModel
        {
            TViewModel viewModel = default(TViewModel);
            if (DocumentManagerService != null && DocumentManagerService.ActiveDocument != null)
            {
                IDocument document = DocumentManagerService.ActiveDocument;
                // Yields null when there is no service, no active document, or content of another
                // type.
                if (document.Content.IsInstanceOf(typeof(TViewModel)) == true)
                {
                    viewModel = document.Content as TViewModel;
                }
            }
            return viewModel;
        }
        protected void ExecuteCommandByName(string name)
        {
            ExecuteCommandByName(name, null);
        }
        /// <summary>
        /// The overloads without arguments pass null as args.
        /// </summary>
        protected bool CanExecuteCommandByName(string name)
        {
            return CanExecuteCommandByName(name, null);
        }

        protected bool CanExecuteCommandByName(string name, object[] args)
        {
            bool canExecute = false;
            if (DocumentManagerService != null && DocumentManagerService.ActiveDocument != null)
            {
                if (DocumentManagerService.ActiveDocument.Content is Interfaces.IUIViewModel uiViewModel)
                {
                    canExecute = uiViewModel.CanExecuteCommand(name, args);
                }
            }
            // The parent is asked only when the active document does not report the command as
            // executable. IsSubclassOf is false for UIMainViewModel itself, so only derived types
            // qualify.
            if (canExecute == false && ParentViewModel != null && ParentViewModel.GetType().IsSubclassOf(typeof(UIMainViewModel)))
            {
                if (ParentViewModel is Interfaces.IUIViewModel uiViewModel)
                {
                    canExecute = uiViewModel.CanExecuteCommand(name, args);
                }
            }
            return canExecute;
        }

        protected void ExecuteCommandByName(string name, object[] args)
        {
            if (DocumentManagerService != null && DocumentManagerService.ActiveDocument != null)
            {
                if (DocumentManagerService.ActiveDocument.Content is Interfaces.IUIViewModel uiViewModel)
                {
                    uiViewModel.ExecuteCommand(name, args);
                }
            }
            // This is not an else branch: the command runs on the active document and then also on
            // a qualifying parent, so a name both of them handle executes twice.
            if (ParentViewModel != null && ParentViewModel.GetType().IsSubclassOf(typeof(UIMainViewModel)))
            {
                if (ParentViewModel is Interfaces.IUIViewModel uiViewModel)
                {
                    uiViewModel.ExecuteCommand(name, args);
                }
            }
        }

    }
}
